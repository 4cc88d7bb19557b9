/*
 * Tutorial name entry that sets up the input after the transition. Each edit goes to NameChanged,
 * which upper-cases the text and shows the hint only while the name is empty. Submitting goes to
 * NameEntered, which replaces an empty or all-space name with "Player". Only when the resulting
 * name differs from the stored profile name does it send the name and push the skip scene.
 */
using System;
using UnityEngine;
using Cyvavio;

public class TutorialCreateProfileBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables

    public UILabel NameLabel;
    public UIInput NameInput;
    public UILabel HintLabel;
    // end inspector-assigned variables

    protected override void DidTransitionIn()
    {
        NameInput.keyboardType = UIInput.KeyboardType.Default;

        NameInput.onChange.Add(new EventDelegate(this, "NameChanged"));
        NameInput.onSubmit.Add(new EventDelegate(this, "NameEntered"));
    }

    private void NameChanged()
    {
        // The upper-cased text is written back to both the label and the value so the two stay
        // equal.
        string name = NameInput.label.text.ToUpper();
        NameInput.label.text = name;
        NameInput.value = name;

        string hint = "Enter Nickname. Please do not use your real name.";
        HintLabel.text = hint;
        NameInput.defaultText = hint;

        if (name.Length > 0)
        {
            HintLabel.gameObject.SetActive(false);
        }
        else
        {
            HintLabel.gameObject.SetActive(true);
        }
    }

    private void NameEntered()
    {
        ProfileData profile = ProfileServiceDataReceiver.GetLocalProfile();
        string name = NameInput.label.text;
        if (name.Length <= 0)
        {
            name = "Player";
        }

        int spaceCount = 0;
        foreach (char c in name.ToCharArray())
        {
            if (c == ' ')
            {
                ++spaceCount;
            }
        }

        // A name made only of spaces counts as empty: "   " has three spaces in three characters
        // and becomes "Player".
        if ( spaceCount == name.Length )
        {
            name = "Player";
        }

        // Submitting the name the profile already has does nothing, so the tutorial does not
        // advance.
        if (name != profile.Name)
        {
            AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
            DAS.Event("Tutorial", "ChangeProfileName " + name + " Profile created");
            ProfileServiceDataSender.SetName(name);
            PushScene("TutorialSkipScene");
        }
    }
}
