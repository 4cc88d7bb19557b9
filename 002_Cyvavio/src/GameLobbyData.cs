using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lobby snapshot for one game id, overwritten in place by each native lobby update.
/// </summary>
public class GameLobbyData
{
	public ulong GameId;
	public GameLobbyState State;
	public HostPreGameLobbyState HostState;
	public GameLobbyFailedReason FailedReason;
	public uint GameDefinitionId;
	public uint ValueToReach;
	public bool IsLocalGame;
	public bool IsTeamSelectionEnabled;
	public GameEndState GameEndState;
	public GameServiceEventType LastEventReceived;
    public ulong LastAIVehicleUUID;
	
	/// <summary>
	/// Keyed by game player id; players missing from the latest update are removed, so entries
	/// never outlive the native list.
	/// </summary>
	public Dictionary<uint,GamePlayerData> GamePlayers;
    /// <summary>
    /// Points at the same object stored in GamePlayers, so changes through either are visible in
    /// both.
    /// </summary>
    public GamePlayerData LocalPlayer;        // Reference to the local player's gameplayerdata struct
	
	public GameLobbyData ()
	{
		GamePlayers = new Dictionary<uint, GamePlayerData>();
	}
	
	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("GameLobbyData ToString");
		sb.Append(" GameId: "+string.Format("0x{0:X}",GameId));
		sb.Append(" State: "+State);
		sb.Append(" HostState: "+ HostState);
		sb.Append(" FailedReason: "+ FailedReason);
		sb.Append(" GameDefinitionId: "+ GameDefinitionId);
		GameType gameType = GameType.GetGameType(GameDefinitionId);
		if(gameType == null)
		{
			sb.Append(" GameTypeName: "+"Not Set");
		}
		else
		{
			sb.Append(" GameTypeName: "+gameType.Name);
		}
		sb.Append(" ValueToReach: "+ ValueToReach);
		sb.Append(" IsLocalGame: "+ IsLocalGame);
		sb.Append(" IsTeamSelectionEnabled: "+ IsTeamSelectionEnabled);
		sb.Append(" Size: "+ GamePlayers.Count);
		foreach(GamePlayerData gamePlayerData in GamePlayers.Values)
		{
			sb.Append(" GamePlayerId: "+gamePlayerData.GamePlayerId);
			sb.Append(" VehicleConnectionUUID: "+string.Format("0x{0:X}",gamePlayerData.VehicleConnectionUUID));
			sb.Append(" ConnectionStates: "+gamePlayerData.ConnectionState);
			sb.Append(" BatteryStates: "+ gamePlayerData.BatteryState);
			sb.Append(" ClientLobbyState: "+ gamePlayerData.ClientLobbyState);
		}
		return sb.ToString();
	}

	/// <summary>
	/// All checks run per player and any single failure returns false; an empty lobby passes the
	/// loop and then fails only if MinPlayers is above zero.
	/// </summary>
	public bool IsGameReadyToStart()
	{
		GameType gameType = GameType.GetGameType(this.GameDefinitionId);

		if(gameType == null)
		{
			return false;
		}

		// Only local games can report ready here; every other game returns false.
		if(!IsLocalGame)
		{
			return false;
		}

		int connectedPlayerCount = 0;
		
		foreach(GamePlayerData gamePlayerData in GamePlayers.Values)
		{
			// A critically low battery blocks the start unless dev settings are enabled; a player
			// on the charger always blocks it.
			if(((gamePlayerData.BatteryState & Cyvavio.BatteryState.Low) == Cyvavio.BatteryState.Low) && (!BuildConfig.GetDevSettingsEnabled()))
			{
				return false;
			}

			if((gamePlayerData.BatteryState & Cyvavio.BatteryState.OnCharger) == Cyvavio.BatteryState.OnCharger)
			{
				return false;
			}

			// Only players the player service reports as connected count towards MinPlayers, and
			// remote ones must also have reported ready.
			if(PlayerServiceUtils.isConnected(gamePlayerData.GamePlayerId))
			{
				if(PlayerServiceUtils.isRemote(gamePlayerData.GamePlayerId) && !gamePlayerData.IsReadyToStartGame())
				{
					return false;
				}
				connectedPlayerCount++;
			}
				
			// This check runs for every player, so a player not counted above still blocks the
			// start if their car is not Connected.
			if(gamePlayerData.ConnectionState != Cyvavio.ConnectionState.Connected)
			{
				return false;
			}
			
			if(gamePlayerData.Vehicle == null || gamePlayerData.VehicleConnectionUUID == 0)
			{
				return false;
			}
		}
		
		if(connectedPlayerCount < gameType.MinPlayers)
		{
			return false;
		}
		return true;
	}

    /// <summary>
    /// Returns true unless the given player is a user in a game of at most two players where every
    /// commander prefers a different game type.
    /// </summary>
    public bool IsPreferredGameType(byte gamePlayerId)
    {
        // Get player data
        Dictionary<byte, PlayerData> playerDict = PlayerServiceDataReceiver.GetPlayerDataDict();
        if (playerDict == null)
        {
            return true;
        }
        PlayerData pData = null;
        if (playerDict.ContainsKey(gamePlayerId))
        {
            pData = playerDict[gamePlayerId];
        }

        if (pData == null)
        {
            return true;
        }
        if (pData.PlayerType != GamePlayerType.GamePlayerTypeHost)
        {
            return true;
        }

        // We only care about 2 player games.
        if (GamePlayers.Values.Count > 2)
        {
            return true;
        }

        bool isPreferredGameType = true;
        // Go through players to see if any of them have a game type preference that doesn't match
        // the current game type.
        foreach (GamePlayerData gpd in GamePlayers.Values)
        {
            CommanderType commType = gpd.GetCommander();
            if (commType == null)
            { 
                // Players without a commander neither set nor clear the result, so a lobby with no
                // commanders returns true.
                continue;   // If we don't have a commander, nothing is preferred, so keep isPreferredGameType true.
            }

            if (commType.PreferenceGameDefinitionId == GameDefinitionId)
            {
                isPreferredGameType = true;
                break;  // We found a commander that has a preferredGameType matching the current game type, so we're good.
            }
            else
            {
                // Stays false only if no later commander matches; one match anywhere breaks out
                // with true.
                isPreferredGameType = false;    // This commander has a different preferred game type. 
                                                // We need to keep looking through the players to see if anyone has a match.
            }
        }

        return isPreferredGameType;
    }

    /// <summary>
    /// Like IsPreferredGameType, but a commander only matches if it prefers this game type with a
    /// target at or below ValueToReach, e.g. preference 5 matches a target of 10.
    /// </summary>
    public bool IsPreferredThreshold(byte gamePlayerId)
    {
        // Get player data
        Dictionary<byte, PlayerData> playerDict = PlayerServiceDataReceiver.GetPlayerDataDict();
        if (playerDict == null)
        {
            return true;
        }
        PlayerData pData = null;
        if (playerDict.ContainsKey(gamePlayerId))
        {
            pData = playerDict[gamePlayerId];
        }

        if (pData == null)
        {
            return true;
        }
        if (pData.PlayerType != GamePlayerType.GamePlayerTypeHost)
        {
            return true;
        }

        // We only care about 2 player games.
        if (GamePlayers.Values.Count > 2)
        {
            return true;
        }

        bool isPreferredThreshold = true;
        // Go through players to see if any of them have the current game type but a different preferred threshold.
        foreach (GamePlayerData gpd in GamePlayers.Values)
        {
            CommanderType commType = gpd.GetCommander();
            if (commType == null)
            { 
                continue;   // If we don't have a commander, nothing is preferred, so keep isPreferredThreshold true.
            }

            if (commType.PreferenceGameDefinitionId == GameDefinitionId && commType.PreferenceValueToReach <= ValueToReach)
            {
                isPreferredThreshold = true;
                break;  // We found a commander that has a preferredThreshold lower or equal to the current threshold, so we're good.
            }
            else
            {
                isPreferredThreshold = false;    // This commander has a different preferred threshold. 
                                                 // We need to keep looking through the players to see if anyone has a match.
            }
        }

        return isPreferredThreshold;
    }

    /// <summary>
    /// Returns null when no player has a qualifying commander; with several candidates the choice
    /// follows dictionary enumeration order.
    /// </summary>
    public CommanderType GetCommanderForScoreHint()
    {
        CommanderType commType = null;
        // Pick the first commander whose preference fits the current threshold.
        foreach (GamePlayerData gpd in GamePlayers.Values)
        {
            CommanderType tempCommType = gpd.GetCommander();
            if (tempCommType == null)
            { 
                continue;
            }
            // Exclude commanders preferring this game type with a lower threshold
            if (tempCommType.PreferenceGameDefinitionId == GameDefinitionId
                && tempCommType.PreferenceValueToReach < ValueToReach)
            {
                continue;
            }
            commType = tempCommType;    // Current player is valid candidate
            break;
        }

        return commType;
    }
}
