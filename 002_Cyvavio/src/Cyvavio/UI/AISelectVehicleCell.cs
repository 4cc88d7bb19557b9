/*
 * A vehicle-selection cell that also reports which player, human or AI, holds a connected vehicle.
 * DrawUpdate checks blocking conditions in a fixed priority order. Only the Corax-unlock and
 * normal paths go on to HandleConnectionStateEvent, which sets the status text, background fade,
 * buttons and spinner from the vehicle's connection state. Both methods do their UI work inside
 * DispatchMain.
 */
using System;
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio.UI {
  public class AISelectVehicleCell : BaseVehicleCell {


    protected override void HandleConnectionStateEvent(Vehicle vehicle)
    {
      DispatchMain( () => {
          // The null check runs inside the queued action, when it executes.
          if (vehicle == null) {
            return;
          }
          switch (vehicle.ConnectionState) {
          // Unavailable and Connected both dim the background to 0.4 alpha and disable the
          // buttons. Only the default case restores full alpha and enables them.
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

            var players = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;
            GamePlayerData occupyingPlayer = null;
            // Every lobby player is scanned, so if several match, the last one wins. If none
            // match, StatusLabel keeps its previous text.
            foreach (var player in players.Values) {
              if (player.VehicleConnectionUUID == vehicle.UuId) {
                occupyingPlayer = player;
              }
            }

            if (occupyingPlayer != null) {
              if (PlayerServiceUtils.isAI(occupyingPlayer.GamePlayerId)) {
                StatusLabel.text = "OCCUPIED BY " + PlayerServiceUtils.getCommanderName(occupyingPlayer.GamePlayerId);
              }
              else {
                StatusLabel.text = "OCCUPIED BY " + PlayerServiceUtils.GetPlayerName(occupyingPlayer.GamePlayerId).ToUpper();
              }
            }

            BackgroundAlphaTween.SetStartToCurrentValue();
            BackgroundAlphaTween.to = 0.4f;
            BackgroundAlphaTween.PlayForward();
            UpdateButtonStates(false);
            Spinner.SetActive(false);
            break;

          default:
            // Any other connection state lands here, and a low-battery flag takes priority over an
            // empty status.
            if (EnumFlags.HasFlag(vehicle.BatteryState, BatteryState.Low)) {
              StatusLabel.text = "LOW BATTERY";
            }
            else {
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

    public override void DrawUpdate()
    {
      DispatchMain( () => {
          // The first true flag wins. For example, with both NeedsAppUpdate and
          // NeedsFirmwareUpdate set, the cell shows "APP UPDATE REQUIRED". These first three
          // branches leave the button states as they were.
          if (NeedsOverDriveApp)
          {
            StatusLabel.text = "OVERDRIVE APP DOWNLOAD REQUIRED";
            BackgroundAlphaTween.SetStartToCurrentValue();
            BackgroundAlphaTween.to = 0.4f;
            BackgroundAlphaTween.PlayForward();
            Spinner.SetActive(false);
          }
          else if (NeedsAppUpdate)
          {
            StatusLabel.text = "APP UPDATE REQUIRED";
            BackgroundAlphaTween.SetStartToCurrentValue();
            BackgroundAlphaTween.to = 0.4f;
            BackgroundAlphaTween.PlayForward();
            Spinner.SetActive(false);
          }
          else if (NeedsFirmwareUpdate)
          {
            StatusLabel.text = "VEHICLE UPDATE AVAILABLE";
            BackgroundAlphaTween.SetStartToCurrentValue();
            BackgroundAlphaTween.to = 0.4f;
            BackgroundAlphaTween.PlayForward();
            Spinner.SetActive(false);
          }
          else if (NeedsCoraxUnlock)
          {
            // This branch skips UpdateLabels so the unlock text stays in LevelLabel.
            // HandleConnectionStateEvent writes only StatusLabel.
            LevelLabel.text = "DEFEAT CORAX TO UNLOCK";
            HandleConnectionStateEvent(_Vehicle);
          }
          else
          {
            base.UpdateLabels();
            HandleConnectionStateEvent(_Vehicle);
          }
        });
    }
  }

}
