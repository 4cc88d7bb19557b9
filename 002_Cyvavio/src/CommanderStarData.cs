/// <summary>
/// Records the star type a player earned for one commander id in their match results.
/// </summary>
public class CommanderStarData
{
	public uint CommanderId;
	public ECommanderStarType StarType;
	
	public override string ToString ()
	{
		return "CommanderId [" + this.CommanderId + "][" + this.StarType + "];";
	}
}
