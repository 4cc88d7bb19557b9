/// <summary>
/// Medal count for one type; points come from the type's Reward times Count.
/// </summary>
public class MedalData
{
	public MedalType Type;
	public uint Count;
	
	public MedalData(){}
	
	public override string ToString ()
	{
		string returnString = "MedalType [" + this.Type + "][" + this.Count + "];";
			
		return returnString;
	}
}
