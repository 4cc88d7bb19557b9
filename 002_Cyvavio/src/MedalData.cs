/// <summary>
/// A medal type and the number of times it was earned; it is worth Reward times Count points.
/// </summary>
public class MedalData
{
	public MedalType Type;
	public uint Count;
	
	public override string ToString ()
	{
		return "MedalType [" + this.Type + "][" + this.Count + "];";
	}
}
