using System.Collections.Generic;

/// <summary>
/// A team of a lobby, one shared instance per team id.
/// </summary>
public class Team
{
  private static readonly Dictionary<byte, Team> _Teams = new Dictionary<byte, Team>();

  private readonly byte _TeamId;

  private Team(byte teamId)
  {
    _TeamId = teamId;
  }

  public static Team GetTeam(byte teamId)
  {
    Team team;
    if (!_Teams.TryGetValue(teamId, out team))
    {
      team = new Team(teamId);
      _Teams[teamId] = team;
    }
    return team;
  }
}
