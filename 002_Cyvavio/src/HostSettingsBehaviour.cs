/*
 * Shows the host-choice screen with fixed texts and wires its three buttons by method name. Each
 * choice logs the button and creates the matching navigator: Remote when a friend hosts, Host when
 * the player does. It then pushes the join-wait or host-setup scene. Back logs the press and pops.
 */
using Cyvavio;

public class HostSettingsBehaviour : BaseBehaviour
{
  public UILabel BackButtonLabel;
  public UILabel TopBannerLabel;
  public UILabel TitleLabel;
  public UILabel DescriptionLabel;
  public UILabel MyFriendButtonLabel;
  public UILabel IWillButtonLabel;

  public UIButton MyFriendButton;
  public UIButton IWillButton;
  public UIButton BackButton;

  protected override void WillTransitionIn()
  {
    BackButtonLabel.text = "HOME";
    TopBannerLabel.text = "PLAY WITH FRIENDS";
    TitleLabel.text = "WHO WILL HOST THIS GAME?";
    DescriptionLabel.text = "The host chooses players and configures the game.";
    MyFriendButtonLabel.text = "MY FRIEND";
    IWillButtonLabel.text = "I WILL";
  }

  protected override void DidTransitionIn()
  {
    // These delegates find their handlers by name, so the strings must match the private method
    // names below.
    BackButton.onClick.Add(new EventDelegate(this, "OnBackButtonPressed"));
    MyFriendButton.onClick.Add(new EventDelegate(this, "OnFriendButtonPressed"));
    IWillButton.onClick.Add(new EventDelegate(this, "OnIWillButtonPressed"));
  }

  private void OnBackButtonPressed()
  {
    DAS.Event( "NavigationStack.Button", "HostSettings.Back" );
    PopScene();
  }

  private void OnFriendButtonPressed()
  {
    DAS.Event( "NavigationStack.Button", "HostSettings.Friend" );
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    // The navigator type is set before the push, so the pushed scene starts with a navigator
    // already created.
    Navigator.CreateNavigator(NavigatorType.Remote);
    PushScene("JoinWaitScene");
  }

  private void OnIWillButtonPressed()
  {
    DAS.Event( "NavigationStack.Button", "HostSettings.IWill" );
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    Navigator.CreateNavigator(NavigatorType.Host);
    PushScene("HostSetupScene");
  }
}
