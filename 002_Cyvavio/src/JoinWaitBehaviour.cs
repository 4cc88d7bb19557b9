/*
 * Shows a guest's waiting screen and follows the host's pre-game state, updating the title for
 * each state. When the host reaches the in-lobby state, it pushes the navigator's next scene.
 * Player-service updates, lobby updates and lobby events all rerun UpdateState through
 * DispatchMain. The three handlers are removed on back (PopScene) and just before the push.
 */
using UnityEngine;

public class JoinWaitBehaviour : Cyvavio.BaseBehaviour {

  public UILabel BackButtonLabel;
  public UILabel TopBannerLabel;
  public UILabel TitleLabel;
  public UIButton BackButton;

  protected override void WillTransitionIn() {
    BackButtonLabel.text = "BACK";
    TopBannerLabel.text = "JOIN [FF0000]GAME[-]";
    TitleLabel.text = GetWaitingForHostText ();

    PlayerServiceDataReceiver.OnPlayerServiceUpdated += OnPlayerServiceUpdate;
    GameServiceDataReceiver.OnGameLobbyDataUpdated += OnGameLobbyUpdate;
    GameServiceDataReceiver.OnGameLobbyEventReceived += OnGameLobbyEvent;
  }

  protected override void DidTransitionIn() {
    // Back goes through the PopScene override, so the handlers are unhooked. UpdateState runs once
    // here so that a lobby already present on entry is shown.
    BackButton.onClick.Add (new EventDelegate (this, "PopScene"));
    UpdateState ();
  }

  /// <summary>
  /// Logs the back event and unhooks all three handlers before passing sceneName to the base
  /// PopScene.
  /// </summary>
  protected override void PopScene(string sceneName = null, Bundle bundle = null) {

    DAS.Event("NavigationStack.Button", "JoinWait.Back");
    PlayerServiceDataReceiver.OnPlayerServiceUpdated -= OnPlayerServiceUpdate;
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= OnGameLobbyUpdate;
    GameServiceDataReceiver.OnGameLobbyEventReceived -= OnGameLobbyEvent;
    base.PopScene(sceneName);
  }

  private void UpdateState() {
    if (GameServiceDataReceiver.CurrentLobbyData != null) {
      // A failed lobby is discarded and a new client game is requested, so the guest keeps waiting
      // on this screen.
      if (GameServiceDataReceiver.CurrentLobbyData.State == GameLobbyState.GameLobbyStateFailed) {
        TitleLabel.text = GetWaitingForHostText();
        GameServiceDataReceiver.RemoveAllLobbies();
        GameServiceDataSender.SendCreateClientGame();
      }
      else {
        switch (GameServiceDataReceiver.CurrentLobbyData.HostState) {
        case HostPreGameLobbyState.HostPreGameLobbyStateNone:
          TitleLabel.text = GetWaitingForHostText();
          break;

        case HostPreGameLobbyState.HostPreGameLobbyStatePlayerSelection:
          TitleLabel.text = "CONNECTED TO HOST";
          break;

        case HostPreGameLobbyState.HostPreGameLobbyStateGameSelection:
          TitleLabel.text = "HOST SELECTING GAME...";
          break;

        case HostPreGameLobbyState.HostPreGameLobbyStateInLobby:
          // Handlers are unhooked before the push so that a later update cannot push the next
          // scene a second time.
          PlayerServiceDataReceiver.OnPlayerServiceUpdated -= OnPlayerServiceUpdate;
          GameServiceDataReceiver.OnGameLobbyDataUpdated -= OnGameLobbyUpdate;
          GameServiceDataReceiver.OnGameLobbyEventReceived -= OnGameLobbyEvent;
          PushScene(Navigator.GetCurrent().Next());
          break;
        }
      }
    } else {
      TitleLabel.text = GetWaitingForHostText();
    }
  }

  private void OnPlayerServiceUpdate() {
    DAS.Info("JoinWaitBehaviour", "Got Player Service update as a client");
    DispatchMain(() => {
      UpdateState();
    });
  }

  private void OnGameLobbyUpdate() {
    DAS.Info("JoinWaitBehaviour", "Got Game Lobby update as a client");
    DispatchMain(() => {
      UpdateState();
    });
  }

  private void OnGameLobbyEvent() {
    DAS.Info("JoinWaitBehaviour", "Got Game Lobby event as a client");
    DispatchMain(() => {
      UpdateState();
    });
  }

  private string GetWaitingForHostText() {
    string wifiName = GetWiFiSSID();
    if (wifiName.ToUpper().Contains("UNKNOWN SSID") || wifiName.Length == 0) {
      return "PLEASE ENABLE WIFI ON YOUR DEVICE TO CONTINUE";
    }
    // The [FF0000]…[-] markup colours part of the title red; the WiFi check matches the host
    // screen's.
    return "WAITING [FF0000]FOR HOST ON [-]" + wifiName;
  }

  private string GetWiFiSSID () {
    return Cyvavio.Bridge.ApplicationServices.GetWifiSSIDName ();
  }
}
