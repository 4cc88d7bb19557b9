/// <summary>
/// Pairs a player id with a bounty point value, which GamePlayerResultData adds into the points a
/// player earned.
/// </summary>
public class BountyData
{
	public uint PlayerId;
	public uint Value;
	
	public override string ToString ()
	{
		return "PlayerId [" + this.PlayerId + "][" + this.Value + "];";
	}
}
