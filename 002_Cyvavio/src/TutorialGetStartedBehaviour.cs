/*
 * Tutorial step whose back and continue buttons are labelled before the transition and wired after
 * it. Back pops to the welcome scene; continue plays a click and pushes the charge cars scene.
 */
using UnityEngine;
using Cyvavio;

public class TutorialGetStartedBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables

    public UIButton BackButton;
    public UIButton GetStartedButton;
    public UILabel BackButtonLabel;
    public UILabel GetStartedButtonLabel;
    // end inspector-assigned variables

    protected override void WillTransitionIn()
    {
        BackButtonLabel.text = "GO BACK";
        GetStartedButtonLabel.text = "CONTINUE";
    }

    protected override void DidTransitionIn()
    {
        BackButton.onClick.Add(new EventDelegate(this, "OnBackPressed"));
        GetStartedButton.onClick.Add(new EventDelegate(this, "OnGetStartedPressed"));
    }

    /// <summary>
    /// Back only logs and pops to the welcome scene, without the click sound that continue plays.
    /// </summary>
    private void OnBackPressed() 
    {
        DAS.Event("Tutorial", "OnBackPressed");
        PopScene("TutorialWelcomeScene");
    }
    
    private void OnGetStartedPressed() 
    {
        DAS.Event("Tutorial", "OnGetStartedPressed");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        PushScene("TutorialChargeCarsScene");
    }
}
