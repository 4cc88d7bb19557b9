/*
 * Holds one player's end-of-match results and works out the reward points they earned.
 * GetPointsEarned adds StarPoints to the totals from GetMedalPointsEarned and
 * GetBountyPointsEarned, so the stored Points field plays no part in that sum. ToString flattens
 * every field and list item into a single log line. Clone builds a separate result with new lists
 * and new item objects, so later edits to the copy's lists or items leave the source alone. Every
 * list field must be assigned before ToString, the point sums or Clone run, since each of them
 * loops over the lists.
 */
using System.Collections.Generic;
using System.Text;

public class GamePlayerResultData
{
	public uint PlayerId;
	public float DamageDealt;
	public float DamageReceived;
	public uint Deaths;
	public uint Kills;
	public uint Points;
	public uint Rank;
	public float DistanceTraveled;
	public float TotalTimeInMatch;
	public uint Laps;
	public uint StarPoints;
	/// <summary>
	/// These five lists start out null; whoever builds the result must assign them, because every
	/// method below iterates them without a null check.
	/// </summary>
	public List<AchievementType> Achievements;
	public List<BountyData> Bounties;
	public List<MedalData> Medals;
	public List<CommanderStarData> Stars;
	public List<uint> CommanderUnlocks;
	public string VehicleImage = null;
		
	public override string ToString ()
	{
		StringBuilder returnString = new StringBuilder();
		returnString.Append("Player Results Data");
		returnString.Append("PlayerId: " +this.PlayerId);
		returnString.Append(" DamageDealt: "+this.DamageDealt);
		returnString.Append(" DamageReceived: "+ this.DamageReceived);
		returnString.Append(" Deaths: "+ this.Deaths);
		returnString.Append(" Kills: "+this.Kills);
		returnString.Append(" Points: "+ this.Points);
		returnString.Append(" Rank: "+this.Rank);
		returnString.Append(" DistanceTravelled: "+ this.DistanceTraveled);
		returnString.Append(" TotalTimeInMatch: "+ this.TotalTimeInMatch);
		returnString.Append(" Laps: "+this.Laps);
		returnString.Append(" VehicleImage "+this.VehicleImage);
			
		// Each item is appended through its own ToString with no separator, for example a bounty
		// adds "PlayerId [7][50];".
		foreach(AchievementType achievementType in this.Achievements)
		{
			returnString.Append(achievementType.ToString ());
		}
		
		foreach(BountyData bountyData in this.Bounties)
		{
			returnString.Append(bountyData.ToString());
		}
		
		foreach(MedalData medalData in this.Medals)
		{
			returnString.Append(medalData.ToString ());
		}
		
		foreach(CommanderStarData commanderStarData in this.Stars)
		{
			returnString.Append(commanderStarData.ToString ());
		}
		
		foreach(uint id in this.CommanderUnlocks)
		{
			returnString.Append(" Unlocked: "+id);
		}
		return returnString.ToString();
	}

    /// <summary>
    /// Example: StarPoints 5, one medal with Reward 10 and Count 2 (20), and bounties worth 3 and 4
    /// (7) give 5 + 20 + 7 = 32.
    /// </summary>
    public uint GetPointsEarned()
    {
        uint points = 0;
        points += StarPoints;
        points += GetMedalPointsEarned();
        points += GetBountyPointsEarned();
        return points;
    }

    /// <summary>
    /// Sums only each bounty's Value; the PlayerId on the bounty does not affect the total.
    /// </summary>
    public uint GetBountyPointsEarned()
    {
        uint points = 0;
        foreach (BountyData bountyData in Bounties)
        {
            points += bountyData.Value;
        }
        return points;
    }

    /// <summary>
    /// Each medal entry adds Reward multiplied by Count, so two entries of the same type are both
    /// counted.
    /// </summary>
    public uint GetMedalPointsEarned()
    {
        uint points = 0;
        foreach (MedalData medalData in Medals)
        {
            points += medalData.Type.Reward * medalData.Count;
        }
        return points;
    }

    /// <summary>
    /// Scalar fields are copied one by one, and each list is rebuilt from fresh item objects so the
    /// copy shares no list with the source.
    /// </summary>
    public static GamePlayerResultData Clone(GamePlayerResultData result)
    {
        GamePlayerResultData clonedResult = new GamePlayerResultData();
        clonedResult.PlayerId = result.PlayerId;
        clonedResult.DamageDealt = result.DamageDealt;
        clonedResult.DamageReceived = result.DamageReceived;
        clonedResult.Deaths = result.Deaths;
        clonedResult.Kills = result.Kills;
        clonedResult.Points = result.Points;
        clonedResult.StarPoints = result.StarPoints;
        clonedResult.Rank = result.Rank;
        clonedResult.DistanceTraveled = result.DistanceTraveled;
        clonedResult.TotalTimeInMatch = result.TotalTimeInMatch;
        clonedResult.Laps = result.Laps;
        clonedResult.VehicleImage = result.VehicleImage;
        clonedResult.Achievements = new List<AchievementType>();

        // Only AchievementTypeId and Name are carried over to each new achievement object.
        foreach (AchievementType achievement in result.Achievements)
        {
            AchievementType tmpAchievement = new AchievementType();
            tmpAchievement.AchievementTypeId = achievement.AchievementTypeId;
            tmpAchievement.Name = achievement.Name;
            clonedResult.Achievements.Add(tmpAchievement);
        }

        clonedResult.Medals = new List<MedalData>();
        foreach (MedalData medal in result.Medals)
        {
            MedalData tmpMedal = new MedalData();
            // The Type field is assigned as it stands rather than rebuilt, unlike the MedalData
            // object that holds it.
            tmpMedal.Type = medal.Type;          
            tmpMedal.Count = medal.Count;
            clonedResult.Medals.Add(tmpMedal);
        }

        clonedResult.Bounties = new List<BountyData>();
        foreach (BountyData bounty in result.Bounties)
        {
            BountyData tmpBounty = new BountyData();
	        tmpBounty.PlayerId = bounty.PlayerId;
	        tmpBounty.Value = bounty.Value;
            clonedResult.Bounties.Add(tmpBounty);
        }

        clonedResult.Stars = new List<CommanderStarData>();
        foreach (CommanderStarData star in result.Stars)
        {
            CommanderStarData tmpStar = new CommanderStarData();
	        tmpStar.CommanderId = star.CommanderId;
	        tmpStar.StarType = star.StarType;
            clonedResult.Stars.Add(tmpStar);
        }

        clonedResult.CommanderUnlocks = new List<uint>();
        foreach (uint commanderId in result.CommanderUnlocks)
        {
            clonedResult.CommanderUnlocks.Add(commanderId);
        }

        return clonedResult;
    }
}
