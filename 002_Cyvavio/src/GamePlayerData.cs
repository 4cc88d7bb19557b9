using Cyvavio;
using Cyvavio.Models;
using UnityEngine;

public class GamePlayerData {

  // Connection Info
  public ulong VehicleConnectionUUID;
  public ConnectionState ConnectionState;

  public BatteryState BatteryState;
  // End Connection Info

  // GamePlayerId is the unique id of player in the world such as 0, 1, 2, 3 in case of a four player game.
  public byte GamePlayerId;
  // Vehicle is the cozmo that connected to this player
  public Vehicle Vehicle;
  public GamePlayerResultData Result;

  // Client is in lobby (the game listener expects this signal before signaling start)
  public ClientLobbyState ClientLobbyState;

  public Team PlayerTeam;

  public bool IsVehicleOwner(Vehicle vehicle) {
    // A player with no vehicle assigned never owns any vehicle, even if the connection UUID would
    // match.
    if (Vehicle != null && vehicle != null) {
      // Ownership matches either the assigned vehicle's id or the connection UUID, so a player
      // still counts as owner when only the connection id matches.
      return (Vehicle.UuId == vehicle.UuId || VehicleConnectionUUID == vehicle.UuId);
    }
    return false;
  }

  /// <summary>
  /// A player counts as commander only when the player service knows the id and it maps to a
  /// commander type.
  /// </summary>
  public bool IsCommander() {
    return (null != GetCommander());
  }

  public CommanderType GetCommander() {
    CommanderType type = null;
    PlayerData playerData = PlayerServiceUtils.GetPlayer(GamePlayerId);
    if (playerData != null) {
      type = CommanderType.GetCommanderType(playerData.CommanderId);
    }
    return type;
  }

  /// <summary>
  /// Any state from in lobby onward counts as ready; none, pre-lobby and any unlisted state do not.
  /// </summary>
  public bool IsReadyToStartGame() {
    switch(ClientLobbyState) {
    case ClientLobbyState.ClientLobbyStateNone:
      return false;
    case ClientLobbyState.ClientLobbyStatePreLobby:
      return false;
    case ClientLobbyState.ClientLobbyStateInLobby:
      return true;
    case ClientLobbyState.ClientLobbyStateGameReady:
      return true;
    case ClientLobbyState.ClientLobbyStateInGame:
      return true;
    default:
      return false;
    }
  }
}
