// The garage (issue 12): browse the cars, rename one, update its firmware, buy and sell upgrades with points.
using System;
using System.Linq;
using System.Reflection;
using Xunit;

public class GarageTests {
  // Home with a profile holding the points, then the garage; its first cell is the first car (Red Kourai), whose
  // chiclets are Background#1 (armory) and #2-#5 (Combat, Chassis, Engine, Energy).
  internal static Game Garage (uint points, Game game = null) {
    // A caller may pass a game already set up; otherwise a fresh one is made. Points are added
    // before home is reached, so the profile already holds them when the garage opens.
    game = game ?? new Game ();
    game.Call ("ProfileServiceDataSender", "AddPoints", points);
    return game.AtHome ("ANN").Run ("tap GarageButton");
  }

  // In the Combat tree the choices are #1 Standard Guns (default), #2 Hot Rounds (200), #3 Weapon Mount (200),
  // #4 Plasma Rounds (400, after Hot Rounds), #5 Twin Weapon Mount (400, after Weapon Mount); the category holds 3.
  internal static readonly string[] BuyHotRounds = { "tap ChoicePrefab(Clone)#2", "tap ActionButton1", "tap ActionButton2", "wait 1" };

  // How many handlers the car ID holds on its event NAME whose object is of the type SCREEN (the car outlives screens).
  internal static int Handlers (Game game, ulong id, string name, string screen) {
    // Looks the car up by its ID, then reads the event's private backing field by name; a null
    // field means the event has no subscriber.
    object car = game.Call ("Cyvavio.Models.Vehicle", "VehicleForUuId", id);
    Delegate handlers = (Delegate)car.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (car);
    // Handlers with no target are skipped, and only those whose target's type name matches are
    // counted, so other screens' handlers are ignored.
    return handlers == null ? 0 : handlers.GetInvocationList ().Count (handler => handler.Target != null && handler.Target.GetType ().Name == screen);
  }

  /// <summary>
  /// The five car events checked for leftover garage handlers.
  /// </summary>
  static readonly string[] CarEvents = { "ConnectionStateEvent", "FirmwareVersionEvent", "BatteryStateEvent", "ItemBaysEvent",
    "UpgradesCategoriesEvent" };

  [Fact]
  public void TheCentredCarHoldsTheGarageHandlersOnceAndNoneAfterTheGarageIsLeft () {
    const ulong RedKourai = 0x01c0f1a2b3c40001;
    Game game = Garage (0);
    // The connection state feeds three handlers of the garage: the cell's refresh, the firmware hook and the name button.
    Assert.Equal (3, Handlers (game, RedKourai, "ConnectionStateEvent", "GarageVehicleSelectBehaviour"));
    // With the Combat tree open over the garage, none of the garage's handlers may remain on any
    // of the five events.
    game.Run ("tap Background#2", "wait 1");
    Assert.All (CarEvents, name => Assert.Equal (0, Handlers (game, RedKourai, name, "GarageVehicleSelectBehaviour")));
    game.Run ("back", "wait 1");
    // Coming back restores exactly three, so re-entering the garage does not add a second set.
    Assert.Equal (3, Handlers (game, RedKourai, "ConnectionStateEvent", "GarageVehicleSelectBehaviour"));
    game.Run ("back", "wait 1");
    Assert.Contains ("scene HomeScene", game.Screen ());
    // Once home is reached, the car holds no garage handler at all.
    Assert.All (CarEvents, name => Assert.Equal (0, Handlers (game, RedKourai, name, "GarageVehicleSelectBehaviour")));
  }

  [Fact]
  public void RenameUpdateFirmwareAndBuyAndSellAnUpgradeFromHome () {
    // Starts with 1000 points so that Hot Rounds at 200 can be bought.
    Game game = Garage (1000);
    Assert.Contains ("label ModelLabel: KOURAI", game.Screen ());
    // The name is typed as "Speedy" and shown in capitals.
    game.Run ("tap VehicleNameButton", "type NameInput Speedy", "wait 1");
    Assert.Contains ("label VehicleNameLabel: SPEEDY", game.Screen ());

    // Two right taps centre the third car, the one whose status asks for an update.
    game.Run ("tap ScrollViewButtonRight", "tap ScrollViewButtonRight");
    Assert.Contains ("label StatusLabel: TAP TO UPDATE VEHICLE", game.Screen ());
    game.Run ("tap ItemPrefab(Clone)");
    Assert.Contains ("label OTALabel: UPDATE SUCCESS", game.Screen ());
    // The success label shows at once; three seconds later the update prompt is gone.
    game.Run ("wait 3");
    Assert.DoesNotContain ("TAP TO UPDATE VEHICLE", game.Screen ());

    game.Run ("tap Background#2", "wait 1");
    Assert.Contains ("label UpgradeCategoryNameLabel: COMBAT SYSTEM", game.Screen ());
    game.Run ("tap ChoicePrefab(Clone)#2");
    Assert.Contains ("label StateLabel: AVAILABLE", game.Screen ());
    game.Run ("tap DismissButton").Run (BuyHotRounds).Run ("tap ChoicePrefab(Clone)#2");
    string bought = game.Screen ();
    // Buying Hot Rounds for 200 leaves 1000 - 200 = 800, and the choice now offers a refund of
    // 100.
    Assert.Contains ("label PointsLabel: 800", bought);
    Assert.Contains ("label StateLabel: REFUND", bought);
    Assert.Contains ("label ActionButton1Label: +100", bought);
    game.Run ("tap ActionButton1", "tap ActionButton2", "wait 1", "tap ChoicePrefab(Clone)#2");
    // Selling refunds the 100: 800 + 100 = 900.
    Assert.Contains ("label PointsLabel: 900", game.Screen ());
    game.Run ("back", "back", "wait 1");
    // After both backs, the screen dump must begin with the garage scene.
    Assert.StartsWith ("scene GarageVehicleSelectScene", game.Screen ());
  }

  [Fact]
  public void AnUpgradeNeedsItsParentAndThePoints () {
    // With 300 points, choice #5 needs Weapon Mount, which is not owned, so the dialog names the
    // missing parent and offers no second action.
    Game game = Garage (300).Run ("tap Background#2", "wait 1", "tap ChoicePrefab(Clone)#5", "tap ActionButton1");
    string locked = game.Screen ();
    Assert.Contains ("label TitleLabel: WEAPON MOUNT REQUIRED", locked);
    Assert.DoesNotContain ("ActionButton2", locked);
    // ActionButton1 closes the warning and DismissButton closes the detail. Buying Hot Rounds then
    // leaves 300 - 200 = 100, short of the 400 that Plasma Rounds costs.
    game.Run ("tap ActionButton1", "tap DismissButton").Run (BuyHotRounds).Run ("tap ChoicePrefab(Clone)#4", "tap ActionButton1");
    string expensive = game.Screen ();
    Assert.Contains ("label PointsLabel: 100", expensive);
    Assert.Contains ("label TitleLabel: NOT ENOUGH POINTS", expensive);
    Assert.DoesNotContain ("ActionButton2", expensive);
  }

  [Fact]
  public void OnlyALeafSellsAndAFullCategoryTakesNoMore () {
    // Buys Hot Rounds (1000 - 200 = 800) and then Plasma Rounds (800 - 400 = 400). Hot Rounds now
    // has a bought child, so selling it is refused.
    Game game = Garage (1000).Run ("tap Background#2", "wait 1").Run (BuyHotRounds)
      .Run ("tap ChoicePrefab(Clone)#4", "tap ActionButton1", "tap ActionButton2", "wait 1", "tap ChoicePrefab(Clone)#2", "tap ActionButton1");
    Assert.Contains ("label TitleLabel: CANNOT SELL", game.Screen ());
    // Standard Guns, Hot Rounds and Plasma Rounds fill the three slots, so Weapon Mount is
    // refused.
    game.Run ("tap ActionButton1", "tap DismissButton", "tap ChoicePrefab(Clone)#3", "tap ActionButton1");
    string full = game.Screen ();
    Assert.Contains ("label TitleLabel: SLOTS FULL", full);
    Assert.Contains ("label Label: 3/3 UPGRADES", full);
    // Selling the leaf Plasma Rounds refunds half of its 400: 400 + 200 = 600, and one slot is
    // freed.
    game.Run ("tap ActionButton1", "tap DismissButton", "tap ChoicePrefab(Clone)#4", "tap ActionButton1", "tap ActionButton2", "wait 1");
    game.Run ("tap ChoicePrefab(Clone)#4");
    string sold = game.Screen ();
    Assert.Contains ("label PointsLabel: 600", sold);
    Assert.Contains ("label Label: 2/3 UPGRADES", sold);
  }

  [Fact]
  public void TheCarKeepsItsNewNameAndAnEmptyNameGivesTheModel () {
    // Leaves for home and comes back, so the name is read again in a new garage screen.
    Game game = Garage (0).Run ("tap VehicleNameButton", "type NameInput Speedy", "wait 1", "back", "wait 1", "tap GarageButton");
    Assert.Contains ("label VehicleNameLabel: SPEEDY", game.Screen ());
    // Submitting no text leaves the label showing the model name.
    game.Run ("tap VehicleNameButton", "type NameInput", "wait 1");
    Assert.Contains ("label VehicleNameLabel: KOURAI", game.Screen ());
  }

  [Fact]
  public void LeavingTheGarageDisconnectsTheCarItConnected () {
    // Enters and leaves the Combat tree and then the garage, then opens car select for solo play.
    Game game = Garage (0).Run ("tap Background#2", "wait 1", "back", "wait 1", "back", "wait 1", "tap SinglePlayerButton", "tap NextButton");
    Assert.Contains ("label VehicleNameLabel: RED KOURAI", game.Screen ());
    // The trailing newline means the start button carries no "(disabled)" mark, so the first car
    // can be chosen again.
    Assert.Contains ("button StartButton\n", game.Screen ());
  }
}
