using UnityEngine;

/// <summary>
/// Implicit values from 0; the order ties each sound to its index.
/// </summary>
public enum AudioSimpleSounds
{
	AudioSimpleSoundsUiMenuClick,
	AudioSimpleSoundsUiMenuBack,
	AudioSimpleSoundsUiMenuTransition,
	AudioSimpleSoundsUiNotificationGeneralPositive,
	AudioSimpleSoundsUiNotificationConnection,
	AudioSimpleSoundsUiItemMountSecondary,
	AudioSimpleSoundsUiItemMountSecondaryRemove,
	AudioSimpleSoundsUiUpgrade,
	AudioSimpleSoundsUiUpgradeRemove,
	AudioSimpleSoundsCoraxUnlocked,
	AudioSimpleSoundsUiTrackStart,
	AudioSimpleSoundsVoNufDelocalized,
	AudioSimpleSoundsVoVehicleDelocalizedPlayer,
	AudioSimpleSoundsVoVehicleDelocalizedAi,
	AudioSimpleSoundsVoVehicleDelocalizedSecond,
	AudioSimpleSoundsVoVehicleLowBatteryPlayer,
	AudioSimpleSoundsVoVehicleLowBatteryAi,
	AudioSimpleSoundsUiTrackCrowdWin,
	AudioSimpleSoundsUiTrackCrowdLose,
	/// <summary>
	/// Equals the number of sounds, 19, and works as a count or array size.
	/// </summary>
	AudioSimpleSoundsLastValue
}
    
    
    
public enum GameServiceEventType
{
    GameServiceEventTypeNone,
    GameServiceEventTypeReceivedHostReadyForGameStart,
    GameServiceEventTypeReceivedHostBackToLobby,
}

public enum PlayerConnectionState
{
    PlayerConnectionStateAvailable,
    PlayerConnectionStateUnavailable,
    PlayerConnectionStateConnecting,
    PlayerConnectionStateConnected,
    PlayerConnectionStateDisconnected
}

public enum GamePauseState
{
    GamePauseStateNone,
	GamePauseStateUserRequested,
    GamePauseStateUserDisconnected,
    GamePauseStateVehicleDisconnected,
    GamePauseStateAIVehicleDisconnected,
	GamePauseStateUnrecognizedTrack,

}

/// <summary>
/// Only GameEndStateNormal is a regular finish; the other non-None values name an abnormal end.
/// </summary>
public enum GameEndState
{
    GameEndStateNone,
	GameEndStateCrashed,
    GameEndStateServerDisconnected,
    GameEndStateUserDisconnected,
    GameEndStateNotEnoughPlayers,
    GameEndStateNormal,
}

/// <summary>
/// Host and remotes step through Initializing, Running, Results, ReadyForDone and Done in this
/// order to stay in sync.
/// </summary>
public enum GameLobbyState
{
    GameLobbyStateNone,
    GameLobbyStateCollectingData,       // Collecting initial game data state.  Handles ui feedback if needed.
    GameLobbyStateFailed,               // Failed to collect data and launch a game
    // These next four states are used to keep synchronization between host and remotes with regards to lobby state transitions
    GameLobbyStateInitializing,         // Game is launching -> Remote and Host Ready to Launch Game
    GameLobbyStateRunning,              // Game is running   -> Remote and Host In Game
    GameLobbyStateResults,              // Game ended
    GameLobbyStateReadyForDone,         // Host signals results are done
    GameLobbyStateDone,                 // Results done and lobby cleared
}

public enum GamePlayerType
{
    GamePlayerTypeHost,
    GamePlayerTypeAi,
    GamePlayerTypeRemote,
}

/// <summary>
/// Meaningful only while the lobby is in GameLobbyStateFailed; otherwise it is None.
/// </summary>
public enum GameLobbyFailedReason
{
    GameLobbyFailedReasonNone,          // Not in failed state
    GameLobbyFailedReasonGameFailed,    // Game failed to launch -> vehicles couldn't join game for some reason
    GameLobbyFailedReasonHostDisconnected, // Host disconnected 
}

public enum ItemEquipState
{
	IES_CAN_EQUIP,
	IES_CAN_NOT_EQUIP,
	IES_LAST_EQUIPPED,
	IES_HARD_EQUIPPED,
	IES_EQUIPPED,
}

public enum ItemOwnershipState
{
    IOS_OWNED_BY_DEFAULT,
    IOS_HARD_EQUIPPED,
    IOS_NOT_ALLOWED,
    IOS_CAN_BE_PURCHASED,
    IOS_PURCHASED,
}

public enum UpgradeChoiceState
{
    UCS_INVALID,
    UCS_NOT_AVAILABLE_MAXED_CATEGORY,
    UCS_NOT_AVAILABLE_UPGRADE_COUNT,
    UCS_NOT_AVAILABLE_REQUIRES_PARENT,
    UCS_AVAILABLE,
    UCS_PURCHASED_SELLABLE,
    UCS_PURCHASED_NOT_SELLABLE,
    UCS_DEFAULT_NOT_SELLABLE,
    UCS_PURCHASED_BUT_NOT_AVAILABLE,
}


/// <summary>
/// NONE is pinned to 0, so a default value shows no overlay.
/// </summary>
public enum TutorialOverlayState
{
    TUT_OVERLAY_NONE=0,
    TUT_OVERLAY_THROTTLE_UP,
    TUT_OVERLAY_THROTTLE_DOWN,
    TUT_OVERLAY_TILT_LEFT,
    TUT_OVERLAY_TILT_RIGHT,
    /// <summary>
    /// Sentinel equal to the count of states including NONE, that is 5.
    /// </summary>
    TUT_OVERLAY_LAST_VALUE
}

public enum NavigatorType
{
	Local,
	Host,
	Remote,
	Tutorial
}
