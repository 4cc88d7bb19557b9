/*
 * Runs the pre-game lobby screen. On entry it subscribes to lobby-data, lobby-event, player and
 * lobby-failure events, and each of them ends in UpdateUI, passed through DispatchMain. UpdateUI
 * stops on a null or failed lobby. It starts the game for a remote client once the host is ready,
 * and shows the vehicle-disconnected popup when the local vehicle is not connected. Otherwise it
 * orders players as host, remote, then AI and fills the grid through the host, tutorial or remote
 * layout. Grid cells are kept per player id so repeated updates reuse them. Each scene push or pop
 * started here first removes the four listeners.
 */
using UnityEngine;
using Cyvavio;
using Cyvavio.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Extends BaseBehaviour: WillTransitionIn reads state and subscribes, DidTransitionIn wires
/// buttons, and PopScene is overridden so that every pop also disconnects the local vehicle and
/// resets a remote client's lobby state.
/// </summary>
public class PreGameLobbyBehaviour : BaseBehaviour 
{

  /// <summary>
  /// Grid size for a host lobby. UpdateUIForHost pads the grid with empty, clickable slots up to
  /// this many children, e.g. one seated player gets 4 - 1 = 3 empty slots.
  /// </summary>
  private const int MAX_NUM_PLAYERS = 4;
  /// <summary>
  /// Grid size used by UpdateUIForTutorial. With only the host seated, 2 - 1 = 1 empty slot is
  /// added.
  /// </summary>
  private const int MAX_NUM_TUTORIAL_PLAYERS = 2;

  /// <summary>
  /// Snapshot of GameServiceDataReceiver.CurrentLobbyData, re-read on entry, on each lobby-data
  /// update and on failure. UpdateUI and the failure handler treat a null value as having no lobby.
  /// </summary>
  private GameLobbyData currLobbyData;

  public UIButton StartGameButton;
  public GameObject BottomBar;
  public UIButton BackButton;
  public UIGrid PlayerGrid;
  public GameObject PlayerSlot;

  public GameObject WaitingForHostPanel;
  public WaitingForHostModule ClientWaitModule;

  public PreGameTypeModule GameTypeModule;

  public UILabel StartStatusLabel;

  public VehicleDisconnectedModule VehicleDisconnectedPopup;
  public UIButton VehicleDisconnectedPopupOKButton;

  public GameObject GameTypeHintObject;

  /// <summary>
  /// Commander data taken once on entry. CanChangeGameType and CanChangeThreshold scan it for the
  /// hint commander's star type.
  /// </summary>
  private List<CommanderGameData> CommanderList;
  /// <summary>
  /// Rebuilt by SortPlayerList before each layout pass. The layout methods walk it in order and
  /// index playerDict with its ids.
  /// </summary>
  private List<GamePlayerData> sortedPlayerList;
  /// <summary>
  /// Maps a player id to the grid cell made for that player, so later updates call Setup on the
  /// same cell. Empty padding slots are never stored here, so DestroyRemovedPlayers does not touch
  /// them.
  /// </summary>
  private Dictionary<byte, GameObject> knownPlayersDict;

  /// <summary>
  /// Subscribes before anything is read, so updates raised from here on reach this screen.
  /// CommanderList is taken right after the commander data is requested for the lobby's game
  /// definition.
  /// </summary>
  protected override void WillTransitionIn() {
    GameServiceDataReceiver.OnGameLobbyDataUpdated += ReceiveLobbyUpdateEvent;
    PlayerServiceDataReceiver.OnPlayerServiceUpdated += ReceivePlayerUpdateEvent;
    GameServiceDataReceiver.OnGameLobbyEventReceived += ReceiveLobbyEvent;
    GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;

    currLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    // A missing lobby is left from DidTransitionIn, with no commander data to read.
    if (currLobbyData != null) {
      GameServiceDataReceiver.UpdateCommanderGameData(currLobbyData.GameDefinitionId);
    }

    // Created fresh before UpdateUI, because the layout methods add every new cell to it.
    knownPlayersDict = new Dictionary<byte, GameObject>();

    CommanderList = GameServiceDataReceiver.CurrentCommanderData;
    // Builds the screen at once from the entry snapshot. It draws nothing if the lobby is null or
    // has failed.
    UpdateUI();
  }

  protected override void DidTransitionIn() {
    // New cells are placed immediately rather than animated into position.
    PlayerGrid.animateSmoothly = false;

    // Catches a lobby that had already failed before entry. A null lobby counts as GameFailed, so
    // the screen pops to the navigator's Home.
    ReceiveLobbyFailedEvent();

    // Handlers are bound by method name string, so renaming StartGame, BackButtonPressed,
    // OnQuitButtonPressed or OnGameTypeTapped must be matched in these strings.
    StartGameButton.onClick.Add(new EventDelegate(this, "StartGame"));
    BackButton.onClick.Add(new EventDelegate(this, "BackButtonPressed"));
    ClientWaitModule.QuitButton.onClick.Add(new EventDelegate(this, "OnQuitButtonPressed"));
    GameTypeModule.gameTypeButton.onClick.Add(new EventDelegate(this, "OnGameTypeTapped"));

    // The remote client's lobby state moves in three steps: InLobby here, InGame in StartGame, and
    // PreLobby in PopScene.
    if (PlayerServiceUtils.isLocalPlayerRemote()) {
      GameServiceDataSender.SetClientState(ClientLobbyState.ClientLobbyStateInLobby);
    }

    if (currLobbyData != null) {
      DAS.Info("PreGameLobbyBehaviour", "Game Type Info: " + currLobbyData.GameDefinitionId + " " + currLobbyData.ValueToReach);
    }
  }

  /// <summary>
  /// Returns true only when the local player's preferred game type differs from the lobby's. It
  /// returns false for the tutorial or practice game type, and also when the hint commander
  /// already has any star type other than eCST_Invalid.
  /// </summary>
  private bool CanChangeGameType() {
    CommanderType hintCommander = currLobbyData.GetCommanderForScoreHint();
    if (currLobbyData == null) {
      return false;
    }
    uint gameType = currLobbyData.GameDefinitionId;
    if (gameType == GameType.GAME_DEFINITION_ID_TUTORIAL || gameType == GameType.GAME_DEFINITION_ID_PRACTICE) {
      return false;
    }
    // The first entry whose Id matches the hint commander and whose star type is not eCST_Invalid
    // blocks the change. A null hint commander never matches, so it never blocks.
    foreach (CommanderGameData commanderData in CommanderList) {
      if (hintCommander != null && hintCommander.CommanderId == commanderData.Id && commanderData.StarType != ECommanderStarType.eCST_Invalid) {
        DAS.Info("PreGameLobbyBehaviour", "Player does not have 0 stars against this commander");
        return false;
      }
    }
    GamePlayerData localPlayerData = currLobbyData.LocalPlayer;
    // A null local player also gives false.
    if (localPlayerData != null && !currLobbyData.IsPreferredGameType(localPlayerData.GamePlayerId)) {
      return true;
    } 
    return false;
  }
  /// <summary>
  /// Applies the same tutorial, practice and star gates as CanChangeGameType. The final test asks
  /// IsPreferredThreshold for the local player instead of IsPreferredGameType. UpdateGameTypeHint
  /// only reaches it when CanChangeGameType was false.
  /// </summary>
  private bool CanChangeThreshold() {
    CommanderType hintCommander = currLobbyData.GetCommanderForScoreHint();
    if (currLobbyData == null) {
      return false;
    }
    uint gameType = currLobbyData.GameDefinitionId;
    if (gameType == GameType.GAME_DEFINITION_ID_TUTORIAL || gameType == GameType.GAME_DEFINITION_ID_PRACTICE) {
      return false;
    }
    foreach (CommanderGameData commanderData in CommanderList) {
      if (hintCommander != null && hintCommander.CommanderId == commanderData.Id && commanderData.StarType != ECommanderStarType.eCST_Invalid) {
        DAS.Info("PreGameLobbyBehaviour", "Player does not have 0 stars against this commander");
        return false;
      }
    }
    GamePlayerData localPlayerData = currLobbyData.LocalPlayer;
    if (localPlayerData != null && !currLobbyData.IsPreferredThreshold(localPlayerData.GamePlayerId)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Picks one of three outcomes, in priority order: the overlay is set up for a game-type change,
  /// set up for a threshold change, or hidden. Setup only happens when the overlay goes from hidden
  /// to shown, so an open overlay is not reconfigured by later updates. If the hint commander is
  /// null, the overlay stays hidden, but the game-type sprite is still turned off.
  /// </summary>
  private void UpdateGameTypeHint() {
    GameType gameDefinition = GameType.GetGameType(currLobbyData.GameDefinitionId);
    if (CanChangeGameType()) {

      if (GameTypeModule.gameTypeSprite.enabled) {
        GameTypeModule.gameTypeSprite.enabled = false;
      }
      if (!GameTypeHintObject.activeSelf) {
        CommanderType hintCommander = currLobbyData.GetCommanderForScoreHint();
        if (hintCommander != null) {
          DAS.Event("NavigationStack.AlertView", "PreGameLobby.GameTypePopup.Show");
          GameTypeHintObject.SetActive(true);
          GameTypeHintOverlay gameTypeOverlay = GameTypeHintObject.GetComponent<GameTypeHintOverlay>();
          gameTypeOverlay.SetupUpdateGameType(hintCommander, currLobbyData.ValueToReach, gameDefinition);
        }
      }
    }
    else if (CanChangeThreshold()) {

      if (GameTypeModule.gameTypeSprite.enabled) {
        GameTypeModule.gameTypeSprite.enabled = false;
      }
      if (!GameTypeHintObject.activeSelf) {
        CommanderType hintCommander = currLobbyData.GetCommanderForScoreHint();
        if (hintCommander != null) {
          DAS.Event("NavigationStack.AlertView", "PreGameLobby.GameTypePopup.Show");
          GameTypeHintObject.SetActive(true);
          GameTypeHintOverlay gameTypeOverlay = GameTypeHintObject.GetComponent<GameTypeHintOverlay>();
          gameTypeOverlay.SetupUpdateThreshold(hintCommander, currLobbyData.ValueToReach, gameDefinition);
        }
      }
    }
    else if (GameTypeHintObject.activeSelf) {
      // Reached only when neither change applies and the overlay is showing, so the hide event is
      // logged once per hide.
      DAS.Event("NavigationStack.AlertView", "PreGameLobby.GameTypePopup.Hide");
      GameTypeHintObject.SetActive(false);
    }
  }

  public void OnGameTypeTapped() {
    DAS.Event("NavigationStack.Button", "PreGameLobby.GameType");
    Bundle bundle = new Bundle();
    // Opens game-type selection as a modal by storing the NavigationStyle.Modal byte under
    // DISPLAY_MODE_KEY.
    bundle.PutByte(GameTypeSelectBehaviour.DISPLAY_MODE_KEY, (byte)GameTypeSelectBehaviour.NavigationStyle.Modal);
    // The lobby scene is loaded anew on return, so this one stops listening as it leaves.
    ClearEventListeners();
    PushScene("GameTypeSelectScene", bundle);
  }

  /// <summary>
  /// Handles cell taps for the host. Remote clients hear the click and nothing more. An empty cell
  /// opens commander selection. An AI cell removes that AI and opens its commander's detail page.
  /// Any other occupied cell only resets LastAIVehicleUUID.
  /// </summary>
  public void PlayerModuleClicked(GameObject playerModuleObject) {
    DAS.Event("NavigationStack.Button", "PreGameLobby.PlayerCell");
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

    if (PlayerServiceUtils.isLocalPlayerRemote()) {
      return;
    }

    PreGamePlayerModule playerModuleComponent = playerModuleObject.GetComponent<PreGamePlayerModule>();
    // ModulePlayer is whatever Setup last gave the cell. A null value is treated as an empty slot.
    PlayerData playerData = playerModuleComponent.ModulePlayer;

    // In the tutorial, the vehicle pool is narrowed to the KouraiFilter before either the
    // commander-select or the detail scene is opened.
    if (currLobbyData.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL) {
      // The filter is applied before either branch below, so both the commander list and the
      // detail page see the narrowed pool.
      Cyvavio.Models.VehiclePool.Clear();
      Cyvavio.Models.VehiclePool.ClearAllFiltersButCarPool();
      Cyvavio.Models.VehiclePool.FilterDelegateList.Add(Cyvavio.Models.VehiclePool.KouraiFilter);
    }

    if (playerData == null) {
      ClearEventListeners();
      DAS.Info("PreGameLobbyBehaviour", "Cell Pressed was Empty");
      PushScene("CommanderSelectScene", null);
      return;
    }

    // Cleared before the type check, so only an AI removal leaves a vehicle id behind, and only if
    // that AI is still in the lobby with a vehicle.
    currLobbyData.LastAIVehicleUUID = 0;
    if (playerData.PlayerType == GamePlayerType.GamePlayerTypeAi) {
      DAS.Info("PreGameLobbyBehaviour", "Cell Pressed was player " + playerData.GamePlayerId);

      if (currLobbyData.GamePlayers.ContainsKey(playerData.GamePlayerId) && currLobbyData.GamePlayers[playerData.GamePlayerId].Vehicle != null) {
        currLobbyData.LastAIVehicleUUID = currLobbyData.GamePlayers[playerData.GamePlayerId].Vehicle.UuId;
      }

      CommanderType commanderType = CommanderType.GetCommanderType(playerData.CommanderId);
      if (commanderType != null) {
        DAS.Event("NavigationStack.LobbyFlow.RemoveCommanderRequest", commanderType.Name);
      }

      GameServiceDataSender.SendRemoveAI(playerData.GamePlayerId);
      // The cell is emptied locally right after the removal request. Listeners are cleared next,
      // so this screen gets no further lobby redraws before the scene changes.
      playerModuleComponent.ModulePlayer = null;
      ClearEventListeners();
      AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterRemovedFromMatch, playerData.CommanderId);

      // The commander id comes from PlayerServiceUtils for the removed player. Find then takes the
      // first CommanderGameData whose Id matches, and that entry is what the detail bundle
      // carries.
      uint commanderId = PlayerServiceUtils.getCommanderId(playerData.GamePlayerId).Value;
      CommanderGameData commanderData =
        GameServiceDataReceiver.CurrentCommanderData.Find(delegate(CommanderGameData c) { return c.Id == commanderId; });
    
      Bundle commanderBundle = new Bundle();
      commanderBundle.PutObject(CommanderDetailBehaviour.COMMANDER_OBJECT_KEY, commanderData);
      commanderBundle.PutBool(CommanderDetailBehaviour.RETURNED_FROM_PREGAME_LOBBY, true);

      PushScene("CommanderDetailScene", commanderBundle);
    }

  }

  /// <summary>
  /// Refreshes the hint first, then sets the button label, icon and instructions by comparing the
  /// upper-cased game type name with RACE, TUTORIAL, BATTLE and PRACTICE. An unknown name hides the
  /// button and clears the instructions.
  /// </summary>
  private void UpdateGameTypeUI() {
    UpdateGameTypeHint();
    GameType gameType = GameType.GetGameType(currLobbyData.GameDefinitionId);
    // A null game type disables the labels and sprite and returns early, which also skips the
    // non-host lockout below.
    if (gameType == null) {
      // turn off button label, instructions label and button sprite.
      GameTypeModule.gameTypeButtonLabel.enabled = false;
      GameTypeModule.gameTypeInstructionsLabel.enabled = false;
      GameTypeModule.gameTypeSprite.enabled = false;
      return;
    }
    else if (gameType.Name.ToUpper().Equals("RACE")) {
      GameTypeModule.gameTypeButton.gameObject.SetActive(true);
      GameTypeModule.gameTypeButtonLabel.text = Localization.Get("preGameLobby.gameTypeLabel.race").ToUpper();
      GameTypeModule.gameTypeSprite.enabled = false;
      GameTypeModule.gameTypeIcon.sprite2D = GameTypeModule.raceSprite;
      GameTypeModule.gameTypeInstructionsLabel.text = Localization.Get("preGameLobby.statusLabel.race");
    } 
    else if (gameType.Name.ToUpper().Equals("TUTORIAL")) {
      // Hide the button and instructions
      GameTypeModule.gameTypeSprite.enabled = true;
      GameTypeModule.gameTypeButton.gameObject.SetActive(false);
      GameTypeModule.gameTypeInstructionsLabel.text = string.Empty;
    }
    else if (gameType.Name.ToUpper().Equals("BATTLE")) {
      GameTypeModule.gameTypeButton.gameObject.SetActive(true);
      GameTypeModule.gameTypeButtonLabel.text = Localization.Get("preGameLobby.gameTypeLabel.battle").ToUpper();
      GameTypeModule.gameTypeInstructionsLabel.text = Localization.Get("preGameLobby.statusLabel.battle");
      GameTypeModule.gameTypeIcon.sprite2D = GameTypeModule.battleSprite;
      GameTypeModule.gameTypeSprite.enabled = false; // just in case
    }
    else if (gameType.Name.ToUpper().Equals("PRACTICE")) {
      GameTypeModule.gameTypeButton.gameObject.SetActive(true);
      GameTypeModule.gameTypeButtonLabel.text = Localization.Get("preGameLobby.gameTypeLabel.practice").ToUpper();
      GameTypeModule.gameTypeInstructionsLabel.text = Localization.Get("preGameLobby.statusLabel.practice");
      GameTypeModule.gameTypeSprite.enabled = false; // just in case
    }
    else {
      GameTypeModule.gameTypeButton.gameObject.SetActive(false);
      GameTypeModule.gameTypeInstructionsLabel.text = string.Empty;
      GameTypeModule.gameTypeSprite.enabled = false;
    }

    // Turn off the button background, button and icon if not host
    if (!PlayerServiceUtils.isLocalPlayerHost()) {
      // Nothing in this class sets these back to enabled, so they stay off for the life of this
      // screen.
      GameTypeModule.gameTypeButtonBG.enabled = false;
      GameTypeModule.gameTypeButton.enabled = false;
      GameTypeModule.gameTypeIcon.enabled = false;
    }

  }

  /// <summary>
  /// Called by the host's Start button and, for a remote client, by UpdateUI once the host is
  /// ready. Listeners are removed first, so a later lobby event cannot rerun UpdateUI and start the
  /// game a second time. The next scene is the navigator's Next.
  /// </summary>
  protected void StartGame() {
    DAS.Event("NavigationStack.Button", "PreGameLobby.Start");
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

    ClearEventListeners();
    GameServiceDataReceiver.ClearLobbyDataUpdatedEventCallbacks();

    // A null lobby reports game definition 0 to the audio controller.
    AudioController.OnGameLoading(PlayerServiceDataReceiver.MyPlayerId, currLobbyData != null ? currLobbyData.GameDefinitionId : 0u);
    GameServiceDataSender.ReadyForGameStart();
    SetUIState(UIState.UIStateGame);

    if (PlayerServiceUtils.isLocalPlayerRemote()) {
      GameServiceDataSender.SetClientState(ClientLobbyState.ClientLobbyStateInGame);
    }

    PushScene(Navigator.GetCurrent().Next(), null);
  }

  private void BackButtonPressed() {
    DAS.Event("NavigationStack.Button", "PreGameLobby.Back");
    PopScene(null, null);
  }

  /// <summary>
  /// Every pop from this screen passes through here: it clears listeners, asks to disconnect the
  /// local vehicle, and returns a remote client to PreLobby. Any bundle passed in is dropped,
  /// because base.PopScene always receives null.
  /// </summary>
  protected override void PopScene(string sceneName = null, Bundle bundle = null) {
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
    ClearEventListeners();
    GameServiceDataSender.SendDisconnectVehicleForLocalPlayer();

    if (PlayerServiceUtils.isLocalPlayerRemote()) {
      GameServiceDataSender.SetClientState(ClientLobbyState.ClientLobbyStatePreLobby);
    }

    base.PopScene(sceneName, null);
  }

  /// <summary>
  /// Quit button of the waiting-for-host panel. All lobbies are removed, then the screen pops to
  /// the navigator's Home. With no current navigator nothing more happens.
  /// </summary>
  private void OnQuitButtonPressed() {
    DAS.Event("NavigationStack.AlertView.Button", "PreGameLobby.WaitingForHostPopup.Quit");
    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

    GameServiceDataReceiver.RemoveAllLobbies();

    Navigator navigator = Navigator.GetCurrent();

    if (navigator == null) {
      return;
    }

    PopScene(navigator.Home());
  }

  /// <summary>
  /// Removes the cells of players no longer in the lobby. Keys are collected into a list first,
  /// because a Dictionary cannot be changed while its Keys are being enumerated. The grid is
  /// repositioned only when at least one cell was removed.
  /// </summary>
  private void DestroyRemovedPlayers() {
    List<byte> removedPlayers = new List<byte>();
    foreach (byte key in knownPlayersDict.Keys) {
      if (!currLobbyData.GamePlayers.ContainsKey(key)) {
        removedPlayers.Add(key);
      }
    }
    foreach (byte deleteKey in removedPlayers) {
      DAS.Info("PreGameLobbyBehaviour", "Deleting key: " + deleteKey);
      NGUITools.Destroy(knownPlayersDict[deleteKey]);
      knownPlayersDict.Remove(deleteKey);
    }
    if (removedPlayers.Count > 0) {
      PlayerGrid.Reposition();
    }
  }

  /// <summary>
  /// Central redraw, run on entry and for every subscribed event. The host-ready check comes before
  /// the vehicle check, so a client whose host is ready starts even if its own vehicle would fail
  /// that check.
  /// </summary>
  private void UpdateUI() {
    if (currLobbyData == null || currLobbyData.FailedReason != GameLobbyFailedReason.GameLobbyFailedReasonNone) {
      return;
    }

    // A remote client starts the game once the host is ready
    if (currLobbyData.LastEventReceived == GameServiceEventType.GameServiceEventTypeReceivedHostReadyForGameStart && !currLobbyData.IsLocalGame) {
      DAS.Info("PreGameLobbyBehaviour", "Client observed lobby state change -> starting game");
      // Transition to start
      StartGame();
      return;
    }

    // Grab player data
    Dictionary<byte, PlayerData> playerDict = PlayerServiceDataReceiver.GetPlayerDataDict();

    // Check local vehicle connection state
    foreach (GamePlayerData gamePlayerData in currLobbyData.GamePlayers.Values) {
      // Only the local player's entry is checked. A missing vehicle, a zero UuId or any state
      // other than Connected shows the popup and stops the redraw, leaving the grid as it was.
      if (gamePlayerData.GamePlayerId == PlayerServiceDataReceiver.MyPlayerId) {
        if (gamePlayerData.Vehicle == null || gamePlayerData.Vehicle.UuId == 0 || gamePlayerData.Vehicle.ConnectionState != ConnectionState.Connected) {
          DAS.Event("NavigationStack.AlertView", "PreGameLobby.VehicleDisconnectedPopup.Show");
          VehicleDisconnectedPopup.gameObject.SetActive(true);
          // EventDelegate.Add is used, so repeated updates while disconnected do not stack extra
          // OK handlers.
          EventDelegate.Add(VehicleDisconnectedPopupOKButton.onClick, new EventDelegate(this, "TransitionToPrevious"));
          return;
        }
      }
    }

    // Must run before the layout methods, which read sortedPlayerList.
    SortPlayerList();

    // A host in the tutorial gets the two-slot layout. Remote clients always get
    // UpdateUIForRemote, whatever the game type.
    if (PlayerServiceUtils.isLocalPlayerHost()) {
      if (currLobbyData.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL) {
        UpdateUIForTutorial(playerDict);
      }
      else {
        UpdateUIForHost(playerDict);
      }
    }
    else {
      UpdateUIForRemote(playerDict);
    }

    // Game type and start button are refreshed after the grid for hosts and clients alike, but
    // only when the vehicle check above passed.
    UpdateGameTypeUI();
    UpdateStartButtonUI();
  }

  /// <summary>
  /// OK on the vehicle-disconnected popup. It goes through the PopScene override, so listener
  /// cleanup and the vehicle disconnect request also run.
  /// </summary>
  private void TransitionToPrevious() {
    DAS.Event("NavigationStack.AlertView.Button", "PreGameLobby.VehicleDisconnectedPopup.Ok");
    PopScene(Navigator.GetCurrent().Previous());
  }

  /// <summary>
  /// Client layout. When players are present, it hides the waiting panel and sets up one cell per
  /// sorted player, with no click handlers and no padding slots. A null or empty lobby shows the
  /// waiting panel instead.
  /// </summary>
  private void UpdateUIForRemote(Dictionary<byte, PlayerData> playerDict) {
    if (currLobbyData != null && currLobbyData.GamePlayers.Count > 0) {
      if (WaitingForHostPanel.activeSelf) {
        DAS.Event("NavigationStack.AlertView", "PreGameLobby.WaitingForHostPopup.Hide");
        WaitingForHostPanel.SetActive(false);
      }
      for (int lp = 0; lp < sortedPlayerList.Count; lp++) {
        // The list is sorted as [Host, Remote, AI] for the UI.
        GamePlayerData gamePlayerData = sortedPlayerList[lp];
        PlayerData playerData = playerDict[gamePlayerData.GamePlayerId];
        GamePlayerType type = GetPlayerType(gamePlayerData.GamePlayerId);
        DAS.Info("PreGameLobbyBehaviour", "Player Type: " + (type));
        DAS.Info("PreGameLobbyBehaviour", "Player ID to Setup: " + gamePlayerData.GamePlayerId);

        GameObject playerModule;
        // Check If dictionary key is not found.
        if (false == knownPlayersDict.ContainsKey(gamePlayerData.GamePlayerId)) {
          playerModule = NGUITools.AddChild(PlayerGrid.gameObject, PlayerSlot);
          knownPlayersDict.Add(gamePlayerData.GamePlayerId, playerModule);
        }
        else // otherwise just grab the component you already stored!
        {
          playerModule = knownPlayersDict[gamePlayerData.GamePlayerId];
        }
        // Repositioned after each cell is added or fetched. With animateSmoothly off, cells jump
        // straight to their slots.
        PlayerGrid.Reposition();
        PreGamePlayerModule playerModuleComponent = playerModule.GetComponent<PreGamePlayerModule>();
        playerModuleComponent.Setup(playerData, gamePlayerData);

        playerModuleComponent.VehicleSelectButton.tweenTarget = null;

      }
      DestroyRemovedPlayers();
    }
    else {
      DAS.Event("NavigationStack.AlertView", "PreGameLobby.WaitingForHostPopup.Show");
      WaitingForHostPanel.SetActive(true);
    }
  }
  /// <summary>
  /// Host layout. It reuses or creates one cell per sorted player, binds clicks on AI cells,
  /// removes stale cells, then pads with empty clickable slots up to MAX_NUM_PLAYERS.
  /// </summary>
  private void UpdateUIForHost(Dictionary<byte, PlayerData> playerDict) {
    for (int lp = 0; lp < sortedPlayerList.Count; lp++) {
      // The list is sorted as [Host, Remote, AI] for the UI.
      GamePlayerData gamePlayerData = sortedPlayerList[lp];
      PlayerData playerData = playerDict[gamePlayerData.GamePlayerId];
      GamePlayerType type = GetPlayerType(gamePlayerData.GamePlayerId);
      DAS.Info("PREGAME-BEHAVIOUR", "Player ID to Setup: " + gamePlayerData.GamePlayerId);

      GameObject playerModule;
      // Check If you already added this player.
      if (false == knownPlayersDict.ContainsKey(gamePlayerData.GamePlayerId)) {
        playerModule = NGUITools.AddChild(PlayerGrid.gameObject, PlayerSlot);
        knownPlayersDict.Add(gamePlayerData.GamePlayerId, playerModule);
      }
      else // otherwise just grab the component you already stored!
      {
        playerModule = knownPlayersDict[gamePlayerData.GamePlayerId];
      }
      PlayerGrid.Reposition();
      PreGamePlayerModule playerModuleComponent = playerModule.GetComponent<PreGamePlayerModule>();
      playerModuleComponent.Setup(playerData, gamePlayerData);

      // Only AI cells get the click handler, once however many updates arrive. PlayerModuleClicked
      // removes the AI and opens its detail page; host and remote cells have no action.
      if (type == GamePlayerType.GamePlayerTypeAi) {
        EventDelegate PlayerModuleEvent = new EventDelegate(this, "PlayerModuleClicked");
        // The cell itself is bound as the handler's argument, so PlayerModuleClicked receives the
        // tapped cell.
        PlayerModuleEvent.parameters[0] = new EventDelegate.Parameter(playerModule, "value");
        EventDelegate.Add(playerModuleComponent.VehicleSelectButton.onClick, PlayerModuleEvent);
      }
    }

    DestroyRemovedPlayers();

    // Add Empty Slots
    int offset = MAX_NUM_PLAYERS - PlayerGrid.GetChildList().Count;

    for (int lp = 0; lp < offset; lp++) {
      GameObject playerModule;
      playerModule = NGUITools.AddChild(PlayerGrid.gameObject, PlayerSlot);
      PreGamePlayerModule playerModuleComponent = playerModule.GetComponent<PreGamePlayerModule>();
      // Padding cells are never given Setup or recorded in knownPlayersDict. Their handler still
      // passes the new cell to PlayerModuleClicked.
      EventDelegate PlayerModuleEvent = new EventDelegate(this, "PlayerModuleClicked");
      PlayerModuleEvent.parameters[0] = new EventDelegate.Parameter(playerModule, "value");
      playerModuleComponent.VehicleSelectButton.onClick.Add(PlayerModuleEvent);
    }
  }

  /// <summary>
  /// Same flow as UpdateUIForHost, padded to MAX_NUM_TUTORIAL_PLAYERS instead. Only hosts in the
  /// tutorial reach it.
  /// </summary>
  private void UpdateUIForTutorial(Dictionary<byte, PlayerData> playerDict) {
    for (int lp = 0; lp < sortedPlayerList.Count; lp++) {

      // The list is sorted as [Host, Remote, AI] for the UI.
      GamePlayerData gamePlayerData = sortedPlayerList[lp];
      PlayerData playerData = playerDict[gamePlayerData.GamePlayerId];
      GamePlayerType type = GetPlayerType(gamePlayerData.GamePlayerId);

      GameObject playerModule;
      // Check If you already added this player.
      if (!knownPlayersDict.ContainsKey(gamePlayerData.GamePlayerId)) {
        playerModule = NGUITools.AddChild(PlayerGrid.gameObject, PlayerSlot);
        knownPlayersDict.Add(gamePlayerData.GamePlayerId, playerModule);
      }
      else {
        playerModule = knownPlayersDict[gamePlayerData.GamePlayerId];
      }

      PlayerGrid.Reposition();
      PreGamePlayerModule playerModuleComponent = playerModule.GetComponent<PreGamePlayerModule>();
      playerModuleComponent.Setup(playerData, gamePlayerData);

      if (type == GamePlayerType.GamePlayerTypeAi) {
        EventDelegate PlayerModuleEvent = new EventDelegate(this, "PlayerModuleClicked");
        PlayerModuleEvent.parameters[0] = new EventDelegate.Parameter(playerModule, "value");
        EventDelegate.Add(playerModuleComponent.VehicleSelectButton.onClick, PlayerModuleEvent);
      }
    }

    DestroyRemovedPlayers();

    // Add Empty Slots
    int offset = MAX_NUM_TUTORIAL_PLAYERS - PlayerGrid.GetChildList().Count;
    for (int lp = 0; lp < offset; lp++) {
      GameObject playerModule;
      playerModule = NGUITools.AddChild(PlayerGrid.gameObject, PlayerSlot);
      PreGamePlayerModule playerModuleComponent = playerModule.GetComponent<PreGamePlayerModule>();

      EventDelegate PlayerModuleEvent = new EventDelegate(this, "PlayerModuleClicked");
      PlayerModuleEvent.parameters[0] = new EventDelegate.Parameter(playerModule, "value");
      playerModuleComponent.VehicleSelectButton.onClick.Add(PlayerModuleEvent);
    }

  }

  /// <summary>
  /// Remote clients lose the bottom bar and see a waiting label. Hosts get an enabled Start button
  /// only when IsGameReadyToStart holds. The tutorial check runs last, so its label replaces either
  /// text while the button state stays as set. The bracket codes are NGUI colour tags: text between
  /// [FF0000] and [-] shows red.
  /// </summary>
  private void UpdateStartButtonUI() {
    if (PlayerServiceUtils.isLocalPlayerRemote()) {
      BottomBar.SetActive(false);
      StartStatusLabel.text = "WAITING [FF0000]FOR HOST[-]";
    }
    if (PlayerServiceUtils.isLocalPlayerHost()) {
      if (currLobbyData != null && currLobbyData.IsGameReadyToStart()) {
        StartGameButton.isEnabled = true;
        StartStatusLabel.text = "READY [FF0000]TO START[-]";
      } else {
        StartGameButton.isEnabled = false;
        StartStatusLabel.text = "WAITING [FF0000]FOR PLAYERS[-]";
      }

    }

    if (currLobbyData != null && currLobbyData.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL) {
      StartStatusLabel.text = "[FF0000]TUTORIAL[-]";
    }
  }

  /// <summary>
  /// Reads the type from the player service rather than the lobby entry, and needs GetPlayer to
  /// return a player for the id.
  /// </summary>
  private GamePlayerType GetPlayerType(byte playerID) {
    PlayerData playerModulePlayerData = PlayerServiceUtils.GetPlayer(playerID);
    return playerModulePlayerData.PlayerType;
  }

  /// <summary>
  /// Three passes over the lobby players collect hosts, then remotes, then AIs. Hosts and remotes
  /// keep the dictionary's enumeration order, while AIs are sorted by id. A player matching none of
  /// isHost, isRemote or isAI is left out.
  /// </summary>
  private void SortPlayerList() {
    List<GamePlayerData> newList = new List<GamePlayerData>();
    foreach (GamePlayerData gamePlayerData in currLobbyData.GamePlayers.Values) {
      //Sort this list so it sets it as [Host, Remote, AI] in the UI.
      if (PlayerServiceUtils.isHost(gamePlayerData.GamePlayerId)) {
        newList.Add(gamePlayerData);
      }
    }
    foreach (GamePlayerData gamePlayerData in currLobbyData.GamePlayers.Values) {
      //Sort this list so it sets it as [Host, Remote, AI] in the UI.
      if (PlayerServiceUtils.isRemote(gamePlayerData.GamePlayerId)) {
        newList.Add(gamePlayerData);
      }
    }
    List<GamePlayerData> aiList = new List<GamePlayerData>();
    foreach (GamePlayerData gamePlayerData in currLobbyData.GamePlayers.Values) {
      if (PlayerServiceUtils.isAI(gamePlayerData.GamePlayerId)) {
        aiList.Add(gamePlayerData);
      }
    }

    // Byte ids are promoted to int before subtracting, so the result cannot overflow. Ids 5 and 2
    // give 3, which puts 2 first.
    aiList.Sort(delegate(GamePlayerData a, GamePlayerData b) { return a.GamePlayerId - b.GamePlayerId; });
    newList.AddRange(aiList);
    sortedPlayerList = newList;
  }

  /// <summary>
  /// Re-reads the snapshot, then queues UpdateUI through DispatchMain. Null or failed lobbies are
  /// not redrawn here; ReceiveLobbyFailedEvent handles leaving.
  /// </summary>
  private void ReceiveLobbyUpdateEvent() {
    DAS.Info("PreGameLobbyBehaviour", "Received Lobby Update Event In PreGameLobbyBehaviour");
    currLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    if (currLobbyData != null && currLobbyData.FailedReason == GameLobbyFailedReason.GameLobbyFailedReasonNone) {
      DispatchMain(delegate {
        UpdateUI();
      });
    }
  }

  /// <summary>
  /// Does not re-read the snapshot. UpdateUI works on whatever currLobbyData already holds.
  /// </summary>
  private void ReceiveLobbyEvent() {
    DAS.Info("PreGameLobbyBehaviour", "Received Lobby Event In PreGameLobbyBehaviour");
    DispatchMain(delegate {
      UpdateUI();
    });
  }

  /// <summary>
  /// Like ReceiveLobbyEvent, it redraws from the current snapshot without re-reading it.
  /// </summary>
  private void ReceivePlayerUpdateEvent() {
    DAS.Info("PreGameLobbyBehaviour", "Received Player Update Event In PreGameLobbyBehaviour");
    DispatchMain(delegate {
      UpdateUI();
    });
  }

  /// <summary>
  /// Also called directly from DidTransitionIn. On any failure, listeners are cleared at once. The
  /// queued step then removes all lobbies and pops to Home for GameFailed, or to Start for any
  /// other reason.
  /// </summary>
  private void ReceiveLobbyFailedEvent() {
    DAS.Info("PreGameLobbyBehaviour", "Received Lobby Failed Event");
    // Immediately leave if game failed.
    currLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    GameLobbyFailedReason failureType = GameLobbyFailedReason.GameLobbyFailedReasonGameFailed;
    if (currLobbyData != null) {
      failureType = currLobbyData.FailedReason;
    }
    if (failureType == GameLobbyFailedReason.GameLobbyFailedReasonNone) {
      return;
    }

    ClearEventListeners();
    DispatchMain(delegate {
      // Immediately leave if game failed.
      GameServiceDataReceiver.RemoveAllLobbies();
      Navigator navigator = Navigator.GetCurrent();
      if (navigator == null) {
        return;
      }
      if (failureType == GameLobbyFailedReason.GameLobbyFailedReasonGameFailed) {
        PopScene(navigator.Home());
      }
      else {
        PopScene(navigator.Start());
      }
    });
  }

  /// <summary>
  /// Undoes the four subscriptions made in WillTransitionIn. It can run twice in one exit, because
  /// ReceiveLobbyFailedEvent calls it and then pops through PopScene, which calls it again.
  /// </summary>
  private void ClearEventListeners() {
    GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdateEvent;
    PlayerServiceDataReceiver.OnPlayerServiceUpdated -= ReceivePlayerUpdateEvent;
    GameServiceDataReceiver.OnGameLobbyEventReceived -= ReceiveLobbyEvent;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
  }

}
