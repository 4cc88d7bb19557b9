/*
 * Routes game-state events from the native library into per-player GamepadData objects. The
 * constructor records itself in a static weak reference and hands native code one static handler
 * per event. It keeps every handler delegate in a static list while doing so. Each handler first
 * checks that the weak reference is alive. It then finds the target gamepad by player id, or every
 * gamepad when the id is SEND_TO_ALL, writes the new values into that gamepad's fields and then
 * raises the gamepad's matching Receive event. Game end and results also go into
 * GameServiceDataReceiver's current lobby, and the finalizer removes all native delegates only
 * when the weak reference no longer reaches a live receiver.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

// The GamepadDataReceiver class should be instantiated during app
// startup, and will remain in scope for the life of the app.  The
// corresponding native library will send game state info to its
// delegates which are then pushed back into this C# interface.
// The info is stored in a dictionary so that it can be sent to all
// of the currently registered controllers.

public class GamepadDataReceiver
{

    /// <summary>
    /// Keyed by player id. This is the same dictionary object the constructor received, so entries
    /// the owner adds or removes later are seen by every handler. Handlers never add entries, and
    /// the indexer throws KeyNotFoundException for an id that is not present.
    /// </summary>
    private Dictionary<uint, GamepadData> mGamepads;

    // Define new types, then assign the functions to the types


    public static readonly uint UNITY_FALSE = 0;
    /// <summary>
    /// Native flags arrive as uint, and only the exact value 1 counts as true in the comparisons
    /// below. For example, 2 reads as false for energy damage, throttle, delocalized, battery and
    /// pause. GamepadUpdate tests for not-equal instead, so there 2 marks the controller disabled.
    /// </summary>
    public static readonly uint UNITY_TRUE = 1;
    /// <summary>
    /// Sentinel player id. The pause, resume, quit, start-prompt, race-score, rank and rumble
    /// handlers apply such an event to every gamepad. The battle-score handler instead routes it to
    /// the killer's gamepad. Handlers without this check use the id directly as a dictionary key.
    /// </summary>
    private static readonly uint SEND_TO_ALL = 250; // must match ABCGameStateInterface.h
    private static System.WeakReference mWeakSelf;  // We need to have a way to
                                                    // safely refer back to
                                                    // DataPushBack as a static,
                                                    // but in the actual object
                                                    // that we created.  Since
                                                    // there is only one of these
                                                    // objects per game session,
                                                    // then this works.

    // Any time the native library sends energy info, it will arrive through this
    // delegate

    private delegate void EnergyCallback(uint playerId, float energyPercent, float velocityRatePercentPerSeconds, uint isReceivingDamage);
    /// <summary>
    /// Each setter hands a managed delegate to native code; the constructor keeps them in
    /// mNativeCallbacks so that the garbage collector leaves them while native code may call them.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetEnergyCallback(EnergyCallback callback);
    /// <summary>
    /// Static, so the kept delegates do not depend on any one receiver staying reachable. The
    /// constructor clears the list before registering, so afterwards it holds only the 23 delegates
    /// created by the latest construction.
    /// </summary>
    private static readonly List<System.Delegate> mNativeCallbacks = new List<System.Delegate>();
    /// <summary>
    /// Adds the delegate to mNativeCallbacks and returns that same instance, so keeping and
    /// registering happen in one expression. The native setter must receive the very object that
    /// was kept; a second new delegate would be a different instance that nothing roots.
    /// </summary>
    private static T Keep<T>(T callback) where T : System.Delegate { mNativeCallbacks.Add(callback); return callback; }

    /// <summary>
    /// Per the handler's log text, opponentId disabled playerId using itemTypeId, and duration is
    /// in seconds.
    /// </summary>
    private delegate void DisabledCallback(uint playerId, uint opponentId, uint itemTypeId, float duration);
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetDisabledCallback(DisabledCallback callback);

    [DllImport("rushhour")]
    private static extern void NativeGamepadSetItemListCallback(ItemListCallback callback);
    /// <summary>
    /// SizeParamIndex counts parameters from zero, so 2 names weaponSize and 4 names supportSize.
    /// The marshaller builds each managed array with that many elements. Moving a parameter means
    /// renumbering these indices.
    /// </summary>
    private delegate void ItemListCallback(uint playerId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] uint[] weapons, uint weaponSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] uint[] support, uint supportSize);
    /// <summary>
    /// ItemUpdate, BayUpdate and GamepadUpdate are registered through one native setter, in the
    /// item, bay, gamepad order of its signature.
    /// </summary>
    private delegate void ItemUpdateCallback(uint playerId, uint bayType, uint itemType, ItemActionState itemState);
    private delegate void BayUpdateCallback(uint playerId, uint bayType, BayActionState bayState);
    private delegate void GamepadUpdateCallback(uint playerId, uint enabled);
    /// <summary>
    /// The argument order here must line up with the native setter, because the three delegate
    /// types differ only in their parameters.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetItemUpdateCallback(ItemUpdateCallback itemUpdateCallback, BayUpdateCallback bayUpdateCallback, GamepadUpdateCallback gamepadUpdateCallback);

    private delegate void ThrottleEnabledCallback(uint playerId, uint enabled);
    private delegate void ThrottleValueChangedCallback(uint playerId, float value);
    /// <summary>
    /// Carries no player id, so its handler updates every gamepad at once, and the lobby as well.
    /// </summary>
    private delegate void GameEndStateCallback(GameEndState gameEndState);
    /// <summary>
    /// This one setter carries both throttle handlers and the game-end handler.
    /// </summary>
    [DllImport("rushhour")]
	private static extern void NativeGamepadSetThrottleCallback(ThrottleEnabledCallback throttleEnabledCallback, ThrottleValueChangedCallback throttleValueChangedCallback, GameEndStateCallback gameEndStateCallback);

    /// <summary>
    /// Both flags are compared against UNITY_TRUE by their handlers.
    /// </summary>
    private delegate void VehicleDelocalizedCallback(uint playerId, uint delocalized);
    private delegate void VehicleBatteryLowCallback(uint playerId, uint isBatteryLow);
    /// <summary>
    /// Registers the delocalized handler first, then the battery handler.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetVehicleStateCallback(VehicleDelocalizedCallback vehicleDelocalizedCallback, VehicleBatteryLowCallback vehicleBatteryLowCallback);

    // Game data callbacks
    private delegate void GamePauseCallback(uint playerId, uint ownerId, uint originatorId, uint canResume, GamePauseState state);
    [DllImport("rushhour")]
	private static extern void NativeGamepadSetGamePauseCallback(GamePauseCallback callback);

    private delegate void GameResumeCallback(uint playerId);
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetGameResumeCallback(GameResumeCallback callback);

    private delegate void GameQuitCallback(uint playerId);
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetGameQuitCallback(GameQuitCallback callback);

    private delegate void PromptUserStartGameCallback(uint playerId);
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetPromptUserStartGameCallback(PromptUserStartGameCallback callback);

    /// <summary>
    /// Battle updates carry killer and victim ids. Race updates carry only a lap number, which
    /// their handler stores in the same score field.
    /// </summary>
    private delegate void BattleScoreUpdateCallback(uint playerId, uint killerId, uint killedId, uint score);
    private delegate void RaceScoreUpdateCallback(uint playerId, uint lap);
    /// <summary>
    /// Battle and race score handlers are registered together, battle first.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetScoreUpdateCallback(BattleScoreUpdateCallback battleScoreUpdateCallback, RaceScoreUpdateCallback raceScoreUpdateCallback);

    private delegate void RankUpdateCallback(uint playerId, uint rank);
    /// <summary>
    /// The handler copies finalRank into the same rank field that RankUpdate writes.
    /// </summary>
    private delegate void GoalCompletedCallback(uint playerId, uint finalRank, float displayValue);
    [DllImport("rushhour")]
    private static extern void NativeGamepadSetRankUpdateCallback(RankUpdateCallback rankUpdateCallback, GoalCompletedCallback goalCompletedCallback);

    /// <summary>
    /// Takes no arguments; its handler always notifies every gamepad.
    /// </summary>
    private delegate void DemoFinishedCallback();
    [DllImport("rushhour")]
    private static extern void NativeGamePadSetDemoFinishedCallback(DemoFinishedCallback demoFinishedCallback);

    /// <summary>
    /// No player id here either; the overlay state is copied to every gamepad.
    /// </summary>
    private delegate void TutorialOverlayCallback(TutorialOverlayState state);
    [DllImport("rushhour")]
    private static extern void NativeGamePadSetTutorialOverlayCallback(TutorialOverlayCallback tutorialOverlayCallback);

    private delegate void RumbleCallback(uint playerId);
    [DllImport("rushhour")]
    private static extern void NativeGamePadRumbleCallback(RumbleCallback rumbleCallback);

    /// <summary>
    /// SizeParamIndex values are zero-based positions in this list. medalSize is parameter 13 and
    /// sizes both medalIds and medalCount, and achievementSize is 15. bountySize is 18 for
    /// bountyIds and bountyValues, starSize is 21 for starCommanderIds and starTypes, and
    /// unlocksSize is 23. Paired arrays therefore always arrive with the same length. Any change to
    /// this list must renumber the indices both here and on ResultData.
    /// </summary>
    private delegate void ResultCallback(uint playerId, float damageDealt, float damageReceived, uint deaths, uint kills, uint points,
        uint rank, float distanceTraveled, float totalTimeInMatch, uint laps, uint starPoints,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 13)] uint[] medalIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 13)] uint[] medalCount, uint medalSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 15)] ushort[] achievements, uint achievementSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] uint[] bountyIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] uint[] bountyValues, uint bountySize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 21)] uint[] starCommanderIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 21)] uint[] starTypes, uint starSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 23)] uint[] commanderUnlocks, uint unlocksSize);

    [DllImport("rushhour")]
    private static extern void NativeGamepadSetResultCallback(ResultCallback callback);

    /// <summary>
    /// Drops every native registration in one call; only the finalizer calls it.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void NativeGamepadRemoveAllDelegates();

    /// <summary>
    /// The dictionary should already hold every player id the native side will report. The handlers
    /// look up ids but never create entries.
    /// </summary>
    public GamepadDataReceiver(Dictionary<uint, GamepadData> gamepads)
    {
        mGamepads = gamepads;
        // Set before any native setter runs, so a handler finds a live receiver from the first
        // registration on. A later construction replaces this with the newer receiver.
        mWeakSelf = new System.WeakReference(this);
        // Releases the delegates kept for any earlier receiver, so the list holds only the set
        // created below.
        mNativeCallbacks.Clear();

        // Link state dependent callbacks
        NativeGamepadSetEnergyCallback(Keep(new EnergyCallback(SetEnergy)));
        NativeGamepadSetDisabledCallback(Keep(new DisabledCallback(SetDisabled)));
        NativeGamepadSetItemListCallback(Keep(new ItemListCallback(SetItemList)));
        // Three handlers go through one setter, so all three are kept individually before the
        // call.
        NativeGamepadSetItemUpdateCallback(Keep(new ItemUpdateCallback(ItemUpdate)), Keep(new BayUpdateCallback(BayUpdate)), Keep(new GamepadUpdateCallback(GamepadUpdate)));
        // The game-end handler rides on the throttle setter, in the third position.
        NativeGamepadSetThrottleCallback(Keep(new ThrottleEnabledCallback(ThrottleEnabled)), Keep(new ThrottleValueChangedCallback(ThrottleChanged)), Keep(new GameEndStateCallback(GameEndStateChanged)));
        NativeGamepadSetVehicleStateCallback(Keep(new VehicleDelocalizedCallback(VehicleDelocalized)), Keep(new VehicleBatteryLowCallback(VehicleBatteryLow)));

        // Link game event callbacks
        NativeGamepadSetGamePauseCallback(Keep(new GamePauseCallback(GamePause)));
        NativeGamepadSetGameResumeCallback(Keep(new GameResumeCallback(GameResume)));
        NativeGamepadSetGameQuitCallback(Keep(new GameQuitCallback(GameQuit)));
        NativeGamepadSetPromptUserStartGameCallback(Keep(new PromptUserStartGameCallback(PromptUserStartGame)));
        NativeGamepadSetScoreUpdateCallback(Keep(new BattleScoreUpdateCallback(BattleScoreUpdate)), Keep(new RaceScoreUpdateCallback(RaceScoreUpdate)));
        NativeGamepadSetRankUpdateCallback(Keep(new RankUpdateCallback(RankUpdate)), Keep(new GoalCompletedCallback(GoalCompletedUpdate)));
        // The results handler takes arrays whose lengths come from the size parameters described
        // on ResultCallback.
        NativeGamepadSetResultCallback(Keep(new ResultCallback(ResultData)));
        NativeGamePadSetDemoFinishedCallback(Keep(new DemoFinishedCallback(DemoFinished)));
        NativeGamePadSetTutorialOverlayCallback(Keep(new TutorialOverlayCallback(TutorialOverlay)));
        NativeGamePadRumbleCallback(Keep(new RumbleCallback(Rumble)));

        GameItem.GetGameItemDict();
    }

    /// <summary>
    /// This runs only once the receiver has been collected, so native callbacks may still arrive
    /// until then. They are ignored because the weak reference is dead. An older receiver collected
    /// while a newer one is alive leaves the native callbacks, which are the newer one's now.
    /// </summary>
    ~GamepadDataReceiver()
    {
        // Finalizers run on the runtime's finalizer thread, so this log and the native call below
        // happen there rather than on Unity's main thread.
        DAS.Info("GamepadDataReceiver", "Destructor called");
        // The static reference is tested here, not this instance, so the outcome depends on
        // whichever receiver was constructed last.
        if (!mWeakSelf.IsAlive)
        {
            NativeGamepadRemoveAllDelegates();
        }
    }

    // Handle callbacks

    [AOT.MonoPInvokeCallback(typeof(EnergyCallback))]
    private static void SetEnergy(uint playerId, float energyPercent, float velocityRatePercentPerSeconds, uint isReceivingDamage)
    {
        // Every handler opens with this check. When no receiver is alive the event is dropped, and
        // apart from GameEndStateChanged and the log in ResultData nothing is recorded.
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "EnergyCallback " + energyPercent + " " + velocityRatePercentPerSeconds + " " + isReceivingDamage);

            // Target is read after IsAlive and cast back to reach the private dictionary. The
            // handlers are static because native code calls them through MonoPInvokeCallback.
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            gamepad.mEnergy.Percent = energyPercent;
            gamepad.mEnergy.VelocityRatePercentPerSeconds = velocityRatePercentPerSeconds;
            // For example, 1 gives true and 0 gives false.
            gamepad.mEnergy.IsReceivingDamage = (isReceivingDamage == UNITY_TRUE);

            // Fields are written before the event fires, so listeners reading the gamepad see the
            // new energy values.
            gamepad.ReceiveEnergyEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(DisabledCallback))]
    private static void SetDisabled(uint playerId, uint opponentId, uint itemTypeId, float duration)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "DisabledCallback  " + opponentId + " killed " + playerId + " with " + itemTypeId + "; will be disabled for seconds " + duration);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            gamepad.mDisabled.opponentId = opponentId;
            gamepad.mDisabled.itemTypeId = itemTypeId;
            gamepad.mDisabled.duration = duration;

            // The three disabled fields are all set before the event, so listeners get a
            // consistent set.
            gamepad.ReceiveDisabledEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(ItemListCallback))]
    private static void SetItemList(uint playerId, uint[] weapons, uint weaponSize, uint[] support, uint supportSize)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "ItemListCallback got weapons " + weaponSize + " got support items " + supportSize + " for player " + playerId);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Both bays are reset before one item-list event fires, so listeners never see one bay
            // new and the other stale.
            gamepad.mAttackBay.Reset(GameItem.GetItems(weapons, weaponSize));
            gamepad.mSupportBay.Reset(GameItem.GetItems(support, supportSize));

            gamepad.ReceiveItemListEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(ItemUpdateCallback))]
    private static void ItemUpdate(uint playerId, uint bayType, uint itemType, ItemActionState itemState)
    {
        if(mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "ItemUpdateCallback bay " + bayType + " item " + itemType + " state " + itemState);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Only the bay chosen by bayType changes. Its bay state stays whatever BayUpdate last
            // wrote.
            GamepadBay bay = gamepad.GetBay(bayType);
            bay.mItemState = itemState;

            gamepad.ReceiveItemUpdateEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(BayUpdateCallback))]
    private static void BayUpdate(uint playerId, uint bayType, BayActionState bayState)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "BayUpdateCallback bay " + bayType + " state " + bayState);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            GamepadBay bay = gamepad.GetBay(bayType);
            // Mirrors ItemUpdate. Only the bay state changes, and the item state is left as
            // ItemUpdate last set it.
            bay.mBayState = bayState;

            gamepad.ReceiveBayUpdateEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GamepadUpdateCallback))]
    private static void GamepadUpdate(uint playerId, uint enabled)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GamepadUpdateCallback enabled " + enabled);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // The controller is disabled when the native side reports it not enabled.
            gamepad.mIsControllerDisabled = (enabled != UNITY_TRUE);

            // Fired after the flag is set, so the event's listeners see the new controller state.
            gamepad.ReceiveGamePadUpdateEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GameEndStateCallback))]
    private static void GameEndStateChanged(GameEndState gameEndState)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GameEndStateCallback " + gameEndState);
            var self = (GamepadDataReceiver)mWeakSelf.Target;
            // The same end state is written to each gamepad, and each gamepad raises its own
            // event.
            foreach (var gamepad in self.mGamepads.Values)
            {
                gamepad.mGameEndState = gameEndState;
                gamepad.ReceiveGameEndEvent();
            }
        }

        // This runs even when the receiver is gone, so the lobby, while there is one, still records
        // how the game ended.
        GameLobbyData currentLobby = GameServiceDataReceiver.CurrentLobbyData;
        if (currentLobby != null)
        {
            currentLobby.GameEndState = gameEndState;
        }
    }

    [AOT.MonoPInvokeCallback(typeof(ThrottleEnabledCallback))]
    private static void ThrottleEnabled(uint playerId, uint enabled)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "ThrottleEnabledCallback enabled " + enabled);

            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // For example, enabled 1 turns the throttle on and 0 turns it off.
            gamepad.mThrottleEnabled = (enabled == GamepadDataReceiver.UNITY_TRUE);

            gamepad.ReceiveThrottleEnabledEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(ThrottleValueChangedCallback))]
    private static void ThrottleChanged(uint playerId, float value)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "ThrottleValueChangedCallback value " + value);

            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Stored as received; this handler does no clamping or scaling.
            gamepad.mThrottle = value;

            gamepad.ReceiveThrottleEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(VehicleDelocalizedCallback))]
    private static void VehicleDelocalized(uint playerId, uint delocalized)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "VehicleDelocalizedCallback delocalized  playerid: " + playerId + " delocalized: " + delocalized);

            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Any report, true or false, clears the played-sound flag below, so a sound may play
            // again on every change.
            gamepad.mIsDelocalized = (delocalized == GamepadDataReceiver.UNITY_TRUE);
            //We need to replay the delocalized sound
            gamepad.mHasPlayedDelocalizedSound = false;

            // notify all gamepads
            foreach (var gp in self.mGamepads.Values)
            {
                // Only the reporting player's fields change, yet every gamepad raises the event. A
                // listener on another gamepad must read the reporting gamepad's state to learn who
                // changed.
                gp.ReceiveDelocalizedEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(VehicleBatteryLowCallback))]
    private static void VehicleBatteryLow(uint playerId, uint isBatteryLow)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "VehicleBatteryLowCallback isBatteryLow " + isBatteryLow);

            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Like the delocalized handler: only this player's flags change, and every gamepad is
            // notified below.
            gamepad.mIsBatteryLow = (isBatteryLow == GamepadDataReceiver.UNITY_TRUE);
            // we need to replay the low battery sound
            gamepad.mHasPlayedLowBatterySound = false;

            // notify all gamepads
            foreach (var gp in self.mGamepads.Values)
            {
                gp.ReceiveLowBatteryEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GamePauseCallback))]
    private static void GamePause(uint playerId, uint ownerId, uint originatorId, uint canResume, GamePauseState state)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GamePauseCallback");
            GamepadDataReceiver self = (GamepadDataReceiver) mWeakSelf.Target;
            // For example, player id 250 writes the same four pause fields into every gamepad and
            // fires each one's event. Any other id updates and notifies just that gamepad.
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    gamepad.mPauseData.ownerId = ownerId;
                    gamepad.mPauseData.originatorId = originatorId;
                    // Example: canResume 1 stores true, and any other value stores false.
                    gamepad.mPauseData.canResume = (canResume == UNITY_TRUE);
                    gamepad.mPauseData.pauseState = state;
                    gamepad.ReceiveGamePauseEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.mPauseData.ownerId = ownerId;
                gamepad.mPauseData.originatorId = originatorId;
                gamepad.mPauseData.canResume = (canResume == UNITY_TRUE);
                gamepad.mPauseData.pauseState = state;
                gamepad.ReceiveGamePauseEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GameResumeCallback))]
    private static void GameResume(uint playerId)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GameResumeCallback");
            GamepadDataReceiver self = (GamepadDataReceiver) mWeakSelf.Target;
            // Resume carries no data, so each branch only raises events.
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    gamepad.ReceiveGameResumeEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.ReceiveGameResumeEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GameQuitCallback))]
    private static void GameQuit(uint playerId)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GameQuitCallback");
            GamepadDataReceiver self = (GamepadDataReceiver) mWeakSelf.Target;
            // Same routing as resume: id 250 reaches every gamepad, and any other id reaches one.
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    gamepad.ReceiveGameQuitEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.ReceiveGameQuitEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(PromptUserStartGameCallback))]
    private static void PromptUserStartGame(uint playerId)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "PromptUserStartGameCallback");
            GamepadDataReceiver self = (GamepadDataReceiver) mWeakSelf.Target;
            // Same routing as resume and quit, with the start prompt event.
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    gamepad.ReceivePromptUserStartGameEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.ReceivePromptUserStartGameEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(BattleScoreUpdateCallback))]
    private static void BattleScoreUpdate(uint playerId, uint killerId, uint killedId, uint score)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "BattleScoreUpdateCallback Player id: " + playerId + " killerId: " + killerId + " killedId: " + killedId + " score: " + score);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            if (playerId == SEND_TO_ALL)
            {
                // every player gets this event in a battle, so send only the killer's gamepad
                GamepadData gamepad = self.mGamepads[killerId];
                // The cast needs the killer's mScoreData to be a BattleScoreData; any other score
                // type throws InvalidCastException.
                BattleScoreData battleScoreData = (BattleScoreData)gamepad.mScoreData;
                battleScoreData.killedId = killedId;
                // In this branch playerId equals SEND_TO_ALL, so the stored playerId is 250 rather
                // than a real player.
                battleScoreData.playerId = playerId;
                battleScoreData.killerId = killerId;
                battleScoreData.score = score;
                gamepad.ReceiveScoreUpdateEvent();
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                BattleScoreData battleScoreData = (BattleScoreData)gamepad.mScoreData;
                battleScoreData.killedId = killedId;
                battleScoreData.playerId = playerId;
                battleScoreData.killerId = killerId;
                battleScoreData.score = score;
                gamepad.ReceiveScoreUpdateEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(RaceScoreUpdateCallback))]
    private static void RaceScoreUpdate(uint playerId, uint lap)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "RaceScoreUpdateCallback Player id: " + playerId + " lap: " + lap);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    // As in the battle branch, the stored playerId is SEND_TO_ALL, and the lap
                    // goes into the score field.
                    gamepad.mScoreData.playerId = playerId;
                    gamepad.mScoreData.score = lap;
                    gamepad.ReceiveScoreUpdateEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                ScoreData scoreData = gamepad.mScoreData;
                scoreData.playerId = playerId;
                scoreData.score = lap;
                gamepad.ReceiveScoreUpdateEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(RankUpdateCallback))]
    private static void RankUpdate(uint playerId, uint rank)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "RankUpdateCallback Player id: " + playerId + " rank: " + rank);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    // Every gamepad gets the same rank value in the broadcast case.
                    gamepad.mRank = rank;
                    gamepad.ReceiveRankUpdateEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.mRank = rank;
                gamepad.ReceiveRankUpdateEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(GoalCompletedCallback))]
    private static void GoalCompletedUpdate(uint playerId, uint finalRank, float displayValue)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "GoalCompletedUpdate Player id: " + playerId + " rank: " + finalRank);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            GamepadData gamepad = self.mGamepads[playerId];
            // Final and live ranks share mRank, so after this event the gamepad reports the final
            // rank.
            gamepad.mRank = finalRank;
            gamepad.ReceiveGoalReachedUpdateEvent();
        }
    }

    [AOT.MonoPInvokeCallback(typeof(DemoFinishedCallback))]
    private static void DemoFinished()
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "DemoFinishedCallback");
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            foreach (var gamepad in self.mGamepads.Values)
            {
                // Notifies every gamepad; no state is written first.
                gamepad.ReceiveDemoFinishedEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(TutorialOverlayCallback))]
    private static void TutorialOverlay(TutorialOverlayState state)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "TutorialOverlayCallback State: " + state);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            foreach (var gamepad in self.mGamepads.Values)
            {
                // The overlay state is written before each gamepad's event, one gamepad at a time.
                gamepad.mTutorialOverlayState = state;
                gamepad.ReceiveTutorialOverlayEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(RumbleCallback))]
    private static void Rumble(uint playerId)
    {
        if (mWeakSelf.IsAlive)
        {
            DAS.Info("GamepadDataReceiver", "RumbleCallback playerId: " + playerId);
            GamepadDataReceiver self = (GamepadDataReceiver)mWeakSelf.Target;
            if (playerId == SEND_TO_ALL)
            {
                foreach (var gamepad in self.mGamepads.Values)
                {
                    // Rumble carries no data, so only the event is raised, for one gamepad or all.
                    gamepad.ReceiveRumbleEvent();
                }
            }
            else
            {
                GamepadData gamepad = self.mGamepads[playerId];
                gamepad.ReceiveRumbleEvent();
            }
        }
    }

    [AOT.MonoPInvokeCallback(typeof(ResultCallback))]
    private static void ResultData(uint playerId, float damageDealt, float damageReceived, uint deaths, uint kills,
        uint points, uint rank, float distanceTraveled, float totalTimeInMatch, uint laps, uint starPoints,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 13)] uint[] medalIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 13)] uint[] medalCount, uint medalSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 15)] ushort[] achievements, uint achievementSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] uint[] bountyIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] uint[] bountyValues, uint bountySize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 21)] uint[] starCommanderIds,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 21)] uint[] starTypes, uint starSize,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 23)] uint[] commanderUnlocks, uint unlocksSize)
    {
        // Logged before the lobby and alive checks, so it also appears for results that are
        // dropped.
        DAS.Info("GamepadDataReceiver", "Received Results Callback" + playerId);
        // make sure the lobby still exists and still has this player
        if (GameServiceDataReceiver.CurrentLobbyData == null || GameServiceDataReceiver.CurrentLobbyData.GamePlayers == null ||
            !GameServiceDataReceiver.CurrentLobbyData.GamePlayers.ContainsKey(playerId))
        {
            DAS.Info("GamepadDataReceiver", "Received Results Event, but either lobby is null or the player does not exist anymore, lets quit");
            // Returning here means no gamepad gets a results event, for example when the player
            // has left the lobby.
            return;
        }

        // The lobby check above runs first, so results are stored only when both the lobby player
        // and the receiver exist.
        if (mWeakSelf.IsAlive)
        {
            GamePlayerResultData result = new GamePlayerResultData();
            result.PlayerId = playerId;
            result.DamageDealt = damageDealt;
            result.DamageReceived = damageReceived;
            result.Deaths = deaths;
            result.Kills = kills;
            result.Points = points;
            result.Rank = rank;
            result.DistanceTraveled = distanceTraveled;
            result.TotalTimeInMatch = totalTimeInMatch;
            result.Laps = laps;
            result.StarPoints = starPoints;
            // The lookup cannot miss, because the check above confirmed the lobby holds this
            // player id.
            result.VehicleImage = GameServiceDataReceiver.CurrentLobbyData.GamePlayers[playerId].Vehicle.Image;
            result.Achievements = AchievementType.GetListFromArray(achievements, achievementSize);
            result.Medals = MedalType.GetListFromArrays(medalIds, medalCount, medalSize);
            result.Bounties = new List<BountyData>();
            // Each loop runs up to the count native code sent, and the paired arrays were
            // marshalled to that same length. For example, bountySize 2 yields two BountyData:
            // bountyIds[0] with bountyValues[0], and bountyIds[1] with bountyValues[1].
            for (int i = 0; i < bountySize; i++)
            {
                BountyData bounty = new BountyData();
                bounty.PlayerId = bountyIds[i];
                bounty.Value = bountyValues[i];
                result.Bounties.Add(bounty);
            }
            result.Stars = new List<CommanderStarData>();
            for (int i = 0; i < starSize; i++)
            {
                CommanderStarData star = new CommanderStarData();
                star.CommanderId = starCommanderIds[i];
                // A C# enum cast does not check its value, so a star type with no named member
                // still converts.
                star.StarType = (ECommanderStarType)starTypes[i];
                result.Stars.Add(star);
            }
            result.CommanderUnlocks = new List<uint>();
            for (int i = 0; i < unlocksSize; i++)
            {
                result.CommanderUnlocks.Add(commanderUnlocks[i]);
            }

            DAS.Info("GamepadDataReceiver", result.ToString());
            // Checked again right before the write. When the lobby is gone, the built result is
            // discarded and no results event fires.
            if (GameServiceDataReceiver.CurrentLobbyData == null)
            {
                DAS.Info("GamepadDataReceiver", "Game Lobby is null, must be force quit, can't assign results");
                return;
            }
            // The result is stored on the lobby player rather than the gamepad. Listeners notified
            // below must read it from the lobby.
            GameServiceDataReceiver.CurrentLobbyData.GamePlayers[playerId].Result = result;

            var self = (GamepadDataReceiver)mWeakSelf.Target;
            foreach (var gamepad in self.mGamepads.Values)
            {
                // Every gamepad is told, not only the player whose result arrived, so each results
                // event means one more player's result is ready.
                gamepad.ReceiveResultsEvent();
            }
        }
    }
}
