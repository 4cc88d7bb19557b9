// The armory (issue 13): buy, equip, unequip and move items in a car's item bays, and save.
using System.Linq;
using Xunit;

public class ArmoryTests {
  // In the overview OverviewSlotPrefab(Clone)#1-#3 are the weapon slots and #4-#6 the support slots. A bay's edit mode
  // lists its items (EditSlotPrefab(Clone)#1, #2, ...), equipped ones first, then owned ones, then those for sale, each
  // with its action (UNEQUIP for the item in the slot being edited, EQUIP, FIXED or the price), as "NAME ACTION, ...".
  static string Items (Game game) {
    object[] slots = (object[])game.Call ("UnityEngine.Object", "FindObjectsOfType", ((object)game.Find ("Cyvavio.UI.ItemBayDetailSlot")).GetType ());
    return string.Join (", ", slots.Select (slot => { dynamic item = slot; return (string)item.ItemNameLabel.text + " " + item.ActionButtonLabel.text; }));
  }

  // Taps the item at ROW open, then its action button.
  static string[] Act (int row) {
    return new[] { "tap EditSlotPrefab(Clone)#" + row, "tap ActionButton" };
  }

  [Fact]
  public void BuyEquipUnequipAndMoveWeaponsAndKeepThemFromTheGarage () {
    // A second weapon slot from the Weapon Mount upgrade; the Kourai starts with the Blaster in the first one.
    Game game = GarageTests.Garage (1000).Run ("tap Background#2", "wait 1", "tap ChoicePrefab(Clone)#3", "tap ActionButton1",
      "tap ActionButton2", "wait 1", "back", "wait 1", "tap Background#1", "wait 1", "tap OverviewSlotPrefab(Clone)#2", "wait 1");
    Assert.Equal ("BLASTER EQUIP, CANNON 300, MISSILE 500, TRACTOR BEAM 400", Items (game));
    game.Run (Act (2)).Run ("tap ActionButton2", "wait 1");
    Assert.Contains ("label PointsLabel: 500", game.Screen ());
    game.Run ("tap OverviewSlotPrefab(Clone)#1", "wait 1");
    Assert.Equal ("BLASTER UNEQUIP, CANNON EQUIP, MISSILE 500, TRACTOR BEAM 400", Items (game));
    game.Run (Act (1)).Run ("wait 1", "tap OverviewSlotPrefab(Clone)#1", "wait 1");
    Assert.Equal ("CANNON EQUIP, BLASTER EQUIP, MISSILE 500, TRACTOR BEAM 400", Items (game));
    game.Run (Act (1)).Run ("wait 1", "tap OverviewSlotPrefab(Clone)#4", "wait 1").Run (Act (4)).Run ("wait 1");
    Assert.Contains ("label TitleLabel: NOT ENOUGH POINTS", game.Screen ());

    game.Run ("back", "wait 1", "back", "wait 1", "back", "wait 1");
    Assert.StartsWith ("scene GarageVehicleSelectScene", game.Screen ());
    game.Run ("tap Background#1", "wait 1", "tap OverviewSlotPrefab(Clone)#1", "wait 1");
    Assert.Equal ("CANNON UNEQUIP, BLASTER EQUIP, MISSILE 500, TRACTOR BEAM 400", Items (game));
    game.Run ("back", "wait 1", "tap OverviewSlotPrefab(Clone)#2", "wait 1");
    Assert.Equal ("CANNON EQUIP, BLASTER EQUIP, MISSILE 500, TRACTOR BEAM 400", Items (game));
  }

  [Fact]
  public void ALockedSlotAndTheLastItemOfABayExplainThemselves () {
    Game game = GarageTests.Garage (0).Run ("tap Background#1", "wait 1", "tap OverviewSlotPrefab(Clone)#2", "wait 1");
    Assert.Contains ("label TitleLabel: SLOT LOCKED", game.Screen ());
    game.Run ("back", "wait 1", "tap OverviewSlotPrefab(Clone)#4", "wait 1").Run (Act (1)).Run ("wait 1");
    Assert.Contains ("label TitleLabel: LAST ITEM", game.Screen ());
    game.Run ("back", "wait 1", "back", "wait 1");
    Assert.Contains ("label TitleLabel: ARMORY", game.Screen ());
    game.Run ("tap OverviewSlotPrefab(Clone)#4", "wait 1");
    Assert.StartsWith ("SHIELD UNEQUIP", Items (game));
    game.Run ("back", "wait 1", "back", "wait 1");
    Assert.StartsWith ("scene GarageVehicleSelectScene", game.Screen ());
  }

  [Fact]
  public void TheCoraxFixedItemKeepsItsSlot () {
    Game game = new Game ();
    game.Call ("ProfileServiceDataSender", "UnlockCoraxOverride");
    GarageTests.Garage (1000, game).Run ("tap ScrollViewButtonRight", "tap ScrollViewButtonRight", "tap ScrollViewButtonRight",
      "tap Background#1", "wait 1", "tap OverviewSlotPrefab(Clone)#1", "wait 1").Run (Act (1)).Run ("wait 1");
    Assert.Contains ("label TitleLabel: EQUIP LANCE", game.Screen ());
    game.Run ("tap ActionButton1", "wait 1").Run (Act (3)).Run ("tap ActionButton2", "wait 1");
    Assert.Equal ("LANCE FIXED, BLASTER EQUIP, CANNON EQUIP, MISSILE 500, TRACTOR BEAM 400", Items (game));
    game.Run (Act (3)).Run ("wait 1");
    Assert.Contains ("label TitleLabel: FIXED SLOT", game.Screen ());
  }

  [Fact]
  public void AnArmoryWithoutAProTipTakesTapsAgainBackInTheOverview () {
    Game game = GarageTests.Garage (0).Run ("tap Background#1", "wait 1");
    game.Find ("GarageItemBayBehaviour").ProTipView = null;
    game.Run ("tap OverviewSlotPrefab(Clone)#1", "wait 1", "back", "wait 1", "tap OverviewSlotPrefab(Clone)#4", "wait 1");
    Assert.DoesNotContain ("error: touch is off", game.Output);
    Assert.StartsWith ("SHIELD UNEQUIP", Items (game));
  }
}
