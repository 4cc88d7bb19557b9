/*
 * Drives the add-AI-player screen. It tracks the selected vehicle and shows its state on the
 * vehicle cell and the action button. On tap it sends the user to an app store, updates firmware,
 * or queues a connect request with the chosen difficulty and pushes the next scene. Lobby and
 * failure events are subscribed in DidTransitionIn and removed in WillTransitionOut. Vehicle-state
 * callbacks are observed between WillTransitionIn and WillTransitionOut, and UpdateUI is the
 * shared refresh called after transition, scroll, vehicle change and firmware completion.
 */
using System.Collections;
using Cyvavio;
using Cyvavio.Models;
using Cyvavio.UI;

using UnityEngine;

public class AiBehaviour : BaseVehicleSelectBehaviour {

  /// <summary>
  /// Reset to medium on each DidTransitionIn, changed only by changeDifficulty, and read by AddAI
  /// when it builds the connect request.
  /// </summary>
  private AIDifficultyLevel Difficulty;
  public UISlider DifficultySlider;

  public UILabel PageTitle;
  public UILabel StartButtonLabel;
  public UILabel EasyText;
  public UILabel MediumText;
  public UILabel HardText;
  public UIButton AddAIButton;

  public UIButton BackButton;

  /// <summary>
  /// Vehicle UUID recorded by AddAI that ReceiveLobbyUpdate matches lobby players against; it is
  /// set to 0 when a non-AI player holds that vehicle, so later updates stop matching.
  /// </summary>
  private ulong AiSelectedVehicle;

  protected override void WillTransitionIn() {
    base.WillTransitionIn();
    // Kept disabled until UpdateUI has run after the transition and decided whether the vehicle
    // can take an AI.
    AddAIButton.isEnabled = false;
    StartObservingVehicle(LastSelectedVehicle);
  }

  // Invoke after UI elements have transitioned in
  protected override void DidTransitionIn() {
    base.DidTransitionIn();
    // Handlers are bound by method name string, so renaming PopScene, OnActionButtonTapped or
    // changeDifficulty breaks these bindings.
    BackButton.onClick.Add(new EventDelegate(this, "PopScene"));
    AddAIButton.onClick.Add(new EventDelegate(this, "OnActionButtonTapped"));
    DifficultySlider.onChange.Add(new EventDelegate(this, "changeDifficulty"));
    Difficulty = AIDifficultyLevel.AI_DIFFICULTY_MEDIUM;
    PageTitle.text = "ADD AI PLAYER";
    BackButtonLabel.text = "BACK";
    EasyText.text = "EASY";
    MediumText.text = "MEDIUM";
    HardText.text = "HARD";
    // Each subscription here needs the matching removal in WillTransitionOut so lobby events stop
    // reaching this screen after it leaves.
    GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
    UpdateUI();
  }

  // Invoke before UI elements transition out
  protected override void WillTransitionOut() {
    base.WillTransitionOut();
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    StopObservingVehicle(LastSelectedVehicle);
  }

  protected override void HandleDidScrollToCellEvent(ScrollView scrollView, int itemIndex, ReusableScrollViewItem item) {
    base.HandleDidScrollToCellEvent(scrollView, itemIndex, item);
    UpdateUI();
  }

  // For now just update our UI on any state change.
  protected override void OnVehicleStateChanged(Vehicle vehicle) {
    DispatchMain(() => {
      UpdateUI();
    });
  }

  private void UpdateUI() {
    if (LastSelectedVehicle == null) {
      // Don't continue updating current UI.
      return;
    }

    BackButton.enabled = true;

    // Only a Corax model can need an unlock; every other model clears the flag so an earlier Corax
    // selection does not leave it set.
    if (LastSelectedVehicle.ModelId == VehiclePool.MODEL_ID_CORAX) {
      ProfileData profile = ProfileServiceDataReceiver.GetLocalProfile();
      if (profile.CoraxUnlocked) {
        BaseVehicleCell.NeedsCoraxUnlock = false;
      }
      else {
        BaseVehicleCell.NeedsCoraxUnlock = true;
      }
    }
    else {
      BaseVehicleCell.NeedsCoraxUnlock = false;
    }

    // Checks run in priority order and each branch sets exactly one need-flag;
    // OnActionButtonTapped uses the same order, so the label shown here matches the action a tap
    // takes.
    if (LastSelectedVehicle.IsOverDriveVehicle()) {
      StartButtonLabel.text = "DOWNLOAD";
      BaseVehicleCell.NeedsOverDriveApp = true;
      BaseVehicleCell.NeedsAppUpdate = false;
      BaseVehicleCell.NeedsFirmwareUpdate = false;
      BaseVehicleCell.DrawUpdate();
    }
    else if (LastSelectedVehicle.FirmwareRequiresAppUpdate()) {
      StartButtonLabel.text = "UPDATE";
      BaseVehicleCell.NeedsOverDriveApp = false;
      BaseVehicleCell.NeedsAppUpdate = true;
      BaseVehicleCell.NeedsFirmwareUpdate = false;
      BaseVehicleCell.DrawUpdate();        
    }
    else if (LastSelectedVehicle.IsCompatibleWithCurrentFirmware() == false) {
      StartButtonLabel.text = "UPDATE";
      BaseVehicleCell.NeedsOverDriveApp = false;
      BaseVehicleCell.NeedsFirmwareUpdate = true;
      BaseVehicleCell.NeedsAppUpdate = false;
      BaseVehicleCell.DrawUpdate();      
    }
    else {
      StartButtonLabel.text = "ADD AI";
      BaseVehicleCell.NeedsOverDriveApp = false;
      BaseVehicleCell.NeedsFirmwareUpdate = false;
      BaseVehicleCell.NeedsAppUpdate = false;
      BaseVehicleCell.DrawUpdate();            
    }

    // Disabled when the vehicle is connected or disconnected, sits on its charger contacts (a bit
    // tested in BatteryState), or needs an app update; any other state enables it.
    if ((LastSelectedVehicle.ConnectionState == Cyvavio.ConnectionState.Connected) ||
        (LastSelectedVehicle.ConnectionState == Cyvavio.ConnectionState.Disconnected) ||
        (((Vehicle.VehicleOperatingModeFlags)LastSelectedVehicle.BatteryState & Vehicle.VehicleOperatingModeFlags.IsOnChargerContacts) == Vehicle.VehicleOperatingModeFlags.IsOnChargerContacts) ||
        (LastSelectedVehicle.FirmwareRequiresAppUpdate())) {
      AddAIButton.isEnabled = false;
    }
    else {
      AddAIButton.isEnabled = true;
    }
  }

  public void OnActionButtonTapped() {
    if (LastSelectedVehicle.IsOverDriveVehicle()) {
      DAS.Event("AISelect.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", Cyvavio.Bridge.ApplicationServices.GetAppVersion(), LastSelectedVehicle.FirmwareVersion));
      Cyvavio.Bridge.ApplicationServices.OpenOverDriveAppStoreLink();
    }
    else if (LastSelectedVehicle.FirmwareRequiresAppUpdate()) {
      DAS.Event("AISelect.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", Cyvavio.Bridge.ApplicationServices.GetAppVersion(), LastSelectedVehicle.FirmwareVersion));
      Cyvavio.Bridge.ApplicationServices.OpenAppStoreLink();
    }
    else if (LastSelectedVehicle.IsCompatibleWithCurrentFirmware() == false) {
      // Whatever the update status, DelayAlertDialog dismisses the popup two seconds after
      // completion.
      UpdateFirmware((FirmwareUpdateStatus status) => {
        StartCoroutine(DelayAlertDialog());
      });
    }
    else {
      AddAI();
    }
  }

  protected override void UpdateFirmware(System.Action<FirmwareUpdateStatus> completion) {
    // Both buttons stay locked during the update; DelayAlertDialog re-enables BackButton, and
    // UpdateUI then decides AddAIButton.
    BackButton.isEnabled = false;
    AddAIButton.isEnabled = false;

    base.UpdateFirmware(completion);
  }

  IEnumerator DelayAlertDialog() {
    yield return new WaitForSeconds(2f);
    OTAPopup.SetActive(false);
    UpdateUI();
    BackButton.isEnabled = true;
    DeviceBackButtonIgnore = false;
  }

  public void AddAI() {
    VehicleConnectRequest vehicleConnectRequest = new VehicleConnectRequest(LastSelectedVehicle.UuId, Difficulty);
    // ReceiveLobbyUpdate watches the vehicle the AI is added on.
    AiSelectedVehicle = LastSelectedVehicle.UuId;
    // The request must be on the current navigator entry before PushScene so the next scene can
    // read it.
    Navigator.GetCurrent().ConnectRequest = vehicleConnectRequest;
    PushScene(Navigator.GetCurrent().Next(), null);
  }

  private void ReceiveLobbyUpdate() {
    DAS.Info("AiBehaviour", GameServiceDataReceiver.CurrentLobbyData.ToString());
    DispatchMain(() => {
      // Check if lobby has player
      GameLobbyData lobbyData = GameServiceDataReceiver.CurrentLobbyData;
      // The loop ends at the first connected player on the vehicle that has known PlayerData: an
      // AI player pops the scene, and a human player resets AiSelectedVehicle.
      foreach (GamePlayerData gamePlayerData in lobbyData.GamePlayers.Values) {
        if (gamePlayerData.VehicleConnectionUUID == AiSelectedVehicle) {
          if (gamePlayerData.ConnectionState == Cyvavio.ConnectionState.Connected) {
            PlayerData validPlayer = PlayerServiceUtils.GetPlayer(gamePlayerData.GamePlayerId);
            if (validPlayer != null) {
              if (validPlayer.PlayerType == GamePlayerType.GamePlayerTypeAi) {
                // Car has connected succesfully. Pop the scene.
                GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
                PopScene();
              }
              else {
                AiSelectedVehicle = 0;
              }
              break;
            }
          }
        }
      }
    });
  }

  private void changeDifficulty() {
    float newVal = UIProgressBar.current.value;

    // Example: 0.25 gives easy and 0.75 gives hard; medium needs the value to be exactly 0.5.
    if (newVal < .5f) {
      DAS.Info("AiBehaviour", "EASY");
      Difficulty = AIDifficultyLevel.AI_DIFFICULTY_EASY;
    }
    else if (newVal > .5f) {
      Difficulty = AIDifficultyLevel.AI_DIFFICULTY_HARD;
      DAS.Info("AiBehaviour", "HARD");
    }
    else {
      Difficulty = AIDifficultyLevel.AI_DIFFICULTY_MEDIUM;
      DAS.Info("AiBehaviour", "MEDIUM");
    }
  }

  void ReceiveLobbyFailedEvent() {
    DAS.Info("AIBehaviour", "Received Lobby Failed Event");
    // Both handlers are removed first so no further lobby event acts on this screen, then it pops
    // straight to the navigator's home scene.
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    DispatchMain(() => {
      PopScene(Navigator.GetCurrent().Home());
    });
  }
}
