/*
 * Shows the local profile's name, upgrade points, avatar and star count, and redraws them through
 * DispatchMain on each profile-service update. Button handlers and the name-change subscription
 * are added after the transition in, and both event subscriptions are removed in
 * WillTransitionOut. A name from the edit module reaches the profile service only if it is
 * non-empty, differs from the current name and is not made of spaces alone.
 */
using UnityEngine;
using Cyvavio;

public class ProfileBehaviour : BaseBehaviour {
  public UIButton BackButton;
  public UIButton MedalsButton;
  public UIButton EditNameButton;
  public UIButton ChooseAvatarButton;
  public UIButton AvatarButton;

  public UILabel BackButtonLabel;
  public UILabel TitleLabel;
  public UILabel ProfileNameLabel;
  public UILabel UpgradePointsValue;

  public UI2DSprite AvatarSprite;
  public UILabel StarCountLabel;
  public UILabel HintLabel;

  public EditNameModule ChangeProfileNameModule;

  /// <summary>
  /// UpdateUI runs before subscribing, so the screen is filled from the profile held at entry.
  /// </summary>
  protected override void WillTransitionIn() {
    BackButtonLabel.text = "HOME";
    TitleLabel.text = "DRIVER [FF0000]PROFILE[-]";
    UpdateUI();
    SetUIState(UIState.UIStateProfile);
    ProfileServiceDataReceiver.OnProfileServiceUpdated += ReceiveProfileUpdateEvent;
  }

  protected override void DidTransitionIn() {    
    BackButton.onClick.Add(new EventDelegate(this, "OnBackButtonPressed"));
    EditNameButton.onClick.Add(new EventDelegate(this, "OnEditNamePressed"));
    MedalsButton.onClick.Add(new EventDelegate(this, "OnMedalsButtonPressed"));
    ChooseAvatarButton.onClick.Add(new EventDelegate(this, "OnChooseAvatarPressed"));
    AvatarButton.onClick.Add(new EventDelegate(this, "OnChooseAvatarPressed"));

    EditNameModule.OnNameChanged += OnNameChanged;
  }

  protected override void WillTransitionOut() {
    EditNameModule.OnNameChanged -= OnNameChanged;
    ProfileServiceDataReceiver.OnProfileServiceUpdated -= ReceiveProfileUpdateEvent;
  }

  /// <summary>
  /// Does nothing without a local profile. A null name shows as empty, and stars read total/max,
  /// e.g. 7/30.
  /// </summary>
  void UpdateUI() {
    var profile = ProfileServiceDataReceiver.GetLocalProfile();

    if (profile != null) {
      if (profile.Name == null) {
        ProfileNameLabel.text = string.Empty;
      }
      else {
        ProfileNameLabel.text = profile.Name.ToUpper();
      }
      UpgradePointsValue.text = profile.UpgradePoints.ToString();
      AvatarSprite.sprite2D = AvatarService.GetFullBodySprite(profile.AvatarId);
      StarCountLabel.text = ProfileServiceDataSender.GetTotalNumStars() + "/" + ProfileServiceDataSender.GetMaxNumStars();
    }
  }

  private void ReceiveProfileUpdateEvent() {
    DispatchMain(delegate {
      UpdateUI();
    });
  }

  void OnBackButtonPressed() {
    // Back first closes an open name editor; only a second press leaves the screen.
    if (ChangeProfileNameModule.gameObject.activeSelf) {
      ChangeProfileNameModule.gameObject.SetActive(false);
    }
    else {
      PopScene(null, null);
    }
  }

  void OnMedalsButtonPressed() {
    EditNameButton.onClick.Clear();
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuTransition);
    PushScene("ProfileMedalsScene", null);
  }

  void OnChooseAvatarPressed() {
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuTransition);
    PushScene("AvatarSelectScene", null);
  }

  void OnEditNamePressed() {
    ChangeProfileNameModule.gameObject.SetActive(true);
    ChangeProfileNameModule.Setup(ProfileServiceDataReceiver.GetLocalProfile().Name, "Enter Nickname. Please do not use your real name.");
  }
  private void OnNameChanged(string name) {
    var profile = ProfileServiceDataReceiver.GetLocalProfile();
    // An empty name or one equal to the current name is ignored. A name such as three spaces
    // passes here and is caught by the space count below.
    if (name != profile.Name && name.Length > 0) {

      DAS.Info("ProfileBehaviour", "ChangeProfileName " + name);

      // don't allow names with only whitespace
      int spaceCount = 0;
      foreach (char c in name.ToCharArray()) {
        if (c == ' ') {
          spaceCount++;
        }
      }

      // Only the space character is counted, so a blank name puts back the stored name in the
      // label and nothing is sent.
      if (spaceCount == name.Length) {
        ProfileNameLabel.text = profile.Name == null ? string.Empty : profile.Name.ToUpper();
      }

      else {
        ProfileServiceDataSender.SetName(name);
      }
    }
  }

}
