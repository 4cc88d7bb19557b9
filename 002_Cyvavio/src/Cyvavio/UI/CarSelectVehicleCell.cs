/*
 * Shows a vehicle's availability on the car-selection screen. Each update sets the status label
 * text, fades the cell background toward 0.4 (dimmed) or 1 (full), switches the buttons through
 * UpdateButtonStates and hides the spinner. DrawUpdate checks the requirement flags first, in the
 * order OverDrive app, app update, firmware update, Corax unlock, and falls through to
 * HandleConnectionStateEvent only when none is set. Both methods do their UI work inside
 * DispatchMain. Both find who occupies the vehicle by matching each lobby game player's
 * VehicleConnectionUUID against the vehicle's UuId.
 */
namespace Cyvavio.UI {
  /// <summary>
  /// View controller for vehicle cells in Car Selection screen
  /// </summary>
  public class CarSelectVehicleCell : BaseVehicleCell {

    /// <summary>
    /// Maps the vehicle's ConnectionState to the cell's look. Connecting is handed to
    /// ShowConnectingState with the current lobby data; the other cases set the label, target
    /// alpha, button state and spinner here.
    /// </summary>
    protected override void HandleConnectionStateEvent(Cyvavio.Models.Vehicle vehicle) {
      DispatchMain(() => {
        // guard against vehicle being null
        if (vehicle == null) {
          DAS.Debug("HandleConnectionStateEvent", "Vehicle is null");
          return;
        }

        switch (vehicle.ConnectionState) {
        // Unavailable and Connected both dim the cell to 0.4 and disable its buttons; only the
        // label text differs.
        case ConnectionState.Unavailable:
          StatusLabel.text = Localization.Get("carSelectDetail.statusLabel.notAvailable").ToUpper();
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          UpdateButtonStates(false);
          Spinner.SetActive(false);
          break;
        case ConnectionState.Connecting:
          ShowConnectingState(vehicle, GameServiceDataReceiver.CurrentLobbyData);
          break;
        case ConnectionState.Connected:
          // show name of player
          if (GameServiceDataReceiver.CurrentLobbyData != null) {
            var gamePlayers = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;

            GamePlayerData gamePlayerData = null;

            // find the game player with the vehicle id
            foreach (var player in gamePlayers.Values) {
              if (player.VehicleConnectionUUID == vehicle.UuId) {
                gamePlayerData = player;
                break;
              }
            }

            // When no game player in the lobby holds this vehicle, the label keeps whatever text
            // it had before.
            if (gamePlayerData != null) {
              // update status label with name of player
              var playerMap = PlayerServiceDataReceiver.GetPlayerDataDict();

              // A player missing from the player map gives plain OCCUPIED. A known player that is
              // neither AI nor remote leaves the label unchanged.
              if (playerMap.ContainsKey(gamePlayerData.GamePlayerId)) {
                PlayerData playerData = playerMap [gamePlayerData.GamePlayerId];

                // AI players are shown by commander name and remote players by their upper-cased
                // PlayerName.
                if (playerData.PlayerType == GamePlayerType.GamePlayerTypeAi) {
                  StatusLabel.text = "OCCUPIED BY " + PlayerServiceUtils.getCommanderName(playerData.GamePlayerId);
                } else if (playerData.PlayerType == GamePlayerType.GamePlayerTypeRemote) {
                  StatusLabel.text = "OCCUPIED BY " + playerData.PlayerName.ToUpper();
                }
              } else {
                StatusLabel.text = "OCCUPIED";
              }
            }
          }

          // These steps run even without lobby data, so a connected vehicle is always dimmed and
          // its buttons disabled.
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          UpdateButtonStates(false);
          Spinner.SetActive(false);
          break;
        // In this branch a low battery flag takes priority over the OverDrive notice; otherwise
        // the label is cleared. The cell is brightened to 1 and its buttons enabled.
        default: // Disconnected
          if (EnumFlags.HasFlag(vehicle.BatteryState, BatteryState.Low)) {
            StatusLabel.text = "LOW BATTERY";
          } else if (NeedsOverDriveApp) {
            StatusLabel.text = "OVERDRIVE APP DOWNLOAD REQUIRED";
          } else {
            StatusLabel.text = string.Empty;
          }
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 1f;
          BackgroundAlphaTween.PlayForward();
          UpdateButtonStates(true);
          Spinner.SetActive(false);
          break;
        }
      });
    }

    /// <summary>
    /// The first requirement flag that is set wins. For example, a vehicle needing both an app
    /// update and a firmware update shows APP UPDATE REQUIRED. These branches dim the cell but
    /// leave the button state as it was.
    /// </summary>
    public override void DrawUpdate() {
      DispatchMain(() => {
        if (NeedsOverDriveApp) {
          StatusLabel.text = "OVERDRIVE APP DOWNLOAD REQUIRED";
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          Spinner.SetActive(false);
        } else if (NeedsAppUpdate) {
          StatusLabel.text = "APP UPDATE REQUIRED";
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          Spinner.SetActive(false);
        } else if (NeedsFirmwareUpdate) {
          StatusLabel.text = "VEHICLE UPDATE AVAILABLE";
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          Spinner.SetActive(false);
        } else if (NeedsCoraxUnlock) {
          // The Corax text is replaced by OCCUPIED BY and a commander name only when the vehicle
          // is connected and the lobby assigns it to an AI player.
          string defaultText = "DEFEAT CORAX TO UNLOCK";
          if (this._Vehicle.ConnectionState == ConnectionState.Connected && GameServiceDataReceiver.CurrentLobbyData != null) {
            var gamePlayers = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;

            GamePlayerData gamePlayerData = null;

            // find the game player with the vehicle id
            foreach (var player in gamePlayers.Values) {
              if (player.VehicleConnectionUUID == this._Vehicle.UuId) {
                gamePlayerData = player;
                break;
              }
            }

            if (gamePlayerData != null && PlayerServiceUtils.isAI(gamePlayerData.GamePlayerId)) {
              defaultText = "OCCUPIED BY " + PlayerServiceUtils.getCommanderName(gamePlayerData.GamePlayerId);
            }
          }
          StatusLabel.text = defaultText;
          BackgroundAlphaTween.SetStartToCurrentValue();
          BackgroundAlphaTween.to = 0.4f;
          BackgroundAlphaTween.PlayForward();
          Spinner.SetActive(false);
        } else {
          // With no requirement pending, the connection-state drawing decides the label and the
          // buttons.
          HandleConnectionStateEvent(this._Vehicle);
        }
      });
    }
  }
}
