/*
 * Exercises the developer menu: the car pool filter, the Corax lock toggles, commander stars and
 * audio, and the game log list. xUnit builds a new instance for each test, so the constructor sets
 * CYVAVIO_DEV_SETTINGS before any Game is built and Dispose clears it afterwards. The helpers
 * reach the menu from home, find a pool row by its identifier text, and walk back to solo car
 * select to see which cars the filter leaves.
 */
using System;
using System.Linq;
using Xunit;

// Each test runs with the developer setting on.
public class DevToolsTests : IDisposable {
  // The developer menu's buttons, in the order it lists them.
  private const string CarPool = "tap SettingsButton#1", GameLog = "tap SettingsButton#5", UnlockCorax = "tap SettingsButton#8",
    LockCorax = "tap SettingsButton#9", Stars = "tap SettingsButton#10", CommanderAudio = "tap SettingsButton#11";

  public DevToolsTests () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");
  }

  public void Dispose () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
  }

  // Home with a profile, then its developer button.
  private static Game DevMenu () {
    return new Game ().AtHome ("ANN").Run ("tap DevSettingsButton");
  }

  // The tap on the car pool's row whose identifier shows TEXT (each row has one identifier label).
  private static string TapCar (Game game, string text) {
    // Only identifier labels are kept, so their positions follow the cells' tap order. FindIndex
    // is zero-based while taps count from 1, so index 0 becomes #1; text that matches no row gives
    // index -1 and so #0.
    string[] rows = game.Screen ().Split ('\n').Where (line => line.StartsWith ("label _identifierLabel")).ToArray ();
    return "tap _vehicleCell(Clone)#" + (Array.FindIndex (rows, line => line.Contains (text)) + 1);
  }

  // From the developer menu: back home, then play solo to car select.
  private static string CarSelect (Game game) {
    // The screen is read after a one-second wait at car select, so callers see which cars the pool
    // left selectable.
    return game.Run ("back", "tap SinglePlayerButton", "tap NextButton", "wait 1").Screen ();
  }

  private static dynamic Lobby (Game game) {
    // The current lobby data is a static property, so Game.Call reaches it through its get_
    // accessor method.
    return game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData");
  }

  [Fact]
  public void DeveloperMenuPoolsOneCarUnlocksCoraxAndPlaysACommanderLine () {
    Game game = DevMenu ().Run (CarPool);
    // Pooling only the Corax row leaves car select showing that car alone, so no right scroll
    // button appears. On the audio page, Button#8 and then Button#1 play a commander line that the
    // output must log.
    game.Run (TapCar (game, "Corax"), "back", UnlockCorax, CommanderAudio, "tap Button#8", "tap Button#1", "back");
    Assert.Contains ("playing CEE_CharacterSelected Rook", game.Output);
    string screen = CarSelect (game);
    Assert.Contains ("ModelLabel: CORAX", screen);
    Assert.Contains ("StartButtonLabel: SELECT", screen);
    Assert.DoesNotContain ("ScrollViewButtonRight", screen);

    // Two backs reach home, and the menu's lock button relocks the car, so the same car select now
    // shows LOCKED.
    game.Run ("tap BackButton", "tap BackButton", "tap DevSettingsButton", LockCorax);
    Assert.Contains ("StartButtonLabel: LOCKED", CarSelect (game));
  }

  [Fact]
  public void PoolReopensWithItsCarsAndAnEmptyPoolOffersEveryCar () {
    Game game = DevMenu ().Run (CarPool);
    game.Run (TapCar (game, "Corax"), "back", CarPool);
    dynamic pool = game.Find ("CarPoolBehaviour");
    // Reopening the pool shows one child in its grid, the pooled car, while the screen still lists
    // other rows.
    Assert.Equal (1, pool._poolGrid.transform.childCount);
    Assert.Contains ("0001 Kourai", game.Screen ());

    // Tapping the pooled row again takes it out. With the filter empty, car select offers more
    // than one car again.
    game.Run (TapCar (game, "Corax"), "back");
    Assert.Empty ((System.Collections.IEnumerable)game.Call ("Cyvavio.Bridge.VehicleServices", "GetFilter"));
    string screen = CarSelect (game);
    Assert.Contains ("ModelLabel: KOURAI", screen);
    Assert.Contains ("ScrollViewButtonRight", screen);
  }

  [Fact]
  public void StarsCycleThroughEachRankBackToNone () {
    Game game = DevMenu ().Run (Stars, "tap _deleteButton", "tap Button#1");
    dynamic stars = game.Find ("DevCommanderStarsBehaviour").MyCommanderModule.StarsModule;
    // A star counts as shown when its sprite is the full-star sprite. The lambda rereads the
    // sprites on each call, so it reflects the latest tap.
    Func<int> shown = () => {
      int full = 0;
      foreach (dynamic star in stars.Stars) {
        full += star.sprite2D == stars.StarFullSprite ? 1 : 0;
      }
      return full;
    };
    Assert.Equal (0, shown ());
    // Each tap on _deleteButton moves the rank one step: 1, 2, 3 and then back to 0.
    foreach (int expected in new[] { 1, 2, 3, 0 }) {
      game.Run ("tap _deleteButton");
      Assert.Equal (expected, shown ());
    }
  }

  [Fact]
  public void LogListsNewestFirstReplaysAndDeletesOnlyOnConfirm () {
    Game game = DevMenu ();
    // Two create, start and normal-end rounds leave two logs, game-001 and game-002.
    for (int i = 0; i < 2; i++) {
      game.Call ("GameServiceDataSender", "SendCreateLocalGame");
      game.Call ("GameServiceDataSender", "SendStartGame");
      game.Call ("GamepadDataSender", "RequestNormalGameEnd");
    }
    game.Run ("wait 1", GameLog);
    string screen = game.Screen ();
    int newest = screen.IndexOf ("_LogName: game-002");
    // The newest log must be listed before the older one; if the check fails, the screen is shown
    // as the message.
    Assert.True (newest >= 0 && newest < screen.IndexOf ("_LogName: game-001"), screen);

    ulong ended = Lobby (game).GameId;
    // Because the newest log is listed first, row 2 is game-001, and replaying it must give the
    // lobby a new game id.
    game.Run ("tap _PlayButton#2", "wait 1");
    Assert.NotEqual (ended, (ulong)Lobby (game).GameId);
    Assert.Contains ("Button pressed for game-001", game.Output);

    // Two delete taps without a confirm must keep both logs, while a delete followed by confirm
    // removes all of them.
    game.Run ("tap _deleteButton", "tap _deleteButton");
    Assert.Equal (2u, game.Call ("GameLogBehaviour", "NativeMetaGameGetNumGameLogs"));
    game.Run ("tap _deleteButton", "tap _confirmButton");
    Assert.Equal (0u, game.Call ("GameLogBehaviour", "NativeMetaGameGetNumGameLogs"));
    Assert.DoesNotContain ("_LogName", game.Screen ());
  }
}
