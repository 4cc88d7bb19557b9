/*
 * Sends commands from managed code to the native game service through P/Invoke. Each extern maps
 * straight onto a native entry point in the same library that the receiver registers its callbacks
 * with, and none of them return data. The results come back later as lobby updates and events
 * through GameServiceDataReceiver, so callers watch its events rather than a return value.
 * ClearAllLobbies is also called by GameServiceDataReceiver.RemoveAllLobbies, after that method
 * has cleared the managed state. SetTeamSelectionEnabled is the only managed wrapper: it turns a
 * bool into the uint 1 or 0 that the native side expects.
 */
using System.Runtime.InteropServices;
using System.Text;
using Cyvavio.Models;

public class GameServiceDataSender 
{
    /// <summary>
    /// The create calls start a local, host, client or tutorial lobby; the new lobby's data arrives
    /// later through the update callback.
    /// </summary>
    [DllImport("rushhour", EntryPoint = "NativeGameServiceCreateLocalGame")]
    public static extern void SendCreateLocalGame();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceCreateHostGame")]
    public static extern void SendCreateHostGame();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceCreateClientGame")]
    public static extern void SendCreateClientGame();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceCreateTutorialGame")]
    public static extern void SendCreateTutorialGame();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceClearAllLobbies")]
	public static extern void ClearAllLobbies();
	[DllImport("rushhour", EntryPoint = "NativeGameServiceSelectGameType")]
	public static extern void SendSelectGameType(uint gameTypeId, int index);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceConnectVehicleForLocalPlayer")]
	public static extern void SendConnectVehicleForLocalPlayer(ulong vehicleConnectionUUID);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceDisconnectVehicleForLocalPlayer")]
	public static extern void SendDisconnectVehicleForLocalPlayer();
	/// <summary>
	/// Toggle flips the flag from its current value inside native code, while
	/// SetTeamSelectionEnabled sets it to a given value.
	/// </summary>
	[DllImport("rushhour", EntryPoint = "NativeGameServiceToggleTeamSelectionEnabled")]
	public static extern void ToggleTeamSelectionEnabled();
	[DllImport("rushhour", EntryPoint = "NativeGameServiceSetTeamSelectionEnabled")]
	private static extern void NativeGameServiceSetTeamSelectionEnabled(uint teamSelectionEnabled);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceChangePlayerTeamAssignment")]
	public static extern void ChangePlayerTeamAssignment(byte gamePlayerId, byte teamId);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceMovePlayerToNextTeam")]
	public static extern void MovePlayerToNextTeam(byte gamePlayerId);
	/// <summary>
	/// Adds an AI player driven by the given commander on the vehicle with this connection UUID.
	/// </summary>
	[DllImport("rushhour", EntryPoint = "NativeGameServiceAddAI")]
	public static extern void SendAddAI(uint commanderId, ulong vehicleConnectionUUID);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceRemoveAI")]
	public static extern void SendRemoveAI(byte gamePlayerId);
    [DllImport("rushhour", EntryPoint = "NativeGameServiceRemoveAllAiPlayers")]
    public static extern void SendRemoveAllAi();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceSetHostState")]
	public static extern void SetHostState(HostPreGameLobbyState hostState);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceSetClientState")]
	public static extern void SetClientState(ClientLobbyState clientState);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceRequestLobbyUpdate")]
	public static extern void RequestLobbyUpdate(byte gamePlayerId);
	[DllImport("rushhour", EntryPoint = "NativeGameServiceBackToLobby")]
	public static extern void BackToLobby();
	[DllImport("rushhour", EntryPoint = "NativeGameServiceReadyForGameStart")]
	public static extern void ReadyForGameStart();
	[DllImport("rushhour", EntryPoint = "NativeGameServiceStartGame")]
	public static extern void SendStartGame();
	[DllImport("rushhour", EntryPoint = "NativeGameServiceStopGame")]
	public static extern void SendStopGame();
    [DllImport("rushhour", EntryPoint = "NativeGameServiceRematch")]
    public static extern void SendRematch();
	/// <summary>
	/// The StringBuilder is marshalled as a native character buffer, so its contents are what the
	/// native side receives.
	/// </summary>
	[DllImport("rushhour", EntryPoint = "NativeGameServiceStartPlaybackGame")]
	public static extern void SendStartPlaybackGame(StringBuilder sb);
	
	/// <summary>
	/// Uses the same 1/0 convention that the receiver checks against UNITY_TRUE.
	/// </summary>
	public static void SetTeamSelectionEnabled(bool teamSelectionEnabled)
	{
		NativeGameServiceSetTeamSelectionEnabled(teamSelectionEnabled ? (uint)1 : (uint)0);
	}
}
