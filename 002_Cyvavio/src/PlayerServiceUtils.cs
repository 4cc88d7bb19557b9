/// <summary>
/// Answers questions about players by reading the table that PlayerServiceDataReceiver keeps,
/// looking each id up afresh on every call. The is-checks return false for an unknown id, and the
/// local-player checks go through MyPlayerId. The commander helpers map a player's CommanderId to a
/// CommanderType to get a localized name or a torso image name, and they return null when either
/// lookup fails.
/// </summary>
public class PlayerServiceUtils {

	
	// player data accessors
	public static PlayerData GetPlayer(byte gamePlayerId)
	{
		// A null table and an unknown id both give null.
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return null;
		}
		
		if (playerDataDict.ContainsKey (gamePlayerId))
		{
			return playerDataDict[gamePlayerId];
		}
		
		return null;
	}
	
	public static string GetPlayerName(byte gamePlayerId)
	{
		// An unknown id gives an empty string. An AI gives its localized commander name instead of
		// its stored name, and that is null if the commander type is unknown.
		string playerName = string.Empty;
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return playerName;
		}
		
		if (playerDataDict.ContainsKey (gamePlayerId))
		{
			if(!isAI(gamePlayerId))
			{
				playerName = playerDataDict[gamePlayerId].PlayerName;
			}
			else
			{
				return getCommanderName(gamePlayerId);	
			}
		}
		
		return playerName;
	}
	
	public static string getVSImage(byte gamePlayerId)
	{
		// An unknown id gives an empty string, any non-AI player gives null, and an AI gives its
		// commander's torso image name or null.
		string playerTorso = string.Empty;
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return playerTorso;
		}
		
		if (playerDataDict.ContainsKey (gamePlayerId))
		{
			if(!isAI(gamePlayerId))
			{
				return null;
			}
			else
			{
				playerTorso = getCommanderTorso(gamePlayerId);	
			}
		}

		return playerTorso;
	}
	
	public static bool isLocalPlayer(byte gamePlayerId)
	{
		// Before the client id arrives MyPlayerId is 0, so this is true for id 0.
		return (PlayerServiceDataReceiver.MyPlayerId == gamePlayerId);
	}
	
	public static bool isLocalPlayerHost()
	{
		// Uses the same MyPlayerId, so before the client id arrives this checks player 0.
		byte gamePlayerId = PlayerServiceDataReceiver.MyPlayerId;
		return isHost(gamePlayerId);
	}

	public static bool isHost(byte gamePlayerId)
	{
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return false;
		}
		
		if (playerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = playerDataDict[gamePlayerId];
			return (player.PlayerType == GamePlayerType.GamePlayerTypeHost);
		}
		
		return false;
	}
	
	public static bool isLocalPlayerRemote()
	{
		byte gamePlayerId = PlayerServiceDataReceiver.MyPlayerId;
		return isRemote(gamePlayerId);
	}

	public static bool isRemote(byte gamePlayerId)
	{
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return false;
		}
		
		if (playerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = playerDataDict[gamePlayerId];
			return (player.PlayerType == GamePlayerType.GamePlayerTypeRemote);
		}
		
		return false;
	}
	
	public static bool isAI(byte gamePlayerId)
	{
		var playerDataDict = PlayerServiceDataReceiver.GetPlayerDataDict();
		
		if (playerDataDict == null)
		{
			return false;
		}
		
		if (playerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = playerDataDict[gamePlayerId];
			return (player.PlayerType == GamePlayerType.GamePlayerTypeAi);
		}
		
		return false;
	}
	
	/// <summary>
	/// Nullable, so an unknown player (null) is told apart from a player whose CommanderId is 0.
	/// </summary>
	public static uint? getCommanderId(byte gamePlayerId)
	{
		PlayerData player = GetPlayer(gamePlayerId);
		if (player != null)
		{
			return player.CommanderId;
		}	
		return null;
	}
	
	public static string getCommanderName(byte gamePlayerId)
	{
		PlayerData player = GetPlayer(gamePlayerId);
		if (player != null)
		{
			CommanderType commanderType = CommanderType.GetCommanderType(player.CommanderId);
			if (commanderType != null)
			{
				return Localization.Get(commanderType.Name);
			}
		}

		return null;
	}
	public static string getCommanderTorso(byte gamePlayerId)
	{
		PlayerData player = GetPlayer(gamePlayerId);
		if (player != null)
		{
			CommanderType commanderType = CommanderType.GetCommanderType(player.CommanderId);
			if (commanderType != null)
			{
				return commanderType.GetImageTorso();
			}
		}

		return null;
	}
	
	public static bool isConnected(byte gamePlayerId)
	{
		PlayerData player = GetPlayer(gamePlayerId);
		if (player != null)
		{
			// Connecting, or any other state, counts as not connected, as does an unknown id.
			return player.ConnectionState == PlayerConnectionState.PlayerConnectionStateConnected;
		}
		
		return false;
	}
	
}
