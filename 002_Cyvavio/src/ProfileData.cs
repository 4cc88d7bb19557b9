/*
 * Plain data holder for a player's profile statistics, whose ToString builds a one-line log string
 * of the fields and each medal count.
 */
using System.Collections.Generic;
using System.Text;

public class ProfileData {

  public ulong ProfileId;

  public string Name;

  public ulong UpgradePoints;

  public ulong TotalDistanceTravelled;

  public uint VehiclesRaced;

  public ulong GamesCompleted;

  public ulong TotalMedalCount;

  public bool CoraxUnlocked;

  public uint AvatarId;

  /// <summary>
  /// Maps a medal id to how many of it were earned. The constructor creates it empty, so ToString
  /// can read Count without a null check.
  /// </summary>
  public Dictionary<ushort, ushort> MedalsDictionary;

  public ProfileData() {
    MedalsDictionary = new Dictionary<ushort, ushort>();
  }

  public override string ToString() {
    StringBuilder builder = new StringBuilder();
    builder.Append("ProfileData ToString");
    builder.Append(" ProfileId: " + ProfileId);
    builder.Append(" Name: " + Name);
    builder.Append(" UpgradePoints: " + UpgradePoints);
    builder.Append(" TotalDistanceTravelled: " + TotalDistanceTravelled);
    builder.Append(" VehiclesRaced: " + VehiclesRaced);
    builder.Append(" GamesCompleted: " + GamesCompleted);
    builder.Append(" TotalMedalCount: " + TotalMedalCount);
    builder.Append(" MedalMapSize: " + MedalsDictionary.Count);
    // Appends one Medal/Count pair per entry, in the dictionary's enumeration order.
    foreach (ushort key in MedalsDictionary.Keys) {
      builder.Append(" Medal: " + key + " Count: " + MedalsDictionary[key]);
    }
    builder.Append(" Corax Unlocked: " + CoraxUnlocked);
    builder.Append(" Avatar ID: " + AvatarId);
    return builder.ToString();
  }
}
