/// <summary>
/// Carries a vehicle UUID plus either a game ID or an AI difficulty, depending on which constructor
/// built it; the field the constructor leaves unset keeps its default value.
/// </summary>
public class VehicleConnectRequest
{
  public VehicleConnectRequest(ulong gameId, ulong uuid)
  {
    GameId = gameId;
    UuId = uuid;
  }

  public VehicleConnectRequest(ulong uuid, AIDifficultyLevel difficulty)
  {
    Difficulty = difficulty;
    UuId = uuid;
  }

  public ulong GameId
  { get; private set; }
  public ulong UuId
  { get; private set; }
  public AIDifficultyLevel Difficulty;
}
