/*
 * Declares shared enums for client and host lobby flow, scenes, steering, item and bay actions and
 * UI mode. The Cyvavio namespace adds byte-sized connection, battery, proximity and firmware
 * types, which AdvertisementData gathers into one record. Their integer values matter only where
 * they are set explicitly or tied to another enum.
 */
using UnityEngine;
using System;
using Cyvavio;

public enum ClientLobbyState
{
    ClientLobbyStateNone,
    ClientLobbyStatePreLobby,
    ClientLobbyStateInLobby,       // Client is connected to a host's lobby (ie. AI host, remote host)
    ClientLobbyStateGameReady,     // Host indicates the game is ready to start (ie. AI host, remote host)
                                   // This state is also when remote clients are in the initilaizing phase of a game. 
    ClientLobbyStateInGame,        // Client/Host are in the game
}

public enum Scene
{
    HomeScene,
    GameTypeSelectScene,
    CarSelectScene,
    CarConnectingScene,
    PreGameLobbyScene,
    AiScene,
    GamePadInputScene,
    ResultsScreenScene,
    HostSetupScene,
    JoinWaitScene,
    HostSettingsScene,
    ErrorScene,
    TutorialSkipScene,
    AiConnectingScene,
    CommanderCarSelectAnimationScene,
    CommanderDetailScene,
    CommanderSelectScene,
}

public enum HostPreGameLobbyState
{
    HostPreGameLobbyStateNone,
    HostPreGameLobbyStatePlayerSelection,
    HostPreGameLobbyStateGameSelection,
    HostPreGameLobbyStateInLobby,
    HostPreGameLobbyStateWaitReady,
    HostPreGameLobbyStateGameReady,
    HostPreGameLobbyStateInGame,
}

public enum SteeringDecision

{
    /// <summary>
    /// The three values are -1, 0 and 1, so an int cast gives a direction sign: left is negative,
    /// right is positive and stop is zero.
    /// </summary>
    SteeringDecisionLeft = -1,
    SteeringDecisionStop = 0,
    SteeringDecisionRight = 1
}

#region Action State
/// <summary>
/// With no explicit values, Ready is 0, so it is also the default of an unset field.
/// </summary>
public enum ItemActionState
{ 
	ItemActionStateReady,
	ItemActionStateInUse,
	ItemActionStateNotUsable,
    ItemActionStateCharging,
    ItemActionStateCoolingDown
}

public enum BayActionState
{
	BayActionStateReady,
	BayActionStateDisabled
	
}
#endregion

public enum BayAction
{
	BayActionItemStart,
	BayActionItemStop,
	BayActionSwitchItemRight,
	BayActionSwitchItemLeft,

}

public enum UIState
{
    UIStateMenu,
    UIStateGame,
    UIStateGarage,
    UIStateProfile,
    UIStateGuide,
    UIStateTutorial
}

namespace Cyvavio
{
    /// <summary>
    /// Each value is cast from ConnectionState, which counts from Unavailable = 0, so Disconnected
    /// is 1 and Connected is 3. Casting either way between the two enums keeps the meaning, while
    /// ConnectionState's values 0 and 2 have no name here.
    /// </summary>
    public enum DesiredConnectionState : byte
    {
        Disconnected = (byte)ConnectionState.Disconnected,
        Connected = (byte)ConnectionState.Connected
    }

    public enum OperationStatus : byte
    {
        Success = 0,
        Failure = 1
    }

    public enum ParentMergeType : int
    {
        One = 0,
        All = 1
    }

    public enum ConnectionState : byte
    {
        Unavailable,
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Flags combine bitwise, so Low | OnCharger is 5. Normal is 0, the state with no bit set, so
    /// it cannot be tested as a bit of its own.
    /// </summary>
    [Flags]
    public enum BatteryState : byte
    {
        Normal = 0,
        Low = 1 << 0,
        Full = 1 << 1,
        OnCharger = 1 << 2
    }

    public enum Proximity : byte
    {
        Unknown,
        Close
    }

    public enum UpdateType : byte
    {
        Appeared,
        Disappeared
    }

    public enum CategoryUpgradeTransactionType : byte
    {
        Purchase,
        Sale
    }

    public enum FirmwareUpdateStatus : byte 
    {
        Success,
        InProgress,
        ErrorTimeout,
        ErrorDisconnect,
        ErrorBootloaderVersion,
        ErrorMigration
    }


    public struct AdvertisementData
    {
        public byte CacheId;
        public ConnectionState ConnectionState;
        public BatteryState BatteryState;
        public Proximity Proximity;
        public int RSSI;
        public ushort FirmwareVersion;
        public ushort Bounty;
        public uint UpgradesAndItems;

        /// <summary>
        /// When marshalled, UTF8Name is a fixed 12-byte array stored inline in the struct rather
        /// than as a reference.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=12)]
        public byte[] UTF8Name;
    };

}
