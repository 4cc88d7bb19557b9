/*
 * Declares native calls into the rushhour library that start or stop scanning for guests and
 * request a connect or disconnect of a game player id.
 */
using System.Runtime.InteropServices;

public class PlayerServiceDataSender
{	
	[DllImport ("rushhour", EntryPoint="NativePlayerServiceStopScanningForGuests")]
	public static extern void SendStopScanningForGuests();
	
	[DllImport ("rushhour", EntryPoint="NativePlayerServiceStartScanningForGuests")]
	public static extern void SendStartScanningForGuests();
	
	[DllImport ("rushhour", EntryPoint="NativePlayerServiceRequestConnect")]
	public static extern void SendRequestConnect(byte gamePlayerId);
	

	[DllImport ("rushhour", EntryPoint="NativePlayerServiceRequestDisconnect")]
	public static extern void SendRequestDisconnect(byte gamePlayerId);
}
