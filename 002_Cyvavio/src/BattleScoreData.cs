/// <summary>
/// A battle score also names the last kill: who killed whom.
/// </summary>
public class BattleScoreData : ScoreData
{
    public uint killerId;
    public uint killedId;
}
