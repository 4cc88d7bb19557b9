using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


//
// Receiver for profile updates from the core
//

public class ProfileServiceDataReceiver
{
	public static event Action OnProfileServiceUpdated;

	/// <summary>
	/// One profile object for the whole run, filled in place by every update, so screens that keep
	/// the reference read the current values. Null until the core first reports.
	/// </summary>
	private static ProfileData LocalProfile = null;

	/// <summary>
	/// This delegate shape must match what the native core calls back with. A null name means the
	/// profile has no name yet.
	/// </summary>
	private delegate void ProfileUpdateCallback(ulong profileId, string name, ulong upgradePoints, ulong totalDistanceTravelled, uint vehiclesRaced, ulong gamesCompleted, ulong totalMedalCount, uint coraxUnlocked, uint avatarId,
	                                            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] ushort[] medalIds,
	                                            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] ushort[] medalCounts, uint medalSize);

	/// <summary>
	/// Kept in a field so the delegate the core holds stays alive.
	/// </summary>
	private static ProfileUpdateCallback UpdateCallback = ProfileUpdate;

	[DllImport ("rushhour", EntryPoint="NativeProfileServiceSetUpdateCallback")]
	private static extern void SetUpdateCallback(ProfileUpdateCallback profileUpdateCallback);

	public static ProfileData GetLocalProfile()
	{
		return LocalProfile;
	}

	/// <summary>
	/// Registers the callback with the core; nothing reaches the profile before this is called.
	/// </summary>
	public static void Initialize()
	{
		SetUpdateCallback(UpdateCallback);
	}

	private static void ProfileUpdate(ulong profileId, string name, ulong upgradePoints, ulong totalDistanceTravelled, uint vehiclesRaced, ulong gamesCompleted, ulong totalMedalCount, uint coraxUnlocked, uint avatarId, ushort[] medalIds, ushort[] medalCounts, uint medalSize)
	{
		if (LocalProfile == null)
		{
			LocalProfile = new ProfileData();
		}

		LocalProfile.ProfileId = profileId;
		LocalProfile.Name = name;
		LocalProfile.UpgradePoints = upgradePoints;
		LocalProfile.TotalDistanceTravelled = totalDistanceTravelled;
		LocalProfile.VehiclesRaced = vehiclesRaced;
		LocalProfile.GamesCompleted = gamesCompleted;
		LocalProfile.TotalMedalCount = totalMedalCount;
		LocalProfile.CoraxUnlocked = (coraxUnlocked == 1);
		LocalProfile.AvatarId = avatarId;
		LocalProfile.MedalsDictionary.Clear();
		for (uint i = 0; i < medalSize; i++)
		{
			LocalProfile.MedalsDictionary[medalIds[i]] = medalCounts[i];
		}

		DAS.Info("ProfileServiceUpdate", LocalProfile.ToString());

		if (OnProfileServiceUpdated != null)
		{
			OnProfileServiceUpdated();
		}
	}
}
