/*
 * Connecting step for an AI commander. OnBundleAvailable loads the commander id, vehicle UUID,
 * preferred-vehicle flag and commander object from the incoming bundle. SendConnectionRequest asks
 * the game service to add that commander on that vehicle, and GetGamePlayer finds the lobby player
 * that results. Pushes forward the id, UUID and flag, while pops hand back the id and commander
 * object.
 */
using UnityEngine;

public class AiConnectingBehaviour : CarConnectingBehaviour {
  public static readonly string VEHICLE_UUID_KEY = "VehicleUuid";
  public static readonly string PREFERRED_VEHICLE_FOUND_KEY = "PreferredVehicleFoundKey";

  private ulong AiSelectedVehicle;
  private AIDifficultyLevel Difficulty;
  private uint CommanderId;
  private bool PreferredVehicleUsed;

  // Temporary data storage
  private CommanderGameData Commander;

  protected override void SendConnectionRequest() {
    // No request is sent when the commander id has no known commander type.
    if (CommanderType.GetCommanderType(CommanderId) != null) {
      DAS.Event("NavigationStack.LobbyFlow.AddCommanderRequest", CommanderType.GetCommanderType(CommanderId).Name);
      GameServiceDataSender.SendAddAI(CommanderId, AiSelectedVehicle);
    }
  }

  protected override void OnBundleAvailable(Bundle b) {
    // The id and UUID keys are required, since calling Value on an empty nullable throws
    // InvalidOperationException.
    uint? receivedCommanderId = b.GetUnsignedInt(CommanderDetailBehaviour.COMMANDER_ID_KEY);

    CommanderId = receivedCommanderId.Value;

    ulong? receivedAiSelectedVehicle = b.GetUnsignedInt64(VEHICLE_UUID_KEY);
    AiSelectedVehicle = receivedAiSelectedVehicle.Value;
    PreferredVehicleUsed = (bool)b.GetBool(PREFERRED_VEHICLE_FOUND_KEY);
    Commander = (CommanderGameData)b.GetObject(CommanderDetailBehaviour.COMMANDER_OBJECT_KEY);
  }

  protected override void PushScene(string sceneName = null, Bundle bundle = null) {
    Bundle childBundle = new Bundle();
    childBundle.PutUnsignedInt(CommanderDetailBehaviour.COMMANDER_ID_KEY, CommanderId);
    childBundle.PutUnsignedInt64(VEHICLE_UUID_KEY, AiSelectedVehicle);
    childBundle.PutBool(PREFERRED_VEHICLE_FOUND_KEY, PreferredVehicleUsed);
    base.PushScene(sceneName, childBundle);
  }

  protected override void PopScene(string sceneName = null, Bundle bundle = null) {
    // The caller's bundle is always replaced by one carrying the commander data back.
    bundle = new Bundle();
    // Pass back recalled data
    bundle.PutUnsignedInt(CommanderDetailBehaviour.COMMANDER_ID_KEY, CommanderId);
    if (Commander != null) {
      bundle.PutObject(CommanderDetailBehaviour.COMMANDER_OBJECT_KEY, Commander);
    }
    // Trigger an emotion event for the commander
    AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterCantJoinGenericFail, CommanderId);

    base.PopScene(sceneName, bundle);
  }

  protected override GamePlayerData GetGamePlayer() {
    GameLobbyData data = GameServiceDataReceiver.CurrentLobbyData;
    if (data == null) {
      return null;
    }
    if (data.GamePlayers == null) {
      return null;
    }
    GamePlayerData gamePlayer = null;
    // Returns the first player on the selected vehicle whose PlayerData is an AI, or null when the
    // lobby, its player map or a match is absent.
    foreach (GamePlayerData player in data.GamePlayers.Values) {
      if (player.VehicleConnectionUUID == AiSelectedVehicle) {
        PlayerData validPlayer = PlayerServiceUtils.GetPlayer(player.GamePlayerId);
        if (validPlayer != null) {
          if (validPlayer.PlayerType == GamePlayerType.GamePlayerTypeAi) {
            DAS.Info("AiBehaviour", "lobby game player: uuid " + string.Format("0x{0:X}", player.VehicleConnectionUUID) + " connection: " + player.ConnectionState + " player: " + PlayerServiceUtils.GetPlayer(player.GamePlayerId));
            gamePlayer = player;
            break;
          }
        }
      }
    }
    return gamePlayer;
  }
}
