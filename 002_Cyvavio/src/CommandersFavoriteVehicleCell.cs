/*
 * A vehicle cell that shows the car from the front and sets its status line from the vehicle's
 * connection state. Updates and connection events both go through one handler, which passes its
 * work to DispatchMain.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Cyvavio.Models;

public class CommandersFavoriteVehicleCell : Cyvavio.UI.BaseVehicleCell
{
  protected override void Awake()
  {
    ShowCarFront = true;
    ShouldSetScale = false;
  }

  public override void UpdateWithVehicle(Vehicle vehicle)
  {
    HandleConnectionStateEvent(vehicle);
  }

  protected override void HandleConnectionStateEvent(Cyvavio.Models.Vehicle vehicle)
  {
    DispatchMain(() =>
    {
      // A null vehicle leaves the label unchanged.
      if (vehicle == null)
      {
        return;
      }

      switch (vehicle.ConnectionState)
      {
        case Cyvavio.ConnectionState.Unavailable:
          if (vehicle.IsFake)
          {
            StatusLabel.text = string.Empty;
          }
          else
          {
            StatusLabel.text = "Unavailable";
          }
          break;
        case Cyvavio.ConnectionState.Connected:
          {
            Dictionary<uint,GamePlayerData> players = GameServiceDataReceiver.CurrentLobbyData.GamePlayers;
            GamePlayerData player = null;
            // Scans every player in the current lobby for the one linked to this vehicle's UUID.
            // If several match, the last one found wins; with no match, the label keeps its
            // previous text.
            foreach(GamePlayerData p in players.Values)
            {
              if(p.VehicleConnectionUUID == vehicle.UuId)
              {
                player = p;
              }
            }

            if(player != null)
            {
              // AI players are named by their commander, and humans by their player name in
              // capitals.
              if(PlayerServiceUtils.isAI(player.GamePlayerId))
              {
                StatusLabel.text = "OCCUPIED BY " + PlayerServiceUtils.getCommanderName(player.GamePlayerId);
              }
              else
              {
                StatusLabel.text = "OCCUPIED BY " + PlayerServiceUtils.GetPlayerName(player.GamePlayerId).ToUpper();
              }
            }
          }
          break;
            default:
          // Every other state shows the overdrive notice for vehicles that need it and clears the
          // label otherwise.
          if (vehicle.IsOverDriveVehicle())
          {
            StatusLabel.text = "OVERDRIVE REQUIRED";
          }
          else
          {
            StatusLabel.text = string.Empty;
          }
          break;
      }
    });
  }

  public void SetStatusText(string text)
  {
    StatusLabel.text = text;
  }
}
