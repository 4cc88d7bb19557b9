/*
 * Binds the native profile service's entry points for name, avatar, points, stars, push
 * notifications and the corax override. Most are exposed exactly as the native side declares them.
 * The private ones, which return uint flags or fill caller-owned text buffers, are wrapped below
 * so callers get bool values and a PushNotification object instead.
 */
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Thin bindings into the native profile service; changes come back through
/// ProfileServiceDataReceiver's update callback.
/// </summary>
public class ProfileServiceDataSender
{
	/// <summary>
	/// Capacity of each of the three text buffers the notification message call fills. The same
	/// number is passed to the native call as its size argument, telling it how much room each
	/// buffer has.
	/// </summary>
	private const int PUSH_NOTIFICATION_STRING_LENGTH = 256;

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceRequestProfileData")]
	public static extern void RequestProfileData();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceSetName")]
	public static extern void SetName(string name);

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceSetAvatarId")]
	public static extern void SetAvatarId(uint avatarId);

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceAddPoints")]
	public static extern void AddPoints(uint points);

	/// <summary>
	/// Stars earned over all commanders, and the most that can be earned.
	/// </summary>
	[DllImport ("rushhour", EntryPoint="NativeProfileServiceGetTotalNumStars")]
	public static extern uint GetTotalNumStars();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceGetMaxNumStars")]
	public static extern uint GetMaxNumStars();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceIsPushNotificationAvailable")]
	private static extern uint NativeProfileServiceIsPushNotificationAvailable();

	/// <summary>
	/// One size argument covers all three buffers, so they are all created with the same capacity.
	/// </summary>
	[DllImport ("rushhour", EntryPoint="NativeProfileServiceGetPushNotificationMessage")]
	private static extern void NativeProfileServiceGetPushNotificationMessage([Out] StringBuilder title, [Out] StringBuilder message, [Out] StringBuilder dismissButtonText, uint size);

	/// <summary>
	/// Points granted by the oldest pending notification.
	/// </summary>
	[DllImport ("rushhour", EntryPoint="NativeProfileServiceGetPushNotificationUpgradePoints")]
	public static extern uint GetPushNotificationUpgradePoints();

	/// <summary>
	/// Drops the oldest pending notification.
	/// </summary>
	[DllImport ("rushhour", EntryPoint="NativeProfileServiceClearPushNotifications")]
	public static extern void ClearPushNotifications();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceIsPushNotificationEnabled")]
	private static extern uint NativeProfileServiceIsPushNotificationEnabled();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceSetPushNotificationEnabled")]
	private static extern void NativeProfileServiceSetPushNotificationEnabled(uint enabled);

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceLockCoraxOverride")]
	public static extern void LockCoraxOverride();

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceUnlockCoraxOverride")]
	public static extern void UnlockCoraxOverride();

	public static bool IsPushNotificationAvailable()
	{
		// The native flag counts as true only when it is exactly 1; 0 or any other value reads as
		// false.
		return NativeProfileServiceIsPushNotificationAvailable() == 1;
	}

	public static PushNotification GetPushNotificationMessage()
	{
		StringBuilder title = new StringBuilder(PUSH_NOTIFICATION_STRING_LENGTH);
		StringBuilder message = new StringBuilder(PUSH_NOTIFICATION_STRING_LENGTH);
		StringBuilder dismissButtonText = new StringBuilder(PUSH_NOTIFICATION_STRING_LENGTH);
		// Each StringBuilder marked [Out] is passed as a writable character buffer of its
		// capacity. Its text is read back only after the native call returns.
		NativeProfileServiceGetPushNotificationMessage(title, message, dismissButtonText, PUSH_NOTIFICATION_STRING_LENGTH);
		PushNotification pushNotification = new PushNotification();
		pushNotification.Title = title.ToString();
		pushNotification.Message = message.ToString();
		pushNotification.DismissButtonText = dismissButtonText.ToString();
		return pushNotification;
	}

	public static bool IsPushNotificationEnabled()
	{
		// Same rule as above: only a returned value of 1 means enabled.
		return NativeProfileServiceIsPushNotificationEnabled() == 1;
	}

	public static void SetPushNotificationEnabled(bool enabled)
	{
		// Sends 1 for true and 0 for false, matching the encoding the enabled getter reads back.
		NativeProfileServiceSetPushNotificationEnabled(enabled ? (uint)1 : (uint)0);
	}
}
