/*
 * Tutorial screen that sets its OK and description text before the transition and wires the OK
 * button after it. Pressing OK logs the event, plays a click and pushes the profile creation
 * scene.
 */
using UnityEngine;
using Cyvavio;

public class TutorialChargeCarsBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables
    public UIButton OkButton;
    public UILabel OkButtonLabel;
    public UILabel DescriptionLabel;
    // end inspector-assigned variables

    protected override void WillTransitionIn() 
    {
        OkButtonLabel.text = "OK";
        DescriptionLabel.text = "CHARGE YOUR CARS TO CONTINUE";
    }

    protected override void DidTransitionIn()
    {
        OkButton.onClick.Add(new EventDelegate(this, "OnOkPressed"));
    }

    private void OnOkPressed() 
    {
        DAS.Event("Tutorial", "Charge Car on okay pressed");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        PushScene("TutorialCreateProfileScene");
    }
}
