// The developer menu's car pool (job 30): the cars it observes while it is open.
using System;
using Xunit;

public class CarPoolTests : IDisposable {
  public CarPoolTests () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");
  }

  public void Dispose () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
  }

  [Fact]
  public void LeavingThePoolLeavesNoHandlerOnAnyCarItSaw () {
    // The Kourai is pooled and the pool opened again; the Katal is seen but not close, so it gets no cell.
    const ulong Kourai = 0x01c0f1a2b3c40001, Katal = 0x04c0f1a2b3c40003;
    Game game = new Game ().AtHome ("ANN").Run ("tap DevSettingsButton", "tap SettingsButton#1", "wait 1", "tap _vehicleCell(Clone)#1",
      "back", "wait 1", "tap SettingsButton#1", "wait 1");
    Assert.Equal (1, GarageTests.Handlers (game, Kourai, "ProximityEvent", "CarPoolBehaviour"));
    Assert.Equal (1, GarageTests.Handlers (game, Katal, "ProximityEvent", "CarPoolBehaviour"));
    game.Run ("back", "wait 1");
    Assert.Contains ("scene DevSettingsScene", game.Screen ());
    foreach (ulong car in new[] { Kourai, Katal }) {
      foreach (string name in new[] { "NameEvent", "FirmwareVersionEvent", "ConnectionStateEvent", "BatteryStateEvent", "RSSIEvent", "ProximityEvent" }) {
        Assert.Equal (0, GarageTests.Handlers (game, car, name, "CarPoolBehaviour"));
      }
    }
  }
}
