/// <summary>
/// A pad's energy as the game reports it: the level (0..1), how fast it moves per second between
/// reports, and whether the car is taking damage.
/// </summary>
public class Energy
{
    public float Percent;
    public float VelocityRatePercentPerSeconds;
    public bool IsReceivingDamage;

    public override string ToString()
    {
        return string.Format("[Energy: Percent={0}, VelocityRatePercentPerSeconds={1}, IsReceivingDamage={2}]", Percent, VelocityRatePercentPerSeconds, IsReceivingDamage);
    }
}
