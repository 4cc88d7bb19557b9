/*
 * Runs the in-game controller screen for the local player. On entry it builds a GamepadData for
 * every lobby player, subscribes the local pad's events and starts coroutines that send tilt
 * steering and slider throttle every 50 ms. Pad event handlers wrap their work in DispatchMain and
 * update the energy bar, item bays, score, rank, disabled view, delocalization and low-battery
 * panels, pause dialog and tutorial overlays. The start lights appear only once both the
 * versus-screen timer and the start prompt have arrived. The screen moves to results after a
 * normal game end and every player's result, or leaves for home or start on quit, abnormal end or
 * lobby failure, unsubscribing handlers first.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyvavio;

/// <summary>
/// Lifecycle runs WillTransitionIn (state and subscriptions), DidTransitionIn (UI delegates, game
/// start, coroutines) and WillTransitionOut (unsubscribe and restore); most other members are event
/// handlers or coroutines started from those hooks.
/// </summary>
public class GamePadInputBehaviour : BaseBehaviour
{
  private const float MOTION_UPDATE_FREQUENCY = 0.05f;
  /// <summary>
  /// Kept in milliseconds; SendThrottle divides by 1000, so each loop waits 0.05 s, about 20 sends
  /// per second.
  /// </summary>
  private static readonly float GAMEPAD_THROTTLE_SEND_INTERVAL_MILLISECONDS = 50f;
  private static readonly float GAMEPAD_STEERING_SEND_INTERVAL_MILLISECONDS = 50f;
  /// <summary>
  /// Seconds WaitForVSScreen waits before the countdown may start; the lights still wait for the
  /// start prompt if it comes later.
  /// </summary>
  private static readonly float MINIMUM_VS_SCREEN_TIME = 6f;

  /// <summary>
  /// The pad whose player id equals MyPlayerId, set in WillTransitionIn; it is the only pad whose
  /// events are subscribed, and most handlers read its fields.
  /// </summary>
  private GamepadData LocalPad;
  /// <summary>
  /// Built over the whole Gamepads dictionary; dropped to null on quit or lobby failure.
  /// </summary>
  private GamepadDataReceiver PadDataReceiver;
  /// <summary>
  /// Keyed by GamePlayerId and rebuilt on each transition in; the delocalization and low-battery
  /// handlers scan every entry, not just the local pad.
  /// </summary>
  private Dictionary<UInt32, GamepadData> Gamepads;

  public BayButton topBayButton;
  public BayButton bottomBayButton;
  public ThrottleSlider ThrottleModule;
  public UISlider Throttle;

  public UIGrid VSCommanderGrid;
  public VSCommander VSCommanderModule;
  public GameObject VSCommanderPanel;
  private ScoreButton scoreButton;

  public EnergyBarModule EnergyBar;
  public UIButton ResumeButton;
  public UIButton QuitButton;
  public UIButton EnergyLabelButton;
  public UIPanel PauseDialog;
  /// <summary>
  /// Read once when the component is created and reassigned only in ReceiveResultsEvent, so
  /// everything else sees the lobby captured at creation.
  /// </summary>
  private GameLobbyData CurrLobby = GameServiceDataReceiver.CurrentLobbyData;
  public PauseButtonModule PauseModule;
  public GameObject DisabledPanel;
  public GameObject AccessoryPanel;
  public GameObject LocalDelocalizationPanel;
  public UISprite DamageFlashSprite;
  public GameObject ScoreBoardItem;
  public GameObject ScoreBoardGridObject;
  public GameObject MiniScoreBoard;
  public GameObject DevDialogBehaviour;

  public GameObject RaceFinishedModule;
  public UISprite RaceFinishedPlaceSprite;
  public UIAtlas MainAtlas;

  public UILabel GameTypeLabel;
  public UILabel GameInstructionLabel;

  public GameObject LightsObject;
  /// <summary>
  /// Set only by a normal game end; ReadyToProceedToResults also needs every player's Result, so
  /// results can arrive before or after the end event.
  /// </summary>
  private bool GameEndReceived = false;
  private UIGrid ScoreBoardGrid;

  /// <summary>
  /// Time of the last energy-label tap; together with the press count it detects three quick taps
  /// that open the dev dialog.
  /// </summary>
  private float EnergyLabelLastTimePressed = 0f;
  private uint EnergyLabelPressCount = 0;

  /// <summary>
  /// Handles kept so auto-drive can be stopped by reference; AutoThrottle being null is what marks
  /// auto-drive as off.
  /// </summary>
  private IEnumerator AutoThrottle;
  private IEnumerator AutoSteering;
  private IEnumerator AutoShooting;

  /// <summary>
  /// Last tilt angle in radians computed by UpdateAccelerometer.
  /// </summary>
  private float mPitch = 0.0f;

  /// <summary>
  /// Saved on transition in and restored in WillTransitionOut, so the ProcessAll setting does not
  /// leak to other screens.
  /// </summary>
  private UICamera.MultiTouchProcessingMode PreviousCameraTouchMode;

  /// <summary>
  /// Delocalization voice-overs play at most once per game; the low-battery flags stop a second
  /// pair of looping coroutines from starting and are cleared when a pause stops all coroutines.
  /// </summary>
  private bool HasPlayedAIDelocVO = false;
  private bool HasPlayedLocalDelocVO = false;
  private bool AILowBatteryPlaying = false;
  private bool LocalLowBatteryPlaying = false;

  public GameObject DemoPanel;
  
  public GameObject RotateLeftOverlay;
  public GameObject RotateRightOverlay;

  /// <summary>
  /// The two conditions StartCountdown needs; each is set by a different source, and whichever
  /// arrives second shows the lights.
  /// </summary>
  private bool VSScreenTimeHit = false;
  private bool GameReadyToStart = false;
  
  protected override void WillTransitionIn()
  {
    // Per-game flags are reset here so a new game does not inherit the previous game's voice-over
    // or low-battery state.
    mPitch = 0.0f;
    GameEndReceived = false;

    HasPlayedAIDelocVO = false;
    AILowBatteryPlaying = false;
    LocalLowBatteryPlaying = false;
    HasPlayedLocalDelocVO = false;

    // Cleared while this screen is up; WillTransitionOut puts DefaultBackButtonAction back.
    BackButtonAction = null;

    // The previous mode is saved before switching to ProcessAll and restored in WillTransitionOut.
    PreviousCameraTouchMode = Camera.main.GetComponent<UICamera>().MultiTouchProcessing;
    Camera.main.GetComponent<UICamera>().MultiTouchProcessing = UICamera.MultiTouchProcessingMode.ProcessAll;

    DAS.Info("GamePadInputBehaviour", "creating pads, myid " + PlayerServiceDataReceiver.MyPlayerId);
    Gamepads = new Dictionary<uint, GamepadData>();

    // One pad per lobby player; Dictionary.Add throws if two players share a GamePlayerId.
    foreach (var gamePlayer in CurrLobby.GamePlayers.Values)
    {
      var newPad = new GamepadData(gamePlayer);
      // Only the local player's pad gets handlers; RemoveAllCallbacks mirrors this exact list and
      // must stay in step with it.
      if (gamePlayer.GamePlayerId == PlayerServiceDataReceiver.MyPlayerId)
      {
        LocalPad = newPad;
        LocalPad.OnEnergyUpdateEvent += ReceiveEnergyEvent;
        LocalPad.OnDisabledEvent += ReceiveDisabledEvent;
        LocalPad.OnItemUpdateEvent += ReceiveItemUpdateEvent;
        LocalPad.OnBayUpdateEvent += ReceiveBayUpdateEvent;
        LocalPad.OnGamePadUpdateEvent += ReceiveGamePadUpdateEvent;
        LocalPad.OnThrottleEnabledEvent += ReceiveThrottleEnabledEvent;
        LocalPad.OnThrottleUpdateEvent += ReceiveThrottleEvent;
        LocalPad.OnDelocalizedEvent += ReceiveDelocalizedEvent;
        LocalPad.OnLowBatteryEvent += ReceiveLowBatteryEvent;
        LocalPad.OnScoreUpdateEvent += ReceiveScoreUpdateEvent;
        LocalPad.OnRankUpdateEvent += ReceiveRankUpdateEvent;
        LocalPad.OnGoalReachedUpdateEvent += ReceiveGoalReachedEvent;

        LocalPad.OnUserPromptGameStartEvent += ReceivePromptUserStartGameEvent;

        LocalPad.OnGamePauseEvent += ShowPausePopup;
        LocalPad.OnGameResumeEvent += ReceiveResumeEvent;
        LocalPad.OnGameQuitEvent += QuitGame;
        LocalPad.OnResultsEvent += ReceiveResultsEvent;
        LocalPad.OnGameEndEvent += ReceiveGameEndEvent;
        LocalPad.OnDemoFinishedEvent += ReceiveDemoFinishedEvent;
        LocalPad.OnTutorialOverlayEvent += ReceiveTutorialOverlayEvent;
        LocalPad.OnRumbleEvent += ReceiveRumbleEvent;
      }
      Gamepads.Add(gamePlayer.GamePlayerId, newPad);
    }

    // The receiver gets the full dictionary, which is what lets handlers read other players'
    // delocalized and battery flags.
    PadDataReceiver = new GamepadDataReceiver(Gamepads);

    // Top button drives bay 1 and bottom drives bay 2; see AttackBayAction and SupportBayAction.
    topBayButton.AddAction(AttackBayAction);
    bottomBayButton.AddAction(SupportBayAction);

    VSScreenTimeHit = false;
    GameReadyToStart = false;
    scoreButton = MiniScoreBoard.GetComponent<ScoreButton>();
    // The score button shows the target as a suffix, e.g. ValueToReach 5 gives "/ 5".
    scoreButton.Setup("/ " + CurrLobby.ValueToReach, CurrLobby.GameDefinitionId);
    DisabledPanel.SetActive(false);

    // Both labels come from the game mode; modes without a case, such as the tutorial, get empty
    // text.
    GameTypeLabel.text = GameTypeStringCreator().ToUpper();
    GameInstructionLabel.text = GameInstructionStringCreator();

    DevDialogBehaviour.SetActive(false);

    // listen for a lobby failed event
    GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;
  }

  protected override void DidTransitionIn()
  {
    // NGUI EventDelegate binds by method name through reflection, so renaming any of these methods
    // breaks the binding without a compile error.
    ResumeButton.onClick.Add(new EventDelegate(this, "ResumeButtonPressed"));
    QuitButton.onClick.Add(new EventDelegate(this, "QuitButtonPressed"));
    EnergyLabelButton.onClick.Add(new EventDelegate(this, "OnEnergyLabelPressed"));
    Throttle.onChange.Add(new EventDelegate(this, "UpdateThrottle"));
    scoreButton.EventTrigger.onPress.Add(new EventDelegate(this, "OnScoreButtonPress"));
    scoreButton.EventTrigger.onRelease.Add(new EventDelegate(this, "OnScoreButtonRelease"));
    PauseModule.onPause.Add(new EventDelegate(this, "PauseButtonPressed"));
    // DisabledPanel serves both as the disabled view and as the scoreboard popup, so it needs the
    // mode text before either use.
    DisabledPanel.GetComponent<DisabledViewModule>().SetGameTypeString(DisabledStringCreator().ToUpper());

    DevDialog dev = DevDialogBehaviour.GetComponent<DevDialog>();
    // The dev dialog component is optional; without it the auto-drive and forced-end buttons are
    // simply not wired.
    if (null != dev)
    {
      dev.AutoDriveButton.onClick.Add(new EventDelegate(this, "OnAutoDrivePressed"));
      dev.EndGameButton.onClick.Add(new EventDelegate(this, "OnEndGameButtonPressed"));
      dev.EndGameOneStarButton.onClick.Add(new EventDelegate(this, "OnEndGameOneStarButtonPressed"));
      dev.EndGameThreeStarsButton.onClick.Add(new EventDelegate(this, "OnEndGameThreeStarsButtonPressed"));
      dev.EndGameFakeDataButton.onClick.Add(new EventDelegate(this, "OnEndGameFakeDataButtonPressed"));
    }

    // The host sends start only if the lobby reports ready; otherwise it sends everyone back to
    // the lobby and leaves. A client leaves if the host has already returned to the lobby, and
    // otherwise also sends start.
    DispatchMain(() =>
      {
        if (PlayerServiceUtils.isLocalPlayerHost())
        {
          if (CurrLobby != null && CurrLobby.IsGameReadyToStart())
          {
            GameServiceDataSender.SendStartGame();
          }
          else
          {
            // Something went wrong-- don't attempt to start game
            GameServiceDataSender.BackToLobby();
            // Send host back to HOME
            PopScene(null, null);
          }
        }
        else if (CurrLobby != null && CurrLobby.LastEventReceived == GameServiceEventType.GameServiceEventTypeReceivedHostBackToLobby)
        {
          // Something went wrong -- client is no longer in GamePadInput mode
          DAS.Info("GamePadInputBehaviour", "Client observed lobby state change -> back to lobby");
          AudioController.OnGameDestroyed();
          PopScene(null, null);
        }
        else
        {
          GameServiceDataSender.SendStartGame();
        }
      });
    
    // The send loops start at once, before the lights, so the current slider value and tilt are
    // sent during the versus screen too.
    StartCoroutine(SendThrottle());
    StartCoroutine(SendSteering());

    // The versus screen is laid out before its timer starts; the timer is started by name, as
    // ReceiveResumeEvent does again.
    SetupVSScreen();
    StartCoroutine("WaitForVSScreen");
  }

  protected override void WillTransitionOut()
  {

    BackButtonAction = DefaultBackButtonAction;
    // Unsubscribing a handler that was already removed by QuitGame or ReceiveLobbyFailedEvent is a
    // no-op for C# events, so running this twice is harmless.
    RemoveAllCallbacks();
    // Remove lobby failed event
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    Camera.main.GetComponent<UICamera>().MultiTouchProcessing = PreviousCameraTouchMode;
  }

  private void SetupVSScreen()
  {
    // The 1920-pixel width is split in integer pixels, e.g. 4 players get 480 each and 7 players
    // get 274 with the remainder dropped.
    var cellWidth = 1920 / CurrLobby.GamePlayers.Count;
    VSCommanderGrid.cellWidth = cellWidth;

    var playerIndex = 0;

    // Order from SortPlayerList sets each card's index: host, then remote players, then AI.
    var playerList = SortPlayerList();

    foreach (var player in playerList)
    {
      var playerData = PlayerServiceUtils.GetPlayer(player.GamePlayerId);

      GameObject playerInfo = NGUITools.AddChild(VSCommanderGrid.gameObject, VSCommanderModule.gameObject);

      VSCommander vsCommander = playerInfo.GetComponent<VSCommander>();

      vsCommander.Setup(playerData, cellWidth, playerIndex, CurrLobby.GamePlayers.Count);

      // Only AI commanders play the countdown emotion cue.
      if (PlayerServiceUtils.isAI(player.GamePlayerId))
      {
        AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterStartCountdown, PlayerServiceUtils.getCommanderId(player.GamePlayerId).Value);
      }
      playerIndex++;
    }

    VSCommanderGrid.Reposition();
  }

  protected override void Update()
  {
    // Checked every frame, so a client still leaves when the host returns to the lobby after the
    // one-time check in DidTransitionIn.
    if (CurrLobby != null && CurrLobby.LastEventReceived == GameServiceEventType.GameServiceEventTypeReceivedHostBackToLobby) {
      // Something went wrong -- client is no longer in GamePadInput mode
      DAS.Info("GamePadInputBehaviour", "Client observed lobby state change -> back to lobby");
      AudioController.OnGameDestroyed();
      PopScene(null, null);
    }
    base.Update();
  }

  #region UI Callbacks

  /// <summary>
  /// Fills the scoreboard grid with one row per pad in rank order; existing rows are not removed
  /// here, so callers clear the grid when the panel closes.
  /// </summary>
  private void PopulateScoreboard()
  {
    var players = new List<GamepadData>(Gamepads.Values);
    // Ascending mRank puts rank 0 first, which SetRankLabel treats as first place.
    players = players.OrderBy(player => player.mRank).ToList();

    foreach (var player in players)
    {
      GameObject scoreEntry = NGUITools.AddChild(ScoreBoardGridObject, ScoreBoardItem);
      // Reposition runs after each added row so the grid lays out the new child.
      ScoreBoardGridObject.GetComponent<UIGrid>().Reposition();

      var data = scoreEntry.GetComponent<ScoreboardItemData>();

      var playerData = PlayerServiceUtils.GetPlayer(player.mPlayer.GamePlayerId);
      var commander = CommanderType.GetCommanderType(playerData.CommanderId);

      // AI rows use the commander's head image from Textures/CommanderHeads; human rows use the
      // avatar head sprite.
      if (PlayerServiceUtils.isAI(player.mPlayer.GamePlayerId))
      {
        data.CommanderSprite.sprite2D = GetSprite(commander.GetImageHead());
      }
      else
      {
        data.CommanderSprite.alpha = 1f;
        DAS.Info("PreGamePlayerModule", "Setting headshot to: " + playerData.AvatarId);
        data.CommanderSprite.sprite2D = AvatarService.GetHeadSprite(playerData.AvatarId);
      }

      data.playerName.text = PlayerServiceUtils.GetPlayerName(player.mPlayer.GamePlayerId).ToUpper();
      data.scoreValue.text = "" + player.mScoreData.score;
      // Vehicle sprites are named "<Image>_front", e.g. Image "racer" looks up "racer_front" in
      // Textures/CarFronts.
      SetVehicleSprite(string.Format("{0}_front", player.mPlayer.Vehicle.Image), data.VehicleSprite);

      data.rank = player.mRank;
    }
  }

  /// <summary>
  /// Runs when the lights finish: hides them, fills the bay buttons from the pad, reports the
  /// user's OK and starts game audio. The tutorial demo panel shown here is hidden by
  /// ReceiveDemoFinishedEvent.
  /// </summary>
  public void OnAnimationFinished()
  {
    DAS.Event("NavigationStack.AlertView", "GamePadInput.LightsPopup.Hide");
    LightsObject.SetActive(false);
    ItemUpdateHandler();
    GamepadDataSender.UserRespondedOK();
    AudioController.OnGameStarted();

    if (CurrLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL)
    {
      DemoPanel.SetActive(true);
    }
  }

  /// <summary>
  /// Loads every sprite in the folder on each call and finds the first one whose name matches; a
  /// missing name makes IndexOf return -1 and the array index throws IndexOutOfRangeException.
  /// </summary>
  public void SetVehicleSprite(string name, UI2DSprite vehicleSprite)
  {
    Sprite[] cars = Resources.LoadAll<Sprite>("Textures/CarFronts");
    string[] carArray = new string[cars.Length];

    for (int i = 0; i < carArray.Length; i++)
    {
      carArray[i] = cars[i].name;
    }
    vehicleSprite.alpha = 1.0f;
    vehicleSprite.sprite2D = cars[System.Array.IndexOf(carArray, name)];
  }

  /// <summary>
  /// Only race and battle have a scoreboard; other modes ignore the press.
  /// </summary>
  private void OnScoreButtonPress()
  {
    DAS.Event("NavigationStack.Button", "GamePadInput.Score");
    DAS.Event("NavigationStack.AlertView", "GamePadInput.ScoreBoardPopup.Show");

    switch (CurrLobby.GameDefinitionId)
    {
      case GameType.GAME_DEFINITION_ID_RACE:
      case GameType.GAME_DEFINITION_ID_BATTLE:
        DisabledPanel.SetActive(true);
        PopulateScoreboard();
        // isPressed tells HandleDisable that the rows are already in place, so it does not add
        // them a second time.
        scoreButton.isPressed = true;
        DisabledViewModule module = DisabledPanel.GetComponent<DisabledViewModule>();

        // The shared panel is opened with its disabled-view items hidden, leaving only the
        // scoreboard.
        module.HideDisabledItems(true);
        break;
      default:
        break;
    }
  }

  private void OnScoreButtonRelease()
  {
    DAS.Event("NavigationStack.AlertView", "GamePadInput.ScoreBoardPopup.Hide");

    switch (CurrLobby.GameDefinitionId)
    {
      case GameType.GAME_DEFINITION_ID_RACE:
      case GameType.GAME_DEFINITION_ID_BATTLE:
        DisabledViewModule module = DisabledPanel.GetComponent<DisabledViewModule>();
        module.HideDisabledItems(false);
        scoreButton.isPressed = false;

        // While the player is disabled the panel stays open with its rows, since the disabled view
        // still needs them; HandleDisable clears them when its timer ends.
        if (!module.isDisabled)
        {
          while (module.ScoreboardGrid.transform.childCount > 0)
          {
            NGUITools.Destroy(module.ScoreboardGrid.transform.GetChild(0).gameObject);
          }
          DisabledPanel.SetActive(false);
        }
       
        break;
        default:
          break;
      }
  }

  /// <summary>
  /// Coroutine that shows the disabled view for the pad's reported duration in seconds and then
  /// tears it down; a pause stops it mid-wait, which is why ShowPausePopup repeats this teardown.
  /// </summary>
  private IEnumerator HandleDisable()
  {
    DAS.Info("GamePadInputBehaviour", "Disabled view displayed");
    DisabledViewModule module = DisabledPanel.GetComponent<DisabledViewModule>();

    string playerName = PlayerServiceUtils.GetPlayerName((byte)LocalPad.mDisabled.opponentId);
    // When the score button is held the scoreboard rows already exist, so only the disabled items
    // are revealed; otherwise the rows are built here.
    if (scoreButton.isPressed)
    {
      module.HideDisabledItems(false);
      DisabledPanel.SetActive(true);

    }
    else
    {
      DisabledPanel.SetActive(true);
      module.HideDisabledItems(false);
      PopulateScoreboard();
    }
    // The item icon name is "car_Item_" plus the item's ImageName, e.g. ImageName "missile" gives
    // "car_Item_missile".
    module.SetupDisabledView(playerName.ToUpper(), "car_Item_" + GameItem.GetItem(LocalPad.mDisabled.itemTypeId).ImageName, DisabledStringCreator().ToUpper(), LocalPad.mDisabled.duration);
    yield return new WaitForSeconds(LocalPad.mDisabled.duration);
    // Every row is destroyed, whichever path created them, before the view is reset.
    while (module.ScoreboardGrid.transform.childCount > 0)
    {
      NGUITools.Destroy(module.ScoreboardGrid.transform.GetChild(0).gameObject);
    }
    module.ResetDisabledView();
    DisabledPanel.SetActive(false);
    DAS.Info("GamePadInputBehaviour", "Disabled view dismissed");
  }

  /// <summary>
  /// The localized text for race, battle and practice holds a placeholder filled with ValueToReach,
  /// e.g. "{0}" with 10 gives "10"; other modes return an empty string.
  /// </summary>
  private string GameInstructionStringCreator()
  {
    string instructionString = string.Empty;
    bool needsNumber = false;
    switch (CurrLobby.GameDefinitionId)
    {
      case GameType.GAME_DEFINITION_ID_RACE:
        instructionString = Localization.Get("preGameLobby.gameDescLabel.race");
        needsNumber = true;
        break;
      case GameType.GAME_DEFINITION_ID_BATTLE:
        instructionString = Localization.Get("preGameLobby.gameDescLabel.battle");
        needsNumber = true;
        break;
      case GameType.GAME_DEFINITION_ID_PRACTICE:
        instructionString = Localization.Get("preGameLobby.gameDescLabel.practice");
        needsNumber = true;
        break;
    }

    if (needsNumber)
    {
      instructionString = string.Format(instructionString, CurrLobby.ValueToReach);
    }
    return instructionString;
  }

  private string GameTypeStringCreator()
  {
    string gameTypeString = string.Empty;
    switch (CurrLobby.GameDefinitionId)
    {
      case GameType.GAME_DEFINITION_ID_RACE:
        gameTypeString = Localization.Get("preGameLobby.gameTypeLabel.race");
        break;
      case GameType.GAME_DEFINITION_ID_BATTLE:
        gameTypeString = Localization.Get("preGameLobby.gameTypeLabel.battle");
        break;
      case GameType.GAME_DEFINITION_ID_PRACTICE:
        gameTypeString = Localization.Get("preGameLobby.gameTypeLabel.practice");
        break;
    }
    return gameTypeString;
  }

  /// <summary>
  /// Unlike the other two builders this one has a default text and always runs string.Format, so
  /// every mode's string gets ValueToReach substituted.
  /// </summary>
  private string DisabledStringCreator()
  {
    string disabledString = string.Empty;
    switch (CurrLobby.GameDefinitionId)
    {
      case GameType.GAME_DEFINITION_ID_RACE:
        disabledString = Localization.Get("raceReport.gameTypeLabel.race");
        break;
      case GameType.GAME_DEFINITION_ID_BATTLE:
        disabledString = Localization.Get("raceReport.gameTypeLabel.battle");
        break;
      case GameType.GAME_DEFINITION_ID_PRACTICE:
        disabledString = Localization.Get("preGameLobby.gameTypeLabel.practice");
        break;
      default:
        disabledString = Localization.Get("raceReport.gameTypeLabel.unknown");
        break;
    }
    disabledString = string.Format(disabledString, CurrLobby.ValueToReach);

    return disabledString;
  }

  /// <summary>
  /// Only logs; the slider value is actually sent by the SendThrottle polling loop.
  /// </summary>
  public void UpdateThrottle()
  {
    DAS.Info("GamePadInputBehaviour", "Updating throttle" + Throttle.value);
  }

  /// <summary>
  /// Only sends the request; the dialog appears when the pad raises its pause event and
  /// ShowPausePopup runs.
  /// </summary>
  public void PauseButtonPressed()
  {
    DAS.Event("NavigationStack.Button", "GamePadInput.Pause");
    LocalPad.SendPause();
  }

  /// <summary>
  /// The dialog is hidden by ReceiveResumeEvent when the pad raises its resume event, not here.
  /// </summary>
  public void ResumeButtonPressed()
  {
    DAS.Event("NavigationStack.AlertView.Button", "GamePadInput.PausePopup.Resume");
    LocalPad.SendResume();
  }

  public void QuitButtonPressed()
  {
    DAS.Event("NavigationStack.AlertView.Button", "GamePadInput.PausePopup.Quit");
    LocalPad.SendQuit();
  }

#endregion

  #region Itembay

  // Shows animation for minimum VS screen time. Can change to customize
  IEnumerator WaitForVSScreen()
  {
    yield return new WaitForSeconds(MINIMUM_VS_SCREEN_TIME);
    // Whichever of this and ReceivePromptUserStartGameEvent comes second shows the lights, e.g. a
    // prompt at 2 s starts them at 6 s, a prompt at 9 s starts them at 9 s.
    VSScreenTimeHit = true;
    StartCountdown();
  }

  /// <summary>
  /// A no-op until both flags are true; both callers go through here so neither order is missed.
  /// </summary>
  private void StartCountdown() {
    if (VSScreenTimeHit && GameReadyToStart) {
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackStart);

      DAS.Event("NavigationStack.AlertView", "GamePadInput.LightsPopup.Show");
      LightsObject.SetActive(true);
      VSCommanderPanel.SetActive(false);
    }
  }

  /// <summary>
  /// Pushes each bay's item list, selected index, item state and bay state into its button; item
  /// and bay events both end here.
  /// </summary>
  private void ItemUpdateHandler()
  {
    topBayButton.Setup(LocalPad.mAttackBay.Items, LocalPad.mAttackBay.CurrentItemIndex, LocalPad.mAttackBay.mItemState, LocalPad.mAttackBay.mBayState);
    bottomBayButton.Setup(LocalPad.mSupportBay.Items, LocalPad.mSupportBay.CurrentItemIndex, LocalPad.mSupportBay.mItemState, LocalPad.mSupportBay.mBayState);
  }
#endregion

  #region Energy Bar
  /// <summary>
  /// Fades the red flash in over 0.15 s, waits 0.15 s, then fades out over 0.15 s; ShowPausePopup
  /// zeroes the alpha because stopping this mid-fade would leave it visible.
  /// </summary>
  IEnumerator ShowDamageFlash()
  {
    TweenAlpha.Begin(DamageFlashSprite.gameObject, 0.15f, 1);

    yield return new WaitForSeconds(0.15f);

    TweenAlpha.Begin(DamageFlashSprite.gameObject, 0.15f, 0);

    yield break;
  }
  #endregion

  #region Audio
  /// <summary>
  /// Repeats the voice-over every 20 s until StopAllCoroutines runs; nothing else ends it.
  /// </summary>
  IEnumerator LowBatteryAudioHandler(GamePlayerType playerType)
  {
    while (true)
    {
      if (playerType == GamePlayerType.GamePlayerTypeAi)
      {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsVoVehicleLowBatteryAi);
      }
      else
      {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsVoVehicleLowBatteryPlayer);
      }
      yield return new WaitForSeconds(20f);
    }
  }

  /// <summary>
  /// Shows the panel for 2 s and hides it for 18 s, a 20 s cycle matching the audio loop;
  /// AIDelocalizedHandler uses the same panel.
  /// </summary>
  IEnumerator LowBatteryPanelHandler(GamePlayerType playerType)
  {
    var panel = AccessoryPanel.GetComponent<AccessoryPanel>();
    while (true)
    {
      AccessoryPanel.SetActive(true);
      panel.ShowLowBattery(playerType);
      yield return new WaitForSeconds(2f);
      panel.Reset();
      AccessoryPanel.SetActive(false);
      yield return new WaitForSeconds(18f);
    }
  }
  #endregion

  #region Dev Features

  private void OnEnergyLabelPressed()
  {
    float currentTime = Time.time;
    // A gap of more than 1 s since the last tap restarts the count, e.g. taps at 0.0, 0.6 and 1.1
    // s reach 3, while taps at 0.0 and 1.5 s leave the count at 1.
    if (EnergyLabelLastTimePressed < currentTime - 1f)
    {
      EnergyLabelPressCount = 0;
    }

    EnergyLabelLastTimePressed = currentTime;
    ++EnergyLabelPressCount;

    // Without dev settings the count keeps rising past 3 during fast tapping and cannot equal 3
    // again until a gap of more than 1 s resets it.
    if (EnergyLabelPressCount == 3 && BuildConfig.GetDevSettingsEnabled())
    {
      DAS.Event("NavigationStack.AlertView", "GamePadInput.DevPopup.Show");
      DevDialogBehaviour.SetActive(true);
      EnergyLabelPressCount = 0;
    }
  }

  private void OnAutoDrivePressed()
  {
    DAS.Info("GamePadInputBehaviour", "OnAutoDrivePressed");
    // Toggles auto-drive: the three coroutines start together and are stopped together by their
    // saved handles.
    if (null == AutoThrottle)
    {
      AutoThrottle = autoThrottle();
      StartCoroutine(AutoThrottle);
      AutoSteering = autoSteering();
      StartCoroutine(AutoSteering);
      AutoShooting = autoShoot();
      StartCoroutine(AutoShooting);
    }
    else
    {
      StopCoroutine(AutoThrottle);
      StopCoroutine(AutoSteering);
      StopCoroutine(AutoShooting);
      AutoThrottle = null;
      AutoSteering = null;
      AutoShooting = null;
    }
    DevDialogBehaviour.SetActive(false);
  }

  /// <summary>
  /// The forced-end buttons close the dev dialog and send one request each; the end itself arrives
  /// later through ReceiveGameEndEvent.
  /// </summary>
  private void OnEndGameButtonPressed()
  {
    DAS.Info("GamePadInputBehaviour", "RequestNormalGameEnd");
    DevDialogBehaviour.SetActive(false);
    GamepadDataSender.RequestNormalGameEnd();
  }
  private void OnEndGameOneStarButtonPressed()
  {
    DAS.Info("GamePadInputBehaviour", "RequestGameEndOneStar");
    DevDialogBehaviour.SetActive(false);
    GamepadDataSender.RequestGameEndOneStar();
  }
  private void OnEndGameThreeStarsButtonPressed()
  {
    DAS.Info("GamePadInputBehaviour", "RequestGameEndThreeStars");
    DevDialogBehaviour.SetActive(false);
    GamepadDataSender.RequestGameEndThreeStars();
  }
  private void OnEndGameFakeDataButtonPressed()
  {
    DAS.Info("GamePadInputBehaviour", "RequestGameEndFakeData");
    DevDialogBehaviour.SetActive(false);
    GamepadDataSender.RequestGameEndFakeData();
  }

  /// <summary>
  /// Drives the slider rather than the pad, so SendThrottle sends these values. Starting at 0.5 and
  /// adding 0.06 every 0.039 s, it passes 1 after about nine steps (near 1.04), reverses and waits
  /// 1 s, then descends until it drops below 0.5.
  /// </summary>
  private IEnumerator autoThrottle()
  {
    const float throttleMax = 1f;
    const float throttleMin = 0.5f;
    float throttleStep = 0.06f;

    float currentThrottle = throttleMin;
    while (true)
    {
      currentThrottle += throttleStep;
      Throttle.value = currentThrottle;

      float sleepTime = 0.039f;
      if (currentThrottle > throttleMax || currentThrottle < throttleMin)
      {
        throttleStep = -1 * throttleStep;
        sleepTime = 1f;
      }
      yield return new WaitForSeconds(sleepTime);
    }
  }

  /// <summary>
  /// Sends directly to the pad every 0.049 s alongside the tilt values from SendSteering. From 0 in
  /// steps of 0.16 it reaches about 0.96 after six steps, which passes 0.8, so it reverses and
  /// waits 1 s.
  /// </summary>
  private IEnumerator autoSteering()
  {
    const float steeringMax = 0.8f;
    const float steeringMin = -0.8f;
    float steeringStep = 0.16f;

    float currentSteering = 0f;
    while (true)
    {
      float sleepTime = 0.049f;
      currentSteering += steeringStep;
      LocalPad.SendSteering(currentSteering);
      if (currentSteering > steeringMax || currentSteering < steeringMin)
      {
        steeringStep = -1 * steeringStep;
        sleepTime = 1f;
      }
      yield return new WaitForSeconds(sleepTime);
    }
  }

  /// <summary>
  /// Alternates start and stop on bay 1: the first pass sends start and waits 0.5 s, the next sends
  /// stop and waits 1 s.
  /// </summary>
  private IEnumerator autoShoot()
  {
    var currentAction = BayAction.BayActionItemStop;
    while (true)
    {
      float sleepTime = 1f;
      if (currentAction == BayAction.BayActionItemStop)
      {
        currentAction = BayAction.BayActionItemStart;
        sleepTime = 0.5f;
      }
      else
      {
        currentAction = BayAction.BayActionItemStop;
      }
      LocalPad.SendBayAction(1, currentAction);

      yield return new WaitForSeconds(sleepTime);
    }
  }
  #endregion

  /// <summary>
  /// Same lookup as SetVehicleSprite over Textures/CommanderHeads; an unknown name gives index -1
  /// and throws.
  /// </summary>
  public Sprite GetSprite(string name)
  {
    Sprite[] commanders = Resources.LoadAll<Sprite>("Textures/CommanderHeads");
    string[] icons = new string[commanders.Length];
    for (int counter = 0; counter < icons.Length; counter++)
    {
      icons[counter] = commanders[counter].name;
    }
    return commanders[System.Array.IndexOf(icons, name)];
  }

  /// <summary>
  /// Shows the AI delocalized state on the accessory panel; hiding it resets the shared panel,
  /// which also clears any low-battery display on it.
  /// </summary>
  private void AIDelocalizedHandler(bool shouldShowDeloc)
  {
    if (shouldShowDeloc)
    {
      var panel = AccessoryPanel.GetComponent<AccessoryPanel>();
      AccessoryPanel.SetActive(true);
      panel.ShowDelocalized(GamePlayerType.GamePlayerTypeAi);

      if (!HasPlayedAIDelocVO)
      {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsVoVehicleDelocalizedAi);
        HasPlayedAIDelocVO = true;
      }
    }
    else
    {
      var panel = AccessoryPanel.GetComponent<AccessoryPanel>();
      panel.Reset();
      AccessoryPanel.SetActive(false);
    }
  }

  /// <summary>
  /// The panel follows the local pad's flag; the voice-over plays on the first delocalization only.
  /// </summary>
  private void LocalDelocalizationHandler(GamepadData pad)
  {
    if (pad.mIsDelocalized && !HasPlayedLocalDelocVO)
    {
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsVoVehicleDelocalizedPlayer);
      HasPlayedLocalDelocVO = true;
    }

    LocalDelocalizationPanel.SetActive(pad.mIsDelocalized);
  }

  #region Event Handling
  /// <summary>
  /// Marks the game ready and tries the countdown, which still waits for the versus-screen timer if
  /// it has not run out.
  /// </summary>
  void ReceivePromptUserStartGameEvent()
  {
    DispatchMain(() =>
    {
      DAS.Info("GamePadInputBehaviour", "Received prompt user start game event");
      GameReadyToStart = true;
      StartCountdown();
    });
  }

  void ReceiveScoreUpdateEvent()
  {
    DispatchMain(() =>
    {
      DAS.Info("GamePadInputBehaviour", "Received score update event");
      // The mini scoreboard shows only the local pad's score.
      scoreButton.ScoreValueLabel.text = LocalPad.mScoreData.score.ToString();
    });
  }

  void ReceiveRankUpdateEvent()
  {
    DispatchMain(() =>
    {
      DAS.Info("GamePadInputBehaviour", "Received rank update event");
      scoreButton.UpdateRank(LocalPad.mRank);
    });
  }

  void ReceiveGoalReachedEvent()
  {
    DispatchMain(() =>
    {
      DAS.Info("GamePadInputBehaviour", "Received goal reached update event");
      AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiTrackCrowdWin);
      // Only races show the finish popup; other modes play just the crowd sound.
      if (CurrLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_RACE)
      {
        DispatchMain(() =>
        {
          DAS.Event("NavigationStack.AlertView", "GamePadInput.RaceFinishedPopup.Show");
          RaceFinishedModule.SetActive(true);
          // The finish sprite comes from the local rank, 0 being first place.
          SetRankLabel(LocalPad.mRank);
        });
      }
    });
  }

  void ReceiveEnergyEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received energy event: " + LocalPad.mEnergy.ToString());
        EnergyBar.Setup(LocalPad.mEnergy);
        // Damage adds the flash and, when the setting is on, a vibration; PlayerPrefs.GetInt
        // returns 0 for a missing key.
        if (LocalPad.mEnergy.IsReceivingDamage)
        {
          StartCoroutine(ShowDamageFlash());
          if (PlayerPrefs.GetInt(ReleaseSettingsBehaviour.VIBRATION_KEY) == ReleaseSettingsBehaviour.UNITY_TRUE)
          {
            Handheld.Vibrate();
          }
        }
      }
      );
  }

  void ReceiveDisabledEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received disabled event");
        // Each disabled event starts its own HandleDisable coroutine.
        StartCoroutine(HandleDisable());
      }
      );
  }

  void ReceiveItemUpdateEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received item update event");
        ItemUpdateHandler();
      }
      );
  }

  void ReceiveBayUpdateEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received bay update event");
        ItemUpdateHandler();
      }
      );
  }

  /// <summary>
  /// Only logs; no UI depends on this event.
  /// </summary>
  void ReceiveGamePadUpdateEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received gamepad update event");
      }
      );
  }

  void ReceiveThrottleEnabledEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received throttle enabled event");
        ThrottleModule.ThrottleEnabledHandler(LocalPad.mThrottleEnabled);
      }
      );
  }

  void ReceiveThrottleEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received throttle event");
        // The slider takes the pad's value, and the next SendThrottle tick sends that value back
        // out.
        Throttle.value = LocalPad.mThrottle;
      }
      );
  }

  void ReceiveDelocalizedEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received delocalized event");
        // Counts across all pads, e.g. one delocalized AI gives numberOfAIDeloc 1 and
        // numberOfDeloc 1, which shows the AI panel and, in the tutorial, the local panel as well.
        uint numberOfDeloc = 0;
        uint numberOfAIDeloc = 0;

        foreach(var pad in Gamepads.Values)
        {
          if (pad.mIsDelocalized)
          {
            numberOfDeloc++;
          }

          if (PlayerServiceUtils.isAI(pad.mPlayer.GamePlayerId) && pad.mIsDelocalized)
          {
            numberOfAIDeloc++;
          }
        }

        // The local handler sets the panel from the local pad first; the tutorial rule below may
        // then turn it on again.
        LocalDelocalizationHandler(LocalPad);
        AIDelocalizedHandler(numberOfAIDeloc != 0);

        // In the tutorial the local delocalization panel is shown if any pad is delocalized, not only
        // the local one.
        if (numberOfDeloc > 0 && CurrLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL)
        {
          LocalDelocalizationPanel.SetActive(true);
        }       
      }
      );
  }

  void ReceiveLowBatteryEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "Received battery event");
        // A low local battery counts regardless of connection; an AI counts only while connected.
        var hasLowBatteryPlayer = false;
        var lowBatteryAI = (uint)0;
        foreach (var pad in Gamepads.Values)
        {
          if (pad.mIsBatteryLow)
          {
            var playerId = pad.mPlayer.GamePlayerId;
            if (PlayerServiceUtils.isLocalPlayer(playerId))
            {
              hasLowBatteryPlayer = true;
            }
            else if (PlayerServiceUtils.isAI(playerId) && PlayerServiceUtils.isConnected(playerId))
            {
              ++lowBatteryAI;
            }
          }
        }

        // The local loops use the host player type for the local player whether or not this device
        // hosts.
        if (hasLowBatteryPlayer && !LocalLowBatteryPlaying)
        {
          StartCoroutine(LowBatteryAudioHandler(GamePlayerType.GamePlayerTypeHost));
          StartCoroutine(LowBatteryPanelHandler(GamePlayerType.GamePlayerTypeHost));
          LocalLowBatteryPlaying = true;
        }

        // Only the host shows AI low-battery alerts; the flags keep repeated events from stacking
        // loops.
        if (lowBatteryAI > 0 && PlayerServiceUtils.isLocalPlayerHost() && !AILowBatteryPlaying)
        {
          StartCoroutine(LowBatteryAudioHandler(GamePlayerType.GamePlayerTypeAi));
          StartCoroutine(LowBatteryPanelHandler(GamePlayerType.GamePlayerTypeAi));
          AILowBatteryPlaying = true;
        }
      }
      );
  }

  void ReceiveGameEndEvent()
  {
    // Not wrapped in DispatchMain; ShowGameEndPopup and GoToResults dispatch their own work.
    DAS.Info("GamePadInputBehaviour", "Received game end event " + LocalPad.mGameEndState);
    // These four states are abnormal ends and show a popup. Every other state marks the end as
    // received and goes to results, which moves on once every result has arrived as well.
    if(LocalPad.mGameEndState == GameEndState.GameEndStateCrashed ||
       LocalPad.mGameEndState == GameEndState.GameEndStateNotEnoughPlayers ||
       LocalPad.mGameEndState == GameEndState.GameEndStateServerDisconnected ||
       LocalPad.mGameEndState == GameEndState.GameEndStateUserDisconnected)
    {
      ShowGameEndPopup(LocalPad.mGameEndState);
    }
    else
    {
      // The flag is set before GoToResults, so if all results arrived first this call moves on;
      // otherwise ReceiveResultsEvent will.
      GameEndReceived = true;
      GoToResults();
    }
  }

  void ShowGameEndPopup(GameEndState state)
  {
    DispatchMain(() =>
      {
        // QuitGame is added next to the existing QuitButtonPressed delegate, so the quit button
        // then both sends a quit and leaves locally.
        QuitButton.onClick.Add(new EventDelegate(this, "QuitGame"));
        bool shouldShow = true;
        var dialog = PauseDialog.gameObject.GetComponent<PauseDialogModule>();
        dialog.ShowQuit(true);
        dialog.ShowResume(false);
        switch (state)
        {
          case GameEndState.GameEndStateCrashed:
            dialog.SetText(Localization.Get("gamepad.alertTitle.gameCrashed"), Localization.Get("gamepad.alertMessage.gameCrashed"));
            break;
          case GameEndState.GameEndStateNotEnoughPlayers:
            dialog.SetText(Localization.Get("gamepad.alertTitle.notEnoughPlayers"), Localization.Get("gamepad.alertMessage.notEnoughPlayers"));
            // With too few players only the host sees the dialog; other players leave at once.
            if (PlayerServiceUtils.isLocalPlayerHost())
            {
              //Allow the host to quit here
            }
            else
            {
              shouldShow = false;
              this.QuitGame();
            }
            break;
          case GameEndState.GameEndStateServerDisconnected:
            dialog.SetText(Localization.Get("gamepad.alertTitle.hostDisconnected"), Localization.Get("gamepad.alertMessage.hostDisconnected"));
            // When the server disconnects only a remote player sees the dialog; every other player
            // leaves at once.
            if (PlayerServiceUtils.isLocalPlayerRemote())
            {
              //Allow local player here to quit
            }
            else
            {
              shouldShow = false;
              this.QuitGame();
            }
            break;
          case GameEndState.GameEndStateUserDisconnected:
            dialog.SetText(Localization.Get("gamepad.alertTitle.remoteDisconnected"), Localization.Get("gamepad.alertMessage.remoteDisconnected"));
            break;
        }
        
        //Assumes that the dialog is the button parent.
        if(shouldShow)
        {
          DAS.Event("NavigationStack.AlertView", "GamePadInput.PausePopup.Show");
          PauseDialog.gameObject.SetActive(shouldShow);
        }
      }
      );
  }

  void ReceiveResultsEvent()
  {
    DAS.Info("GamePadInputBehaviour", "Received results event");
    // The lobby is reread before the check so ReadyToProceedToResults sees the latest player
    // results.
    CurrLobby = GameServiceDataReceiver.CurrentLobbyData;
    GoToResults();
  }

  void ReceiveDemoFinishedEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "ReceiveDemoFinishedEvent");
        DemoPanel.SetActive(false);
      });
  }

  void ReceiveTutorialOverlayEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "ReceiveTutorialOverlayEvent");
        // Tilt left and right each show one overlay; any other state hides both.
        if (LocalPad.mTutorialOverlayState == TutorialOverlayState.TUT_OVERLAY_TILT_LEFT)
        {
          RotateLeftOverlay.SetActive(true);
          RotateRightOverlay.SetActive(false);
        }
        else if (LocalPad.mTutorialOverlayState == TutorialOverlayState.TUT_OVERLAY_TILT_RIGHT)
        {
          RotateLeftOverlay.SetActive(false);
          RotateRightOverlay.SetActive(true);
        }
        else
        {
          RotateLeftOverlay.SetActive(false);
          RotateRightOverlay.SetActive(false);
        }
      });
  }

  void ReceiveRumbleEvent()
  {
    DispatchMain(() =>
      {
        DAS.Info("GamePadInputBehaviour", "ReceivedRumbleEvent");
        // Same vibration setting check as damage in ReceiveEnergyEvent.
        if (PlayerPrefs.GetInt(ReleaseSettingsBehaviour.VIBRATION_KEY) == ReleaseSettingsBehaviour.UNITY_TRUE)
        {
          Handheld.Vibrate();
        }
      });
  }
  
  void ShowPausePopup()
  {
    DispatchMain(() =>
      {
        //Style pause
        var playerId = PlayerServiceDataReceiver.MyPlayerId;
        // A pause is local when the originator id equals this device's player id.
        var isLocalPause = playerId == LocalPad.mPauseData.originatorId;
        var isHost = PlayerServiceUtils.isLocalPlayerHost();
        var canResume = LocalPad.mPauseData.canResume;
        // This stops every coroutine on the behaviour: throttle and steering sending, low-battery
        // loops, damage flash, the disabled-view timer, the versus-screen wait and the dev
        // auto-drive. That is why the low-battery flags are reset here and why ReceiveResumeEvent
        // restarts the send loops and an unfinished versus-screen wait.
        StopAllCoroutines();
        // The flags are cleared because their loops just stopped; ReceiveResumeEvent reruns the
        // low-battery check so the loops restart if still needed.
        DamageFlashSprite.alpha = 0;
        AILowBatteryPlaying = false;
        LocalLowBatteryPlaying = false;

        // HandleDisable's timer was stopped, so the disabled view is closed here or it would stay
        // up for good.
        if (DisabledPanel.activeSelf)
        {
          DisabledViewModule module = DisabledPanel.GetComponent<DisabledViewModule>();
          while (module.ScoreboardGrid.transform.childCount > 0)
          {
            NGUITools.Destroy(module.ScoreboardGrid.transform.GetChild(0).gameObject);
          }
          module.ResetDisabledView();
          DisabledPanel.SetActive(false);
          DAS.Info("GamePadInputBehaviour", "Disabled view dismissed");
        }

        DAS.Event("NavigationStack.AlertView", "GamePadInput.PausePopup.Show");
        PauseDialog.gameObject.SetActive(true);

        var pauseDialog = PauseDialog.gameObject.GetComponent<PauseDialogModule>();
        DAS.Info("GamePadInputBehaviour", "Received show pause event, ownerd id: " + LocalPad.mPauseData.ownerId + " originator id: " + LocalPad.mPauseData.originatorId + " can resume: " + LocalPad.mPauseData.canResume + " state: " + LocalPad.mPauseData.pauseState);
        // Both buttons start hidden so each case shows only the ones it needs.
        pauseDialog.ShowResume(false);
        pauseDialog.ShowQuit(false);
        switch (LocalPad.mPauseData.pauseState)
        {
          case GamePauseState.GamePauseStateNone:
            PauseDialog.gameObject.SetActive(false);
            break;
          case GamePauseState.GamePauseStateUserRequested:
            // The player who paused sees Quit and, if allowed, Resume; others see only who paused.
            if (isLocalPause)
            {
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.pause"), Localization.Get("gamepad.alertMessage.pauseHost"));
              pauseDialog.ShowResume(canResume);
              pauseDialog.ShowQuit(true);
            }
            else
            {
              var body = string.Format(Localization.Get("gamepad.alertMessage.pauseRemote"), PlayerServiceUtils.GetPlayerName((byte)LocalPad.mPauseData.originatorId));
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.pause"), body);
            }
            break;
          case GamePauseState.GamePauseStateUserDisconnected:
            {
              // A disconnect attributed to this device closes the dialog and returns from the
              // dispatched action.
              if (isLocalPause)
              {
                PauseDialog.gameObject.SetActive(false);
                return;
              }
              var body = string.Format(Localization.Get("gamepad.alertMessage.playerDisconnected"), PlayerServiceUtils.GetPlayerName((byte)LocalPad.mPauseData.originatorId));
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.playerDisconnected"), body);
              // Only the host gets buttons for another player's disconnect; clients just see the
              // message.
              if (isHost)
              {
                pauseDialog.ShowResume(true);
                pauseDialog.ShowQuit(true);
              }
              break;
            }
          case GamePauseState.GamePauseStateVehicleDisconnected:
            if (isLocalPause)
            {
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.vehicleDisconnected"), Localization.Get("gamepad.alertMessage.hostVehicleDisconnected"));
              pauseDialog.ShowResume(canResume);
              pauseDialog.ShowQuit(true);
            }
            else
            {
              var body = string.Format(Localization.Get("gamepad.alertMessage.remoteVehicleDisconnected"), PlayerServiceUtils.GetPlayerName((byte)LocalPad.mPauseData.originatorId));
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.vehicleDisconnected"), body);
              // In the tutorial a non-local vehicle disconnect shows the host text with a Quit
              // button instead of the player's name.
              if (CurrLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL)
              {
                pauseDialog.SetText(Localization.Get("gamepad.alertTitle.vehicleDisconnected"), Localization.Get("gamepad.alertMessage.hostVehicleDisconnected"));
                pauseDialog.ShowQuit(true);
              }
            }
            break;
          case GamePauseState.GamePauseStateAIVehicleDisconnected:
            // The host gets the message matching canResume plus the buttons; clients see a waiting
            // message naming the originator.
            if (isHost)
            {
              if (canResume)
              {
                pauseDialog.SetText(Localization.Get("gamepad.alertTitle.aiDisconnected"), Localization.Get("gamepad.alertMessage.aiDisconnectedResume"));
              }
              else
              {
                pauseDialog.SetText(Localization.Get("gamepad.alertTitle.aiDisconnected"), Localization.Get("gamepad.alertMessage.aiDisconnectedNoResume"));
              }
              pauseDialog.ShowResume(canResume);
              pauseDialog.ShowQuit(true);
            }
            else
            {
              var body = string.Format(Localization.Get("gamepad.alertMessage.aiDisconnectedWaiting"), PlayerServiceUtils.GetPlayerName((byte)LocalPad.mPauseData.originatorId));
              pauseDialog.SetText(Localization.Get("gamepad.alertTitle.aiDisconnected"), body);
            }
            break;
          case GamePauseState.GamePauseStateUnrecognizedTrack:
            pauseDialog.SetText(Localization.Get("gamepad.alertTitle.invalidTrack"), Localization.Get("gamepad.alertMessage.invalidTrack"));
            pauseDialog.ShowQuit(true);
            break;
          // Unlisted states leave the dialog visible with both buttons hidden and no text set
          // here.
          default:
            break;
        }
      }
      );
  }

  void ReceiveResumeEvent()
  {
    DispatchMain(() =>
      {
        DAS.Event("NavigationStack.AlertView", "GamePadInput.PausePopup.Hide");
        PauseDialog.gameObject.SetActive(false);
        // Called directly to restart the low-battery loops, since the pause stopped them and
        // cleared their flags.
        ReceiveLowBatteryEvent();
        StartCoroutine(SendThrottle());
        StartCoroutine(SendSteering());
        // A pause before the versus timer ran out restarts the full 6 s wait.
        if (!VSScreenTimeHit)
        {
          StartCoroutine("WaitForVSScreen");
        }
      }
      );
  }

  void QuitGame()
  {
    // Handlers and the lobby-failed subscription are removed before dispatching, so no further pad
    // event reaches this screen while it leaves.
    RemoveAllCallbacks();
    PadDataReceiver = null;
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;
    DispatchMain(() =>
    {
      DAS.Info("GamePadInputBehaviour", "Received quit game event");
        
      AudioController.OnGameDestroyed();

      // The tutorial pushes the home scene while other modes pop back to it. The branch matches the
      // navigation stack each mode builds.
      if (CurrLobby.GameDefinitionId == GameType.GAME_DEFINITION_ID_TUTORIAL)
      {
        PushScene(Navigator.GetCurrent().Home(), null);
      }
      else
      {
        PopScene(Navigator.GetCurrent().Home(), null);
      }
    }
      );
  }

  void GoToResults()
  {
    // Called from both the game-end and results handlers; only the call that finds everything
    // ready pushes the next scene.
    if (ReadyToProceedToResults())
    {
      DispatchMain(() =>
        {
          AudioController.OnGameResults();
          PushScene(Navigator.GetCurrent().Next(), null);
        }
        );
    }
  }

  void AttackBayAction(BayAction action)
  {
    // Bay 1 is the attack bay on the top button; autoShoot uses the same number.
    LocalPad.SendBayAction(1, action);
  }

  void SupportBayAction(BayAction action)
  {
    LocalPad.SendBayAction(2, action);
  }
#endregion

  void UpdateAccelerometer()
  {

    // Pitch is atan(x / sqrt(y² + z²)) in radians, within about -1.57 to 1.57, e.g. x 0.5, y 0, z
    // -0.866 gives atan(0.577), about 0.524 rad or 30°.
    mPitch = (float)(Math.Atan(Input.acceleration.x / (Math.Sqrt(Math.Pow(Input.acceleration.y, 2) + Math.Pow(Input.acceleration.z, 2)))));

    // All-zero acceleration gives 0/0, which is NaN and is skipped; a nonzero x with y and z zero
    // gives infinity, whose atan is ±π/2 and is sent.
    if (!float.IsNaN(mPitch))
    {
      LocalPad.SendSteering(mPitch);
    }
  }

  bool ReadyToProceedToResults()
  {
    // Any player without a result blocks the move; with no players only GameEndReceived decides.
    foreach (var gamePlayerData in CurrLobby.GamePlayers.Values)
    {
      if (gamePlayerData.Result == null)
      {
        return false;
      }
    }
    return GameEndReceived;
  }
  #region Helper Functions

  private void SetRankLabel(uint rank)
  {
    // Rank is zero-based: 0 maps to first place, and 3 or higher all show the fourth-place sprite.
    switch (rank)
    {
      case 0:
        RaceFinishedPlaceSprite.SetAtlasSprite(MainAtlas.GetSprite("UI_rank_1stPlace"));
        break;
      case 1:
        RaceFinishedPlaceSprite.SetAtlasSprite(MainAtlas.GetSprite("UI_rank_2ndPlace"));
        break;
      case 2:
        RaceFinishedPlaceSprite.SetAtlasSprite(MainAtlas.GetSprite("UI_rank_3rdPlace"));
        break;
      case 3:
        RaceFinishedPlaceSprite.SetAtlasSprite(MainAtlas.GetSprite("UI_rank_4thPlace"));
        break;
      default:
        RaceFinishedPlaceSprite.SetAtlasSprite(MainAtlas.GetSprite("UI_rank_4thPlace"));
        break;
    }
  }

  private void ReceiveLobbyFailedEvent() {
    DAS.Info("GamePadInputBehaviour", "Received Lobby Failed Event");
    GameLobbyData gameLobbyData = GameServiceDataReceiver.CurrentLobbyData;
    // With no lobby data the reason defaults to a game failure, which goes home; any other reason
    // goes to the start scene.
    GameLobbyFailedReason failureType = GameLobbyFailedReason.GameLobbyFailedReasonGameFailed;
    if (gameLobbyData != null) {
      failureType = gameLobbyData.FailedReason;
    }
    // Lobby failed -- race ended
    RemoveAllCallbacks();
    PadDataReceiver = null;
    // Remove lobby failed event
    GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;

    DispatchMain(() =>
      {
        // Remove Lobby Data and Return home
        GameServiceDataReceiver.RemoveAllLobbies();
        if (failureType == GameLobbyFailedReason.GameLobbyFailedReasonGameFailed) {
          PopScene(Navigator.GetCurrent().Home(), null);
        } else {
          PopScene(Navigator.GetCurrent().Start(), null);
        }
      });
  }
  /// <summary>
  /// Exact mirror of the subscriptions in WillTransitionIn; a handler added there but not removed
  /// here would keep firing after the screen leaves.
  /// </summary>
  private void RemoveAllCallbacks()
  {
    LocalPad.OnEnergyUpdateEvent -= ReceiveEnergyEvent;
    LocalPad.OnDisabledEvent -= ReceiveDisabledEvent;
    LocalPad.OnItemUpdateEvent -= ReceiveItemUpdateEvent;
    LocalPad.OnBayUpdateEvent -= ReceiveBayUpdateEvent;
    LocalPad.OnGamePadUpdateEvent -= ReceiveGamePadUpdateEvent;
    LocalPad.OnThrottleEnabledEvent -= ReceiveThrottleEnabledEvent;
    LocalPad.OnThrottleUpdateEvent -= ReceiveThrottleEvent;
    LocalPad.OnDelocalizedEvent -= ReceiveDelocalizedEvent;
    LocalPad.OnLowBatteryEvent -= ReceiveLowBatteryEvent;
    LocalPad.OnScoreUpdateEvent -= ReceiveScoreUpdateEvent;
    LocalPad.OnRankUpdateEvent -= ReceiveRankUpdateEvent;
    LocalPad.OnGoalReachedUpdateEvent -= ReceiveGoalReachedEvent;
    LocalPad.OnUserPromptGameStartEvent -= ReceivePromptUserStartGameEvent;

    LocalPad.OnGamePauseEvent -= ShowPausePopup;
    LocalPad.OnGameResumeEvent -= ReceiveResumeEvent;
    LocalPad.OnGameQuitEvent -= QuitGame;
    LocalPad.OnResultsEvent -= ReceiveResultsEvent;
    LocalPad.OnGameEndEvent -= ReceiveGameEndEvent;
    LocalPad.OnDemoFinishedEvent -= ReceiveDemoFinishedEvent;
    LocalPad.OnTutorialOverlayEvent -= ReceiveTutorialOverlayEvent;
    LocalPad.OnRumbleEvent -= ReceiveRumbleEvent;
  }

  private IEnumerator SendSteering()
  {
    while (true)
    {
      // Tilt is sampled and sent each tick; WaitForSeconds resumes on a frame, so the real
      // interval is at least 0.05 s and at least one frame.
      UpdateAccelerometer();
      yield return new WaitForSeconds(GAMEPAD_STEERING_SEND_INTERVAL_MILLISECONDS / 1000f);
    }
  }

  private IEnumerator SendThrottle()
  {
    while (true)
    {
      // Sends the slider value every 0.05 s whether or not it changed, including values set by
      // autoThrottle or ReceiveThrottleEvent.
      LocalPad.SendThrottle(Throttle.value);
      yield return new WaitForSeconds(GAMEPAD_THROTTLE_SEND_INTERVAL_MILLISECONDS / 1000f);
    }
  }

  private List<GamePlayerData> SortPlayerList()
  {
    // Host first, then remote players, then AI players ordered by id
    var sortedList = new List<GamePlayerData>();
    foreach (var player in CurrLobby.GamePlayers.Values)
    {
      if (PlayerServiceUtils.isHost(player.GamePlayerId))
      {
        sortedList.Add(player);
      }
    }

    foreach (var player in CurrLobby.GamePlayers.Values)
    {
      if (PlayerServiceUtils.isRemote(player.GamePlayerId))
      {
        sortedList.Add(player);
      }
    }

    var aiList = new List<GamePlayerData>();
    foreach (var player in CurrLobby.GamePlayers.Values)
    {
      if (PlayerServiceUtils.isAI(player.GamePlayerId))
      {
        aiList.Add(player);
      }
    }
    // The difference gives ascending ids, e.g. ids 7 and 3 return 4, so 3 sorts first.
    aiList.Sort((a, b) => a.GamePlayerId - b.GamePlayerId);
    sortedList.AddRange(aiList);

    return sortedList;
  }

  #endregion
}
