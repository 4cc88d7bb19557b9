using UnityEngine;
using Cyvavio;

/// <summary>
/// First tutorial scene for a new user. Its one button pushes the get-started scene.
/// </summary>
public class TutorialWelcomeBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables
    public UIButton GetStartedButton;
    // end inspector-assigned variables

    protected override void DidTransitionIn()
    {
        GetStartedButton.onClick.Add(new EventDelegate(this, "OnGetStartedPressed"));
    }

    private void OnGetStartedPressed()
    {
        DAS.Event("Tutorial", "Welcome on get started pressed");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        PushScene("TutorialGetStartedScene");
    }
}
