/*
 * Keeps a static table of players, keyed by game player id, which the native library fills through
 * four registered callbacks: player data, this client's own id, connection state and avatar id.
 * Initialize registers the callbacks. Each callback that changes stored data raises
 * OnPlayerServiceUpdated so listeners can re-read the table. Connection and avatar updates for ids
 * not yet in the table are dropped without an event.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;


//
// Receiver for data updates from the core
//

public class PlayerServiceDataReceiver
{
	public static event Action OnPlayerServiceUpdated;
	
	private static Dictionary<byte, PlayerData> PlayerDataDict = new Dictionary<byte, PlayerData>();
	/// <summary>
	/// Stays 0 until ClientIdUpdate sets it, and ClearAll returns it to 0, so code reading it in
	/// between treats player 0 as local.
	/// </summary>
	public static byte MyPlayerId = 0; //don't know client player id yet.
	
	private delegate void NewPlayerDataCallback(byte gamePlayerId, GamePlayerType type, uint commanderId, string playerName, string bundleVersion, string groupId);
	private delegate void ClientIdCallback(byte myPlayerId);
	private delegate void PlayerConnectionStateChangedCallback(byte gamePlayerId, PlayerConnectionState playerConnectionState);
	private delegate void PlayerAvatarIdChangedCallback(byte gamePlayerId, uint avatarId);
	
	/// <summary>
	/// The core holds these delegates; the fields below keep them referenced so they stay alive
	/// while it may call them.
	/// </summary>
	[DllImport ("rushhour", EntryPoint="NativePlayerServiceSetUpdateCallbacks")]
	private static extern void SetUpdateCallbacks(NewPlayerDataCallback newPlayerDataCallback, ClientIdCallback clientIdCallback, PlayerConnectionStateChangedCallback playerConnectionStateChangedCallback, PlayerAvatarIdChangedCallback playerAvatarIdChangedCallback);
	private static readonly NewPlayerDataCallback NewPlayerDataDelegate = NewPlayerDataUpdate;
	private static readonly ClientIdCallback ClientIdDelegate = ClientIdUpdate;
	private static readonly PlayerConnectionStateChangedCallback PlayerConnectionStateChangedDelegate = PlayerConnectionStateChangedUpdate;
	private static readonly PlayerAvatarIdChangedCallback PlayerAvatarIdChangedDelegate = PlayerAvatarIdChangedUpdate;
	
	public static Dictionary<byte, PlayerData> GetPlayerDataDict()
	{
		// Returns the live dictionary itself, so callers see later updates, and any change they
		// make alters the shared table.
		return PlayerDataDict;
	}
	
	public static void ClearAll()
	{
		if (PlayerDataDict != null) {
			// Keeps the same dictionary instance, so references taken from GetPlayerDataDict stay
			// valid but become empty.
			PlayerDataDict.Clear();
		}
		MyPlayerId = 0;
	}
	
	public static string GetDataAsString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("PlayerServiceDataDict To String:");
		
		if (PlayerDataDict != null) {
			// Entries are appended back to back with no separator, in the dictionary's enumeration
			// order.
			foreach (var playerData in PlayerDataDict.Values) {
				sb.Append(playerData.ToString());
			}
		}
		
		return sb.ToString();
	}
	
	
	
	public static void Initialize()
	{
		// Nothing in this class fills the table until these callbacks are registered.
		SetUpdateCallbacks(NewPlayerDataDelegate, ClientIdDelegate, PlayerConnectionStateChangedDelegate, PlayerAvatarIdChangedDelegate);
	}
	
	private static void NewPlayerDataUpdate(byte gamePlayerId, GamePlayerType type, uint commanderId, string playerName, string bundleVersion, string groupId)
	{
		if (PlayerDataDict == null)
		{
			return;
		}
		
		// A first report for an id creates the entry. A later one overwrites type, name, bundle
		// version, group and commander but keeps connection state and avatar id. Both paths raise
		// the update event.
		if (!PlayerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = new PlayerData();
			PlayerDataDict.Add(gamePlayerId, player);
		
			player.PlayerType = type;
			player.GamePlayerId = gamePlayerId;
			player.PlayerName = playerName;
			player.BundleVersion = bundleVersion;
			player.GroupId = groupId;
			player.CommanderId = commanderId;
			
			DAS.Info("PlayerServiceUpdate", "new player " + player.ToString());
			
			if (OnPlayerServiceUpdated != null)
			{
				OnPlayerServiceUpdated();
			}
		}
		else
		{
			PlayerData player = PlayerDataDict[gamePlayerId];
			player.PlayerType = type;
			player.GamePlayerId = gamePlayerId;
			player.PlayerName = playerName;
			player.BundleVersion = bundleVersion;
			player.GroupId = groupId;
			player.CommanderId = commanderId;

			DAS.Info("PlayerServiceUpdate", "updated player " + player.ToString());
			
			if (OnPlayerServiceUpdated != null)
			{
				OnPlayerServiceUpdated();
			}
		}	
	}
	
	private static void ClientIdUpdate(byte myPlayerId)
	{
		// Stored even if no player entry exists yet for this id, and the event fires either way.
		MyPlayerId = myPlayerId;
		
		DAS.Info("PlayerServiceUpdate", "my player id " + MyPlayerId);
		
		if (OnPlayerServiceUpdated != null)
		{
			OnPlayerServiceUpdated();
		}
	}
	
	private static void PlayerConnectionStateChangedUpdate(byte gamePlayerId, PlayerConnectionState playerConnectionState)
	{
		if (PlayerDataDict == null)
		{
			return;
		}
		
		// Connection state can only be set on a player already added by NewPlayerDataUpdate; for
		// any other id the update is dropped and no event fires.
		if (PlayerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = PlayerDataDict[gamePlayerId];
			player.ConnectionState = playerConnectionState;

			DAS.Info("PlayerServiceUpdate", "player id " + gamePlayerId + " connection " + playerConnectionState);
			
			if (OnPlayerServiceUpdated != null)
			{
				OnPlayerServiceUpdated();
			}
		}	
	}
	
	private static void PlayerAvatarIdChangedUpdate(byte gamePlayerId, uint avatarId)
	{
		if (PlayerDataDict == null)
		{
			return;
		}
		
		// As with connection state, an unknown id is ignored.
		if (PlayerDataDict.ContainsKey(gamePlayerId))
		{
			PlayerData player = PlayerDataDict[gamePlayerId];
			player.AvatarId = avatarId;

			DAS.Info("PlayerServiceUpdate", "player id " + gamePlayerId + " avatarId " + avatarId);
			
			if (OnPlayerServiceUpdated != null)
			{
				OnPlayerServiceUpdated();
			}
		}	
	}
}
