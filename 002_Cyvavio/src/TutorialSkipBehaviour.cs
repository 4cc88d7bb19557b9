using UnityEngine;
using Cyvavio;

/// <summary>
/// Offers the tutorial match or home. Play creates the tutorial navigator and goes where it says next.
/// </summary>
public class TutorialSkipBehaviour : BaseBehaviour
{
    // begin inspector-assigned variables
    public UIButton PlayButton;
    public UIButton HomeButton;
    // end inspector-assigned variables

    protected override void DidTransitionIn()
    {
        PlayButton.onClick.Add(new EventDelegate(this, "OnPlayPressed"));
        HomeButton.onClick.Add(new EventDelegate(this, "OnHomePressed"));
    }

    private void OnPlayPressed()
    {
        DAS.Event("Tutorial", "Skip on play pressed");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        Navigator.CreateNavigator(NavigatorType.Tutorial);
        PushScene(Navigator.GetCurrent().Next());
    }

    private void OnHomePressed()
    {
        DAS.Event("Tutorial", "Skip on home pressed");
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
        PushScene("HomeScene");
    }
}
