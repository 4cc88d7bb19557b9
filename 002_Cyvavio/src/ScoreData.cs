/// <summary>
/// A pad's score: points in battle, laps in a race.
/// </summary>
public class ScoreData
{
    public uint playerId;
    public uint score;
}
