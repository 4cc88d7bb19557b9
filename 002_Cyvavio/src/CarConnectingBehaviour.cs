/*
 * Drives the screen shown while the local player's connect-to-vehicle request is pending, and
 * turns lobby replies into a scene change. On entry it sends the request, subscribes to two lobby
 * events and starts timing. The event handlers only set flags, and Update consumes those flags
 * each frame until the state reaches Finished. Three outcomes end the flow: a connected reply
 * pushes the next scene, a lobby failure pops to home or start, and a failed or timed-out
 * connection shows a message before a delayed pop. Leaving the screen unsubscribes and stops the
 * pending coroutine.
 */
using System.Collections;
using Cyvavio;
using UnityEngine;

/// <summary>
/// Handles the intermediate view as the device attempts to establish a connection with a vehicle.
/// </summary>
public class CarConnectingBehaviour : BaseBehaviour {

  /// <summary>
  /// Member order matters, because HandleLobbyUpdate compares states with "&gt;", so only
  /// Connecting and Finished count as past RequestedConnection.
  /// </summary>
  private enum OperationState {

    Initialized,
    RequestedConnection,
    Connecting,
    Finished
  }

  [SerializeField]
  public UILabel StatusLabel = null;

  [SerializeField]
  public GameObject Spinner = null;

  private OperationState _State = OperationState.Initialized;

  #region Tuning parameters

  /// <summary>
  /// Replies arriving within 0.5 seconds of the request stay flagged and are handled on the first
  /// frame after that.
  /// </summary>
  private float _MinElapsedTime = 0.5f;
  private float _UpdateResponseTimeout = 3.0f;
  /// <summary>
  /// Measured from the connection request, not from the last reply, so the whole attempt gets about
  /// 10 seconds.
  /// </summary>
  private float _WatchdogTimeout = 10.0f;

  #endregion

  private bool _LobbyNeedsUpdate = false;
  private bool _LobbyFailed = false;

  private float _ConnectionRequestTime = 0.0f;
  private float _LastLobbyUpdateTime = 0.0f;

  protected virtual void SendConnectionRequest() {
    VehicleConnectRequest connectRequest = Navigator.GetCurrent().ConnectRequest;
    GameServiceDataSender.SendConnectVehicleForLocalPlayer(connectRequest.UuId);
  }

  protected virtual GamePlayerData GetGamePlayer() {
    GamePlayerData localPlayerData = null;

    GameLobbyData currentLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    if (currentLobbyData != null) {
      localPlayerData = currentLobbyData.LocalPlayer;
    }

    return localPlayerData;
  }

  protected override void DidTransitionIn() {
    DAS.Info("CarConnectingBehaviour", "Transitioning in");

    base.DidTransitionIn();
    GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
    SendConnectionRequest();
    _State = OperationState.RequestedConnection;
    _ConnectionRequestTime = Time.time;
    // The request is cleared only after its UUID has been sent, so it is used once.
    Navigator.GetCurrent().ConnectRequest = null;

    DeviceBackButtonIgnore = true;
  }

  protected override void WillTransitionOut() {
    base.WillTransitionOut();
    StopAllCoroutines();
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;

    DeviceBackButtonIgnore = false;
  }

  protected override void Update() {
    base.Update();
    // Once Finished, pending flags are ignored, including a lobby failure raised later.
    if (_State != OperationState.Finished) {
      HandleLobbyUpdates();
    }
  }

  private void HandleLobbyUpdates() {
    if (_LobbyFailed) {
      _LastLobbyUpdateTime = Time.time;
      HandleLobbyFailed();
    }
    else {
      float currTime = Time.time;
      bool minElapsedTimeReached = (currTime - _ConnectionRequestTime) > _MinElapsedTime;

      // If the minimum time has not passed, the flag stays set and the same update is retried on
      // the next frame.
      if (_LobbyNeedsUpdate) {
        _LastLobbyUpdateTime = currTime;
        if (minElapsedTimeReached) {
          HandleLobbyUpdate();
        }
      }

      if (_State != OperationState.Finished) {
        // After the first reply this drops to 1 second, so the first poll waits 3 seconds and
        // later polls come every 1 second. Example: request at t=0 with no update ever arriving
        // gives polls at about t=3, 4, 5 and so on until the watchdog. A poll is sent only once
        // the lobby has a local player to ask for.
        if ((currTime - _LastLobbyUpdateTime) > _UpdateResponseTimeout) {
          _LastLobbyUpdateTime = Time.time;
          GameLobbyData currentLobbyData = GameServiceDataReceiver.CurrentLobbyData;
          if ((currentLobbyData != null) && (currentLobbyData.LocalPlayer != null)) {
            GameServiceDataSender.RequestLobbyUpdate(currentLobbyData.LocalPlayer.GamePlayerId);
          }

          _UpdateResponseTimeout = 1.0f;
        }
        else if ((currTime - _ConnectionRequestTime) > _WatchdogTimeout) {
          TransitionToFinished();
          DAS.Event("NavigationStack.LobbyFlow.CarConnecting", "Failed.Timeout");
          HandleConnectionFailed();
        }
      }
    }
  }

  private void ReceiveLobbyUpdate() {
    _LobbyNeedsUpdate = true;
  }

  private void TransitionToFinished() {
    _State = OperationState.Finished;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
  }

  private void HandleLobbyUpdate() {

    GamePlayerData localPlayerData = GetGamePlayer();

    if (localPlayerData == null) {
      // While still in RequestedConnection a missing player is not a failure; the flag is left
      // set, so this check repeats every frame.
      if (_State > OperationState.RequestedConnection) {
        TransitionToFinished();
        DAS.Event("NavigationStack.LobbyFlow.CarConnecting", "Failed.?");
        HandleConnectionFailed();
      }
      return;
    }

    ConnectionState connectionState = localPlayerData.ConnectionState;
    GameLobbyData currentLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    DAS.Info("CarConnectingScene.ReceiveLobbyUpdate", string.Format("[{0:X}] ConnectionState: {1} OperationState: {2}",
                                                                    localPlayerData.VehicleConnectionUUID,
                                                                    connectionState,
                                                                    _State));
    DAS.Info("CarConnectingBehaviour", GameServiceDataReceiver.CurrentLobbyData.ToString());
    if ((_State == OperationState.Initialized) || (_State == OperationState.Finished)) {
      _LobbyNeedsUpdate = false;
      return;
    }

    // The first usable reply only confirms that the request was seen; a fresh update is asked for,
    // and the real state is judged on the next reply.
    if (_State == OperationState.RequestedConnection) {
      GameServiceDataSender.RequestLobbyUpdate(localPlayerData.GamePlayerId);
      _LobbyNeedsUpdate = false;
      _State = OperationState.Connecting;
      return;
    }

    // Any state other than Connecting ends the attempt here, before the branches below choose
    // between the next scene and the failure message.
    if ((currentLobbyData != null) && (connectionState != ConnectionState.Connecting) && (_State == OperationState.Connecting)) {
      TransitionToFinished();
    }

    // Example: Connecting then Connected ends the flow here and pushes the next scene; a reply
    // still saying Connecting leaves the state unchanged and waits for the next update.
    if (connectionState == ConnectionState.Connected) {
      DAS.Event("NavigationStack.LobbyFlow.CarConnecting", "Connected");
      PushScene(Navigator.GetCurrent().Next(), null);
    }
    else if ((connectionState == ConnectionState.Disconnected) || (connectionState == ConnectionState.Unavailable)) {
      DAS.Event("NavigationStack.LobbyFlow.CarConnecting", "Failed.Unavailable");
      HandleConnectionFailed();
    }
    _LobbyNeedsUpdate = false;

  }

  private void HandleConnectionFailed() {
    Spinner.SetActive(false);
    StatusLabel.text = "CONNECTION FAILED";
    // The coroutine is started by name, so the StopAllCoroutines call in WillTransitionOut can
    // cancel it if the screen leaves first.
    StartCoroutine("UpdateStatusText");
  }

  private IEnumerator UpdateStatusText() {
    yield return new WaitForSeconds(2f);

    GameLobbyData currLobbyData = GameServiceDataReceiver.CurrentLobbyData;

    // The pop happens only when lobby data exists and has no failure reason; otherwise this screen
    // does not move itself.
    if ((currLobbyData != null) && (currLobbyData.FailedReason == GameLobbyFailedReason.GameLobbyFailedReasonNone)) {
      PopScene(Navigator.GetCurrent().Previous(), null);
    }
  }

  private void ReceiveLobbyFailedEvent() {
    _LobbyFailed = true;
  }

  /// <summary>
  /// Unsubscribing and setting Finished at the start keeps later events and frames from running
  /// this twice.
  /// </summary>
  private void HandleLobbyFailed() {
    GameLobbyData currLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    _State = OperationState.Finished;

    // With no lobby data, the default is GameFailed, which leads to the Home scene.
    GameLobbyFailedReason failedReason = GameLobbyFailedReason.GameLobbyFailedReasonGameFailed;
    if (currLobbyData != null) {
      failedReason = currLobbyData.FailedReason;
    }

    DAS.Info("CarConnectingBehaviour", "Received Lobby Failed Event");
    // The failure reason has already been read into a local, so removing the lobbies here does not
    // change which scene is chosen.
    GameServiceDataReceiver.RemoveAllLobbies();

    if (failedReason == GameLobbyFailedReason.GameLobbyFailedReasonGameFailed) {
      PopScene(Navigator.GetCurrent().Home(), null);
    }
    else {
      PopScene(Navigator.GetCurrent().Start(), null);
    }
  }
}
