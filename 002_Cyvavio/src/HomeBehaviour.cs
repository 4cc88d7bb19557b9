/*
 * Shows the home menu. On entry it fills labels with fixed text and the local profile's name,
 * points and avatar. The dev-settings button appears only when the build config enables it, and
 * each button gets a handler that plays a click and pushes its scene. While the screen is shown,
 * it refreshes points on profile updates and polls once a second for a push notification. A found
 * notification is shown in a popup, its upgrade points are added, and the notifications are
 * cleared. WillTransitionOut stops both the subscription and the polling.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using Cyvavio;

public class HomeBehaviour : Cyvavio.BaseBehaviour 
{
  public UILabel mGarage;
  public UILabel mProfile;
  public UILabel mSolo;
  public UILabel mFriends;
  public UILabel mGuide;
  public UILabel SettingsLabel;
  public UILabel PointsLabel;
  /// <summary>
  /// Hidden at the start of each entry and shown only when _DevSettingsEnabled is true.
  /// </summary>
  public GameObject DevSettingsButton;

  public UIButton ProfileButton;
  public UIButton MultiplayerButton;
  public UIButton SinglePlayerButton;
  public UIButton GarageButton;
  public UIButton GuideButton;
  
  public UIButton SettingsButton;
  public UIButton TutorialButton;
  public UIButton PrivacyLink;
  
  public UI2DSprite ProfileAvatarSprite;

  public PauseDialogModule PushNotificationPopup;
  
  /// <summary>
  /// Read from BuildConfig on each entry. OnDevSettingsTapped checks it as well, so the dev scene
  /// is never pushed while it is false.
  /// </summary>
  bool _DevSettingsEnabled;

  protected override void WillTransitionIn() 
  {
    DevSettingsButton.SetActive(false);
    
    // Set Text
    mFriends.text = "PLAY WITH FRIENDS";
    mSolo.text = "PLAY SOLO";
    mGarage.text = "GARAGE";
    // No local profile yet, or one with no name, leaves the name blank, as GetProfilePoints does the points.
    ProfileData localProfile = ProfileServiceDataReceiver.GetLocalProfile();
    mProfile.text = (localProfile == null || localProfile.Name == null) ? string.Empty : localProfile.Name.ToUpper();
    mGuide.text = "GUIDE";
    SettingsLabel.text = "SETTINGS";

    _DevSettingsEnabled = BuildConfig.GetDevSettingsEnabled();
    DAS.Info("Home", "DevSettingsEnabled: " + _DevSettingsEnabled);


    
    ProfileServiceDataReceiver.OnProfileServiceUpdated += ReceiveProfileUpdateEvent;
    // Fills the points label once now; later changes arrive through ReceiveProfileUpdateEvent.
    GetProfilePoints();

    // Starts the endless polling loop that StopAllCoroutines ends.
    StartCoroutine(CheckForPush()); 

    if (localProfile != null)
    {
      // The avatar is set only when a local profile exists; its AvatarId is cast to int for the
      // lookup.
      ProfileAvatarSprite.sprite2D = AvatarService.GetTorsoSprite((int) localProfile.AvatarId);
    }
    
    if (_DevSettingsEnabled)
    {
      DevSettingsButton.SetActive(true);
    }
    SetUIState( UIState.UIStateMenu );
  }

  protected override void DidTransitionIn() 
  {
    // Each entry loads this scene anew, so its buttons get these handlers once.
    ProfileButton.onClick.Add(new EventDelegate(this, "OnProfileTapped"));
    MultiplayerButton.onClick.Add(new EventDelegate(this, "OnPlayWithFriendsTapped"));
    SinglePlayerButton.onClick.Add(new EventDelegate(this, "OnPlaySoloTapped"));
    GarageButton.onClick.Add(new EventDelegate(this, "OnGarageTapped"));
    GuideButton.onClick.Add(new EventDelegate(this, "OnGuideTapped"));
    SettingsButton.onClick.Add(new EventDelegate(this, "OnSettingsTapped"));
    TutorialButton.onClick.Add(new EventDelegate(this, "OnTutorialTapped"));
    PrivacyLink.onClick.Add(new EventDelegate( this, "PrivacyLinkHandler" ));
  }

  
  protected override void WillTransitionOut()
  {
    // Ends CheckForPush, whose loop never exits by itself, before the screen leaves.
    StopAllCoroutines();
    ProfileServiceDataReceiver.OnProfileServiceUpdated -= ReceiveProfileUpdateEvent;
  }

  // Grab local profile from Profile Service
  private void GetProfilePoints()
  {
    ProfileData localProfile = ProfileServiceDataReceiver.GetLocalProfile();
    if (localProfile != null)
    {
      // A profile without a name shows 0 regardless of UpgradePoints. With no profile at all, the
      // label keeps its previous text.
      if (localProfile.Name == null)
      {
        PointsLabel.text = "0";
      }
      else
      {
        PointsLabel.text = localProfile.UpgradePoints.ToString();
      }
    }
  }

  private void GetPushNotifications()
  {
    if (ProfileServiceDataSender.IsPushNotificationAvailable())
    {
      PushNotification pushMessage = ProfileServiceDataSender.GetPushNotificationMessage();
      
      DAS.Info("HomeBehaviour", "Push Notification: " + pushMessage.ToString());
      
      PushNotificationPopup.gameObject.SetActive(true);
      PushNotificationPopup.SetText(pushMessage.Title, pushMessage.Message);
      PushNotificationPopup.ResumeButtonLabel.text = pushMessage.DismissButtonText.ToUpper();
      DAS.Info("HomeBehaviour", "Push Notification Points: " + ProfileServiceDataSender.GetPushNotificationUpgradePoints());
      // The notification's upgrade points are added before the notifications are cleared.
      ProfileServiceDataSender.AddPoints(ProfileServiceDataSender.GetPushNotificationUpgradePoints());
      // The dismiss handler is added once, however many pushes are shown.
      EventDelegate.Add(PushNotificationPopup.ResumeButton.onClick, new EventDelegate(this, "DismissPushNotificationPopup"));
      DAS.Info("HomeBehaviour", "Clearing Push Notifications");
      ProfileServiceDataSender.ClearPushNotifications();
    }
  }

  private void DismissPushNotificationPopup()
  {
    PushNotificationPopup.gameObject.SetActive(false);

  }

  // Update info on screen after receiving a ProfileEvent
  private void ReceiveProfileUpdateEvent()
  {
    // The label update goes through DispatchMain rather than running inside the event callback.
    DispatchMain( () => 
    { 
      GetProfilePoints();        
    });
  }
  
  // Polls for push notifications every second
  IEnumerator CheckForPush()
  {
    // Checks immediately and then once per second, at 0 s, 1 s, 2 s and so on, until the coroutine
    // is stopped.
    while (true)
    {
      GetPushNotifications();
      yield return new WaitForSeconds(1.0f);
    }
  }
   
  // Loads Guide
  public void OnGuideTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    NativeUnityComponentRequestGuide( null );
  }
  
  // Loads User Profile
  public void OnProfileTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    PushScene( "ProfileScene" );
  }

  // Loads Garage
  public void OnGarageTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    PushScene( "GarageVehicleSelectScene" );
  }

  // Loads Single Player modes
  public void OnPlaySoloTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    // Solo play creates a Local navigator before the push; the friends path leaves the navigator
    // choice to the next screen.
    Navigator.CreateNavigator(NavigatorType.Local);
    PushScene( "GameTypeSelectScene" );
  }

  // Loads Multiplayer modes
  public void OnPlayWithFriendsTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    PushScene( "HostSettingsScene" );
  }

  // Loads Settings
  public void OnSettingsTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    PushScene( "ReleaseSettingsScene" );
  }

  // Only loads Dev Settings if available
  public void OnDevSettingsTapped()
  {
    if (_DevSettingsEnabled)
    {
      AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
      PushScene( "DevSettingsScene" );
    }
  }
  
  // Loads Privacy Policy through external browser
  private void PrivacyLinkHandler() {
    Application.OpenURL( "http://go.example/privacy" );
  }
  
  // Loads Tutorial Scene
  public void OnTutorialTapped() 
  {
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    PushScene( "TutorialSkipScene" );
  }
  
  // Requests the Guide from the native layer
  [DllImport( "rushhour" )]
  private static extern void NativeUnityComponentRequestGuide( string initParam );
}
