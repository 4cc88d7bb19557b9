/*
 * Runs the host's player-selection screen. It keeps one row per remote player in two grids: one
 * for players who can be invited and one for players already in the lobby. Tapping a row sends a
 * connect or disconnect request. UpdateUI builds, moves and deletes rows; it runs on entry and
 * again through DispatchMain after every player-service or lobby update. The three service
 * handlers are subscribed in WillTransitionIn and removed on transition out or on a lobby failure,
 * which clears the lobbies and pops to the navigator's home. Done is enabled only when the lobby
 * holds more than one game player.
 */
using UnityEngine;
using System.Collections.Generic;

public class HostSetupBehaviour : Cyvavio.BaseBehaviour {

  public UILabel BackButtonLabel;
  public UILabel TopBannerLabel;
  public UILabel DoneButtonLabel;
  public UIButton BackButton;
  public UIButton DoneButton;
  public VehicleDisconnectedModule BundleMismatchPopup;
  public UIGrid AvailablePlayerGrid;
  public GameObject AvailablePlayer;
  public UILabel LookingForPlayersLabel;
  public UIGrid ConnectedPlayerGrid;

  /// <summary>
  /// Maps a remote player's id to that player's single row object, whichever grid the row sits in.
  /// It is rebuilt empty on each transition in, before the first UpdateUI reads and fills it.
  /// </summary>
  private Dictionary<byte, GameObject> AvailablePlayerObjectsDictionary;

  /// <summary>
  /// OnNamePressed sends a connect request only while the lobby holds fewer game players than this.
  /// With 4 already in the lobby, tapping a disconnected player sends nothing.
  /// </summary>
  private static readonly int MAX_LOBBY_PLAYERS = 4;

  protected override void WillTransitionIn() {
    BackButtonLabel.text = "BACK";
    TopBannerLabel.text = "CHOOSE [FF0000]PLAYERS[-]";
    DoneButtonLabel.text = "DONE";
    // Must exist before UpdateUI runs on the next line, because UpdateUI looks up and adds rows
    // here.
    AvailablePlayerObjectsDictionary = new Dictionary<byte, GameObject> ();
    UpdateUI();

    // These three subscriptions are undone in WillTransitionOut, and earlier in
    // ReceiveLobbyFailedEvent when the lobby fails.
    PlayerServiceDataReceiver.OnPlayerServiceUpdated += ReceivePlayerServiceUpdate;
    GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveGameServiceUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
    // The popup's OK button calls BundleMismatchPopupClose, which hides the popup that
    // OnNamePressed shows on a version mismatch.
    BundleMismatchPopup.OkButton.onClick.Add(new EventDelegate(this, "BundleMismatchPopupClose"));
  }

  protected override void DidTransitionIn() {
    // Button handlers are attached only after the transition finishes. Scanning for guests starts
    // here and is stopped in OnDonePressed.
    BackButton.onClick.Add (new EventDelegate (this, "OnBackPressed"));
    DoneButton.onClick.Add (new EventDelegate (this, "OnDonePressed"));
    DAS.Info("HostSetupBehaviour", "WiFiName: "+GetWiFiSSID());
    PlayerServiceDataSender.SendStartScanningForGuests();
    LookingForPlayersLabel.text = GetLookingForClientText();
  }

  protected override void WillTransitionOut() {
    PlayerServiceDataReceiver.OnPlayerServiceUpdated -= ReceivePlayerServiceUpdate;
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveGameServiceUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
  }

  private void ReceivePlayerServiceUpdate() {
    DAS.Info("HostSetupBehaviour", "Got Player Service update as a host");
    // The rebuild is passed to DispatchMain instead of running inside the service callback. The
    // other service handlers here do the same.
    DispatchMain(() => {
      UpdateUI();
    });
  }

  private void ReceiveGameServiceUpdate() {
    DAS.Info("HostSetupBehaviour", "Got Game Service update as a host");
    DispatchMain(() => {
      UpdateUI();
    });
  }

  /// <summary>
  /// Missing lobby data is treated as a game failure, and only an explicit None reason is ignored.
  /// On failure the handlers are unhooked at once so no later update rebuilds the grids. Then,
  /// through DispatchMain, every lobby is removed and the scene pops to the navigator's home, if
  /// there is a current navigator.
  /// </summary>
  private void ReceiveLobbyFailedEvent() {
    DAS.Info("HostSetupBehaviour", "Received Lobby Failed Event");
    var lobbyData = GameServiceDataReceiver.CurrentLobbyData;
    GameLobbyFailedReason failedReason = GameLobbyFailedReason.GameLobbyFailedReasonGameFailed;
    if (lobbyData != null) {
      failedReason = lobbyData.FailedReason;
    }

    if (failedReason == GameLobbyFailedReason.GameLobbyFailedReasonNone) {
      return;
    }

    PlayerServiceDataReceiver.OnPlayerServiceUpdated -= ReceivePlayerServiceUpdate;
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveGameServiceUpdate;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;

    DispatchMain(() => {
      GameServiceDataReceiver.RemoveAllLobbies();
      var currentNavigator = Navigator.GetCurrent();
      if (currentNavigator != null) {
        PopScene(currentNavigator.Home());
      }
    });
  }
    
  private void BundleMismatchPopupClose() {
    DAS.Event ("NavigationStack.AlertView.Button", "HostSetup.BundleMismatchPopup.Close");
    DAS.Event ("NavigationStack.AlertView", "HostSetup.BundleMismatchPopup.Hide");
    BundleMismatchPopup.gameObject.SetActive (false);
  }

  /// <summary>
  /// The tapped row's GameObject arrives as the EventDelegate parameter bound in UpdateUI. A
  /// connected player gets a disconnect request. Any other state gets a connect request while the
  /// lobby is below MAX_LOBBY_PLAYERS. A row whose id is missing from the player data only logs an
  /// error.
  /// </summary>
  public void OnNamePressed(GameObject name) {
        
    Dictionary<uint, GamePlayerData> connectedGamePlayers = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;
    AvailablePlayerModule availablePlayerModule = name.GetComponent<AvailablePlayerModule>();
    Dictionary<byte, PlayerData> playerData = PlayerServiceDataReceiver.GetPlayerDataDict();

    if (playerData.ContainsKey(availablePlayerModule.GamePlayerId)) {

      PlayerData tappedPlayer = playerData[availablePlayerModule.GamePlayerId];

      // If the local player is absent from the player data, the bundle check is skipped and the
      // request goes ahead.
      if (playerData.ContainsKey(PlayerServiceDataReceiver.MyPlayerId)) {
        PlayerData localPlayer = playerData[PlayerServiceDataReceiver.MyPlayerId];

        // When the bundle versions differ, the popup is shown and the method returns before any
        // request or spinner.
        if (!tappedPlayer.BundleVersion.Equals(localPlayer.BundleVersion)) {

          DAS.Info("OnNamePressed", "Bundle versions do not match");
          DAS.Info("OnNamePressed", "Remote Bundle:" + tappedPlayer.BundleVersion + " Remote groupId: " + tappedPlayer.GroupId);
          DAS.Info("OnNamePressed", "Local Bundle:" + localPlayer.BundleVersion + " Local groupId: " + localPlayer.GroupId);
          DAS.Event("NavigationStack.AlertView", "HostSetup.BundleMismatchPopup.Show");
          BundleMismatchPopup.gameObject.SetActive(true);
          return;
        }
      }

      availablePlayerModule.Setup(tappedPlayer);
      // The spinner stays until a later update rebuilds or removes the row; a full lobby sends no
      // request, so the row is set up again as its state shows.
      availablePlayerModule.SetSpinner(true);

      if (tappedPlayer.ConnectionState == PlayerConnectionState.PlayerConnectionStateConnected) {

        DAS.Event("NavigationStack.Button", "HostSetup.PlayerDisconnect." + availablePlayerModule.PlayerName.text);
        DAS.Event("NavigationStack.LobbyFlow.RemoveRemotePlayerRequest", availablePlayerModule.PlayerName.text);
        PlayerServiceDataSender.SendRequestDisconnect(availablePlayerModule.GamePlayerId);
      }
      else if (connectedGamePlayers.Count < MAX_LOBBY_PLAYERS) {

        DAS.Event("NavigationStack.Button", "HostSetup.PlayerConnect." + availablePlayerModule.PlayerName.text);
        DAS.Event("NavigationStack.LobbyFlow.AddRemotePlayerRequest", availablePlayerModule.PlayerName.text);
        PlayerServiceDataSender.SendRequestConnect(availablePlayerModule.GamePlayerId);
      }
      else {

        DAS.Error("OnNamePressed", "too many players");
        availablePlayerModule.Setup(tappedPlayer);
      }
    }
    else {

      DAS.Error("OnNamePressed", "player not found " + availablePlayerModule.GamePlayerId);
    }
  }

  /// <summary>
  /// Works in three passes. First it adds available rows for remote players who are disconnected or
  /// connecting. Next it moves or creates connected rows for each lobby game player. Last it
  /// destroys stale rows and refreshes Done. It changes nothing while the lobby is missing or
  /// failed, or while the player data is null.
  /// </summary>
  private void UpdateUI() {

    GameLobbyData lobbyData = GameServiceDataReceiver.CurrentLobbyData;

    if (lobbyData == null || lobbyData.FailedReason != GameLobbyFailedReason.GameLobbyFailedReasonNone) { // wait for the scene to change
      return;
    }

    Dictionary<byte, PlayerData> playerDataDictionary = PlayerServiceDataReceiver.GetPlayerDataDict();
    if (playerDataDictionary == null) { // we got a busted player data packet
      return;
    }
    foreach (KeyValuePair<byte, PlayerData> entry in playerDataDictionary) {
      PlayerData playerValue = entry.Value;
      if (playerValue.PlayerType == GamePlayerType.GamePlayerTypeRemote) {
        if (playerValue.ConnectionState == PlayerConnectionState.PlayerConnectionStateDisconnected ||
           (playerValue.ConnectionState == PlayerConnectionState.PlayerConnectionStateConnecting)) {
          // A row is created only for an id not yet in the dictionary, so a player who stays
          // disconnected across updates keeps a single row.
          if (!AvailablePlayerObjectsDictionary.ContainsKey (playerValue.GamePlayerId)) {
            GameObject availablePlayer = NGUITools.AddChild (AvailablePlayerGrid.gameObject, AvailablePlayer);
            AvailablePlayerGrid.Reposition ();
            AvailablePlayerModule availablePlayerModule = availablePlayer.GetComponent<AvailablePlayerModule> ();
            availablePlayerModule.Setup (playerValue);
            UIButton nameButton = availablePlayer.GetComponent<UIButton> ();
            var eventDelegate = new EventDelegate(this, "OnNamePressed");
            // Binds the row object as OnNamePressed's argument, so each tap reports which row was
            // pressed.
            eventDelegate.parameters[0] = new EventDelegate.Parameter(availablePlayer, "value");
            nameButton.onClick.Add(eventDelegate);
            AvailablePlayerObjectsDictionary.Add (playerValue.GamePlayerId, availablePlayer);
          }
        }
      }
    }

    if (lobbyData != null) {
      if (lobbyData.GamePlayers != null) {
        var gamePlayerDictionary = new Dictionary<uint, GamePlayerData>(lobbyData.GamePlayers);
        foreach (var gamePlayerEntry in gamePlayerDictionary.Values) {
          var playerData = PlayerServiceUtils.GetPlayer(gamePlayerEntry.GamePlayerId);
          // Take a remote player 3 who is disconnected: he already has a row in the available
          // grid. Once he appears in the lobby, that same row is moved to the connected grid. A
          // lobby player with no row gets a new connected row only if the player data marks them
          // remote, so the local host never gets one.
          if (AvailablePlayerObjectsDictionary.ContainsKey (gamePlayerEntry.GamePlayerId)) {
            SwapParentGridForPlayer (gamePlayerEntry, AvailablePlayerGrid, ConnectedPlayerGrid);
          } else if (playerData != null && playerData.PlayerType == GamePlayerType.GamePlayerTypeRemote) {
            GameObject connectedPlayer = NGUITools.AddChild (ConnectedPlayerGrid.gameObject, AvailablePlayer);
            ConnectedPlayerGrid.Reposition ();
            AvailablePlayerModule availablePlayerModule = connectedPlayer.GetComponent<AvailablePlayerModule> ();
            availablePlayerModule.Setup (playerData);

            UIButton nameButton = connectedPlayer.GetComponent<UIButton> ();
            var eventDelegate = new EventDelegate(this, "OnNamePressed");
            eventDelegate.parameters[0] = new EventDelegate.Parameter(connectedPlayer, "value");
            nameButton.onClick.Add(eventDelegate);
            AvailablePlayerObjectsDictionary.Add (gamePlayerEntry.GamePlayerId, connectedPlayer);
          }
        }
      }
    }

    //delete anything that needs to be deleted
    var listOfKeysToDelete = new List<byte> ();
    // Keys are gathered first and removed in the next loop, because changing a Dictionary while
    // enumerating its Keys throws.
    foreach (byte key in AvailablePlayerObjectsDictionary.Keys) {
      // Rows whose player vanished or became unavailable are removed, and so is the connected row
      // of a player who disconnected (the next update lists that player as available again);
      // available rows of disconnected or connecting players stay.
      if (playerDataDictionary.ContainsKey (key) == false) {
        listOfKeysToDelete.Add (key);
        continue;
      }
      var value = playerDataDictionary [key];
      if ((value.ConnectionState == PlayerConnectionState.PlayerConnectionStateDisconnected &&
           AvailablePlayerObjectsDictionary [key].transform.parent == ConnectedPlayerGrid.transform) ||
          value.ConnectionState == PlayerConnectionState.PlayerConnectionStateUnavailable) {
        listOfKeysToDelete.Add (key);
      }
    }

    foreach (byte key in listOfKeysToDelete) {
      DAS.Info ("HostSetupBehaviour", "Deleting key: " + key);
      // Both grids are repositioned because the destroyed row may have been in either one.
      NGUITools.Destroy(AvailablePlayerObjectsDictionary [key]);
      AvailablePlayerGrid.Reposition ();

      ConnectedPlayerGrid.Reposition ();
      AvailablePlayerObjectsDictionary.Remove (key);
    }

    DoneButton.isEnabled = CanProceed ();
  }

  /// <summary>
  /// Returns without change when the id has no row. Otherwise it refreshes the row with current
  /// player data and reparents it. MarkParentAsChanged lets the row's NGUI widgets pick up the new
  /// parent, and both grids are then repositioned to close the gap and fit the row.
  /// </summary>
  private void SwapParentGridForPlayer(GamePlayerData gamePlayer, UIGrid oldParent, UIGrid newParent) {

    byte playerId = gamePlayer.GamePlayerId;
    var playerData = PlayerServiceUtils.GetPlayer (playerId);
    if (!AvailablePlayerObjectsDictionary.ContainsKey(playerId)) {
      return;
    }

    GameObject thePlayer = AvailablePlayerObjectsDictionary [playerId];
    AvailablePlayerModule availablePlayerModule = thePlayer.GetComponent<AvailablePlayerModule>();
    availablePlayerModule.Setup(playerData);

    thePlayer.transform.parent = newParent.transform;
    NGUITools.MarkParentAsChanged(thePlayer);
    oldParent.Reposition ();
    newParent.Reposition ();
  }

  /// <summary>
  /// Returns true at two or more lobby game players, for example the host plus one guest.
  /// </summary>
  private bool CanProceed() {
    Dictionary<uint, GamePlayerData> connectedGamePlayers = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;
    return (connectedGamePlayers.Count > 1);
  }

  void OnBackPressed() {

    DAS.Event("NavigationStack.Button", "HostSetup.Back");
    PopScene();
  }

  void OnDonePressed() {

    DAS.Event("NavigationStack.Button", "HostSetup.Done");
    // Scanning stops before the navigator's next scene is pushed.
    PlayerServiceDataSender.SendStopScanningForGuests ();
    PushScene(Navigator.GetCurrent().Next());
  }

  private string GetLookingForClientText() {
    string wifiName = GetWiFiSSID();
    // Shows a WiFi prompt when the SSID is empty or contains "UNKNOWN SSID" in any letter case.
    if (wifiName.ToUpper().Contains("UNKNOWN SSID") || wifiName.Length == 0) {
      return "PLEASE ENABLE WIFI ON YOUR DEVICE TO CONTINUE";
    }
    return "LOOKING FOR PLAYERS ON " + wifiName;
  }

  private string GetWiFiSSID () {
    return Cyvavio.Bridge.ApplicationServices.GetWifiSSIDName ();
  }
}
