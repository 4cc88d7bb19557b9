using System;

/// <summary>
/// The race state of one player's pad. GamepadDataReceiver writes the fields from the native
/// callbacks and then calls the matching Receive method, which raises the event on the calling
/// thread; handlers dispatch to the main thread themselves. The Send methods pass this player's
/// requests on to the game.
/// </summary>
public class GamepadData
{
    public class DisabledData
    {
        public uint opponentId;
        public uint itemTypeId;
        public float duration;
    }

    public class PauseData
    {
        public uint ownerId;
        public uint originatorId;
        public bool canResume;
        public GamePauseState pauseState;
    }

    /// <summary>
    /// Bay numbers of the game: 1 is the attack bay, 2 the support bay.
    /// </summary>
    private const uint ATTACK_BAY = 1;

    public GamePlayerData mPlayer;
    public Energy mEnergy = new Energy();
    public DisabledData mDisabled = new DisabledData();
    public PauseData mPauseData = new PauseData();
    /// <summary>
    /// A battle score, so the battle callback can read it as one; a race uses only the base fields.
    /// </summary>
    public ScoreData mScoreData = new BattleScoreData();
    public GamepadBay mAttackBay = new GamepadBay();
    public GamepadBay mSupportBay = new GamepadBay();
    public GameEndState mGameEndState;
    public uint mRank;
    public float mThrottle;
    public bool mThrottleEnabled;
    public bool mIsDelocalized;
    public bool mIsBatteryLow;
    public bool mIsControllerDisabled;
    public bool mHasPlayedDelocalizedSound;
    public bool mHasPlayedLowBatterySound;
    public TutorialOverlayState mTutorialOverlayState;

    public event Action OnEnergyUpdateEvent;
    public event Action OnDisabledEvent;
    public event Action OnItemUpdateEvent;
    public event Action OnBayUpdateEvent;
    public event Action OnGamePadUpdateEvent;
    public event Action OnThrottleEnabledEvent;
    public event Action OnThrottleUpdateEvent;
    public event Action OnDelocalizedEvent;
    public event Action OnLowBatteryEvent;
    public event Action OnScoreUpdateEvent;
    public event Action OnRankUpdateEvent;
    public event Action OnGoalReachedUpdateEvent;
    public event Action OnUserPromptGameStartEvent;
    public event Action OnGamePauseEvent;
    public event Action OnGameResumeEvent;
    public event Action OnGameQuitEvent;
    public event Action OnResultsEvent;
    public event Action OnGameEndEvent;
    public event Action OnDemoFinishedEvent;
    public event Action OnTutorialOverlayEvent;
    public event Action OnRumbleEvent;

    public GamepadData(GamePlayerData player)
    {
        mPlayer = player;
    }

    private uint PlayerId
    {
        get { return mPlayer.GamePlayerId; }
    }

    public GamepadBay GetBay(uint bayType)
    {
        return bayType == ATTACK_BAY ? mAttackBay : mSupportBay;
    }

    public void ReceiveEnergyEvent() { Raise(OnEnergyUpdateEvent); }
    public void ReceiveDisabledEvent() { Raise(OnDisabledEvent); }
    // A new item list changes what the bays show, as an item update does.
    public void ReceiveItemListEvent() { Raise(OnItemUpdateEvent); }
    public void ReceiveItemUpdateEvent() { Raise(OnItemUpdateEvent); }
    public void ReceiveBayUpdateEvent() { Raise(OnBayUpdateEvent); }
    public void ReceiveGamePadUpdateEvent() { Raise(OnGamePadUpdateEvent); }
    public void ReceiveGameEndEvent() { Raise(OnGameEndEvent); }
    public void ReceiveThrottleEnabledEvent() { Raise(OnThrottleEnabledEvent); }
    public void ReceiveThrottleEvent() { Raise(OnThrottleUpdateEvent); }
    public void ReceiveDelocalizedEvent() { Raise(OnDelocalizedEvent); }
    public void ReceiveLowBatteryEvent() { Raise(OnLowBatteryEvent); }
    public void ReceiveGamePauseEvent() { Raise(OnGamePauseEvent); }
    public void ReceiveGameResumeEvent() { Raise(OnGameResumeEvent); }
    public void ReceiveGameQuitEvent() { Raise(OnGameQuitEvent); }
    public void ReceivePromptUserStartGameEvent() { Raise(OnUserPromptGameStartEvent); }
    public void ReceiveScoreUpdateEvent() { Raise(OnScoreUpdateEvent); }
    public void ReceiveRankUpdateEvent() { Raise(OnRankUpdateEvent); }
    public void ReceiveGoalReachedUpdateEvent() { Raise(OnGoalReachedUpdateEvent); }
    public void ReceiveDemoFinishedEvent() { Raise(OnDemoFinishedEvent); }
    public void ReceiveTutorialOverlayEvent() { Raise(OnTutorialOverlayEvent); }
    public void ReceiveRumbleEvent() { Raise(OnRumbleEvent); }
    public void ReceiveResultsEvent() { Raise(OnResultsEvent); }

    /// <summary>
    /// Switching moves the bay's selection (right to the next item, left to the previous, wrapping
    /// round); every action names the item selected after it.
    /// </summary>
    public void SendBayAction(uint bayType, BayAction action)
    {
        GamepadBay bay = GetBay(bayType);
        int count = bay.Items.Count;
        if (count > 0 && action == BayAction.BayActionSwitchItemRight)
        {
            bay.CurrentItemIndex = (bay.CurrentItemIndex + 1) % count;
        }
        else if (count > 0 && action == BayAction.BayActionSwitchItemLeft)
        {
            bay.CurrentItemIndex = (bay.CurrentItemIndex + count - 1) % count;
        }
        uint itemType = count > 0 ? bay.Items[bay.CurrentItemIndex].ItemType : 0;
        GamepadDataSender.SendBayAction(PlayerId, bayType, itemType, action);
    }

    /// <summary>
    /// The sign of the value picks the direction; its size is sent as the amount.
    /// </summary>
    public void SendSteering(float steering)
    {
        SteeringDecision decision = steering < 0 ? SteeringDecision.SteeringDecisionLeft
            : steering > 0 ? SteeringDecision.SteeringDecisionRight : SteeringDecision.SteeringDecisionStop;
        GamepadDataSender.SendSteeringDecision(PlayerId, decision, Math.Abs(steering));
    }

    public void SendThrottle(float throttle)
    {
        GamepadDataSender.SendThrottleChange(PlayerId, throttle);
    }

    public void SendPause()
    {
        GamepadDataSender.SendPause(PlayerId);
    }

    public void SendResume()
    {
        GamepadDataSender.SendResume(PlayerId);
    }

    public void SendQuit()
    {
        GamepadDataSender.SendQuit(PlayerId);
    }

    private static void Raise(Action handler)
    {
        if (handler != null)
        {
            handler();
        }
    }
}
