/// <summary>
/// Holds the local player's state for one commander (id, unlock flag, star type);
/// UpdateCommanderGameData builds these from native buffers into CurrentCommanderData.
/// </summary>
public class CommanderGameData
{
	public uint Id;
	public bool Unlocked;
	public ECommanderStarType StarType;
	
	public CommanderGameData(uint id, bool unlocked, ECommanderStarType starType)
	{
		this.Id = id;
		this.Unlocked = unlocked;
		this.StarType = starType;
	}

	public override string ToString ()
	{
		return string.Format ("[CommanderGameData: Id={0} unlocked={1} starType={2} ]",Id, Unlocked, StarType.ToString());
	}
}
