/*
 * Receives lobby state from the native game service through registered callbacks and keeps it as
 * managed GameLobbyData, one per game id. Initialize registers the two callbacks. After that,
 * GameLobbyUpdate creates or refreshes a lobby and its player map, makes it the current lobby, and
 * raises events; GameLobbyEventUpdate records the last event on the current lobby. The lobby
 * dictionary, CurrentLobbyData and CurrentCommanderData are shared static state: the removal
 * methods clear them together, and RemoveAllLobbies also clears the player service data and the
 * native lobbies. UpdateCommanderGameData fills CurrentCommanderData separately by pulling data
 * from native code.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using Cyvavio.Models;

static class GameServiceDataReceiver
{
    private const string _TAG = "GameServiceDataReceiver";

    /// <summary>
    /// Raised after each lobby update, once CurrentLobbyData points at the updated lobby.
    /// </summary>
    public static event Action OnGameLobbyDataUpdated;
	public static event Action OnGameLobbyEventReceived;
	/// <summary>
	/// Raised while a lobby update is still being applied, before its players are refreshed and
	/// before it becomes CurrentLobbyData.
	/// </summary>
	public static event Action OnLobbyFailedEvent;
	
	/// <summary>
	/// Native code passes booleans as uint; only exactly 1 reads as true, so any other value,
	/// including other nonzero ones, reads as false.
	/// </summary>
	public static readonly uint UNITY_TRUE = 1;
	public static readonly uint UNITY_FALSE = 0;
    /// <summary>
    /// Lobbies keyed by native game id; an entry is created the first time an update arrives for
    /// that id.
    /// </summary>
    static Dictionary<ulong, GameLobbyData> GameLobbyDict = new Dictionary<ulong, GameLobbyData>();
	/// <summary>
	/// Set to whichever lobby received the latest update, so an update for any game id makes that
	/// lobby current.
	/// </summary>
	public static GameLobbyData CurrentLobbyData { get; private set; }
	public static List<CommanderGameData> CurrentCommanderData { get; private set; }
	
	/// <summary>
	/// Registers the managed update and event callbacks with the native game service.
	/// </summary>
	[DllImport("rushhour", EntryPoint = "NativeGameServiceSetUpdateCallback")]
	private static extern void NativeGameServiceSetUpdateCallback(GameLobbyUpdateCallback callback, GameLobbyEventCallback eventUpdate);
	/// <summary>
	/// Fills the three parallel buffers, up to outBufferCapacity entries, and returns how many
	/// entries it wrote.
	/// </summary>
	[DllImport("rushhour", EntryPoint = "NativeMetaGameCommanderGetIdsAndDynamicDataForLocalPlayer")]
	private static extern uint NativeMetaGameCommanderGetIdsAndDynamicDataForLocalPlayer(uint gameDefinitionId, [Out] uint[] outCommanderIdsBuffer, [Out] uint[] outIsUnlockedBuffer, [Out] ECommanderStarType[] outStarTypeBuffer, uint outBufferCapacity);
	
	static GameServiceDataReceiver()
	{
		CurrentCommanderData = new List<CommanderGameData>();
	}
	
    // Kept in fields so the delegates the native side holds as callbacks stay alive.
    private static readonly GameLobbyUpdateCallback GameLobbyUpdateDelegate = GameLobbyUpdate;
    private static readonly GameLobbyEventCallback GameLobbyEventDelegate = GameLobbyEventUpdate;

    /// <summary>
    /// Must run before the native side can deliver lobby data; until then no lobby is created or
    /// updated.
    /// </summary>
    public static void Initialize()
    {
        NativeGameServiceSetUpdateCallback(GameLobbyUpdateDelegate, GameLobbyEventDelegate);
    }
	
	delegate void GameLobbyEventCallback(GameServiceEventType eventType);
	/// <summary>
	/// Events that arrive while there is no current lobby are only logged; they are neither stored
	/// nor raised.
	/// </summary>
	private static void GameLobbyEventUpdate(GameServiceEventType eventType)
	{
        DAS.Info(_TAG, "received event " + eventType);
		if(CurrentLobbyData != null)
		{
			CurrentLobbyData.LastEventReceived = eventType;
			if(OnGameLobbyEventReceived != null)
			{
				OnGameLobbyEventReceived();
			}

		}
	}
	
    /// <summary>
    /// SizeParamIndex = 0 tells the marshaller that every array holds size elements, one per player
    /// at the same index.
    /// </summary>
    delegate void GameLobbyUpdateCallback(uint size, ulong gameId, GameLobbyState state, HostPreGameLobbyState hostState, GameLobbyFailedReason failedReason, uint gameDefinitionId, uint valueToReach, uint isLocalGame, uint teamSelectionEnabled,
	                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ulong[] vehicleConnectionUUID, 
	                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] connectionState,
	                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] batteryState,
	                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] gamePlayerId,
		                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] uint[] clientLobbyStates,
		                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] teamId);
    /// <summary>
    /// Updates the lobby in place: it overwrites the scalar fields, drops players missing from this
    /// update, then creates or refreshes each incoming player by index.
    /// </summary>
    private static void GameLobbyUpdate(uint size, ulong gameId, GameLobbyState state, HostPreGameLobbyState hostState, GameLobbyFailedReason failedReason, uint gameDefinitionId, uint valueToReach, uint isLocalGame, uint teamSelectionEnabled,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ulong[] vehicleConnectionUUID,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] connectionState,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] batteryState,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] gamePlayerId,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] uint[] clientLobbyStates,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] teamId)
    {
        GameLobbyData gameLobbyData;
        if (!GameLobbyDict.ContainsKey(gameId))
        {
            gameLobbyData = new GameLobbyData();
            GameLobbyDict.Add(gameId, gameLobbyData);
        }
        else
        {
            gameLobbyData = GameLobbyDict[gameId];
        }
        gameLobbyData.GameId = gameId;
        gameLobbyData.State = state;
        gameLobbyData.HostState = hostState;
        gameLobbyData.FailedReason = failedReason;
        gameLobbyData.GameDefinitionId = gameDefinitionId;
        gameLobbyData.ValueToReach = valueToReach;
        // Booleans arrive as uint and are converted with the UNITY_TRUE rule.
        gameLobbyData.IsLocalGame = isLocalGame == UNITY_TRUE;
        gameLobbyData.IsTeamSelectionEnabled = teamSelectionEnabled == UNITY_TRUE;
		// At this point CurrentLobbyData has not yet been switched, so handlers still see the
		// lobby that was current before this update.
		if(gameLobbyData.State == GameLobbyState.GameLobbyStateFailed)
		{
			if(OnLobbyFailedEvent != null)
			{
				OnLobbyFailedEvent();
			}
		}
		// Removal runs before the refresh loop, so a player absent from this update disappears
		// even if the same lobby object is kept.
		List<byte> incomingPlayerIds = new List<byte>(gamePlayerId);
		List<byte> keysToDelete = new List<byte>();
		foreach(byte playerId in gameLobbyData.GamePlayers.Keys)
		{
			if(!incomingPlayerIds.Contains(playerId))
			{
				keysToDelete.Add(playerId);
			}
		}
		foreach(byte playerId in keysToDelete)
		{
			gameLobbyData.GamePlayers.Remove(playerId);
		}
        // Index i points at the same player in all six arrays; existing GamePlayerData objects are
        // reused so references held elsewhere stay current.
        for (uint i = 0; i < size; i++)
        {
            GamePlayerData gamePlayerData;
            if (gameLobbyData.GamePlayers.ContainsKey(gamePlayerId[i]))
            {
                gamePlayerData = gameLobbyData.GamePlayers[gamePlayerId[i]];
            }
            else
            {
                gamePlayerData = new GamePlayerData();
                gameLobbyData.GamePlayers.Add(gamePlayerId[i], gamePlayerData);
            }
			
            gamePlayerData.VehicleConnectionUUID = vehicleConnectionUUID[i];
            gamePlayerData.ConnectionState = (Cyvavio.ConnectionState)connectionState[i];
			gamePlayerData.BatteryState = (Cyvavio.BatteryState)batteryState[i];
            gamePlayerData.GamePlayerId = gamePlayerId[i];
            // The vehicle is looked up again on every update from the UUID, then receives this
            // player's connection and battery state.
            gamePlayerData.Vehicle = Vehicle.VehicleForUuId(gamePlayerData.VehicleConnectionUUID);
            gamePlayerData.ClientLobbyState = ((ClientLobbyState)clientLobbyStates[i]);
			gamePlayerData.PlayerTeam = Team.GetTeam(teamId[i]);
            gamePlayerData.Vehicle.SetConnectionState(gamePlayerData.ConnectionState);
			gamePlayerData.Vehicle.BatteryState = gamePlayerData.BatteryState;
			// LocalPlayer is set only when the incoming id matches the local player id; otherwise
			// it keeps its earlier value.
			if(gamePlayerData.GamePlayerId == PlayerServiceDataReceiver.MyPlayerId)
            {
                gameLobbyData.LocalPlayer = gamePlayerData;
            }
        }
        CurrentLobbyData = gameLobbyData;
        if (OnGameLobbyDataUpdated != null)
        {
            OnGameLobbyDataUpdated();
        }
		DAS.Info(_TAG, gameLobbyData.ToString());
    }
	
	/// <summary>
	/// Removes every subscriber of OnGameLobbyDataUpdated; the other two events keep theirs.
	/// </summary>
	public static void ClearLobbyDataUpdatedEventCallbacks()
	{
		OnGameLobbyDataUpdated = null;
	}

    /// <summary>
    /// When the removed lobby is the current one, the current lobby and the commander data are both
    /// cleared.
    /// </summary>
    private static void RemoveLobby(ulong gameId)
    {
        if (GameLobbyDict.ContainsKey(gameId))
        {
            if (CurrentLobbyData.GameId == gameId)
            {
                CurrentLobbyData = null;
				CurrentCommanderData.Clear();
            }
            GameLobbyDict.Remove(gameId);
        }
    }
    /// <summary>
    /// Clears the current lobby and the commander data even when that lobby's id is not in the
    /// dictionary.
    /// </summary>
    private static void RemoveCurrentLobby()
    {
        if (CurrentLobbyData != null)
        {
            RemoveLobby(CurrentLobbyData.GameId);
            CurrentLobbyData = null;
            CurrentCommanderData.Clear();
        }
    }
	/// <summary>
	/// Clears all managed lobby state first, then player service data, then asks native code to
	/// drop its lobbies.
	/// </summary>
	public static void RemoveAllLobbies()
	{
        if (GameLobbyDict == null)
        {
            return;
        }
        if(CurrentLobbyData != null)
		{
			ulong currentGameId = CurrentLobbyData.GameId;
			foreach(ulong gameId in GameLobbyDict.Keys)
			{
                if (currentGameId == gameId)
                {
                    CurrentLobbyData = null;
                }
			}
		}
        GameLobbyDict.Clear();
        CurrentLobbyData = null;
        CurrentCommanderData.Clear();
        PlayerServiceDataReceiver.ClearAll();
        GameServiceDataSender.ClearAllLobbies();
    }
	
	/// <summary>
	/// Buffers are sized to the number of known commander types, and that size is passed as the
	/// capacity. Example: with 8 types, if native writes 5 entries, CurrentCommanderData ends up
	/// with those 5.
	/// </summary>
	public static void UpdateCommanderGameData(uint gameDefinitionId)
	{
		uint size = (uint)CommanderType.GetCommanderTypes().Count;
		uint[] outCommanderIdsBuffer = new uint[size];
		uint[] outIsUnlockedBuffer = new uint[size];
		ECommanderStarType[] outStarTypeBuffer = new ECommanderStarType[size];
		uint outSize = NativeMetaGameCommanderGetIdsAndDynamicDataForLocalPlayer(gameDefinitionId, outCommanderIdsBuffer, outIsUnlockedBuffer, outStarTypeBuffer, size);
		
		// The list is replaced rather than merged, so commanders not returned by this call are
		// dropped.
		CurrentCommanderData.Clear();
		for(uint commanderIndex = 0; commanderIndex < outSize; commanderIndex++)
		{
			// The unlock flag arrives as uint and is converted with the UNITY_TRUE rule.
			CommanderGameData data = new CommanderGameData(outCommanderIdsBuffer[commanderIndex], outIsUnlockedBuffer[commanderIndex] == UNITY_TRUE, outStarTypeBuffer[commanderIndex]);
			CurrentCommanderData.Add(data);
		}
		
	}
}
