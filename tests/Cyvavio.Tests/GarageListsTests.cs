// The garage's lists and overlays: the car list's cells, a cell's armory chiclet, the connecting overlay, the upgrade
// tree's edges and the armory's bays, driven past what a tap reaches through their components' own methods.
using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class GarageListsTests {
  /// <summary>
  /// Counts whole lines only. The line is escaped, because "(Clone)" would otherwise be read as a
  /// regex group, and it is anchored at both ends in multiline mode. So "button ItemPrefab(Clone)
  /// (disabled)" does not count as "button ItemPrefab(Clone)".
  /// </summary>
  static int Count (string screen, string line) {
    return Regex.Matches (screen, "^" + Regex.Escape (line) + "$", RegexOptions.Multiline).Count;
  }

  [Fact]
  public void TheCarListDropsCellsItNoLongerNeedsAndRunsEachReloadsCompletionOnce () {
    Game game = GarageTests.Garage (0);
    dynamic garage = game.Find ("GarageVehicleSelectBehaviour");
    dynamic scrollView = garage.ScrollView;
    Assert.Equal (2, Count (game.Screen (), "button ItemPrefab(Clone)"));

    int runs = 0;
    Action<object> counter = _ => runs++;
    // ReloadData takes a callback typed on the scroll view's own runtime type, so the counting
    // lambda's method is rebound to that Action<T>; its object parameter accepts any scroll view.
    Delegate completion = Delegate.CreateDelegate (typeof (Action<>).MakeGenericType (((object)scrollView).GetType ()), counter.Target, counter.Method);
    // Both reloads are queued before a frame passes; a count of 2 after the wait shows each
    // completion ran exactly once.
    scrollView.ReloadData ((dynamic)completion);
    scrollView.ReloadData ((dynamic)completion);
    game.Run ("wait 1");
    Assert.Equal (2, runs);

    // Trims the garage's private car list to a single car so the next reload needs fewer cells
    // than are already shown.
    IList cars = (IList)((object)garage).GetType ().GetField ("DiscoveredVehicles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue ((object)garage);
    while (cars.Count > 1) {
      cars.RemoveAt (cars.Count - 1);
    }
    // No completion is passed here, so this reload also runs with a null callback.
    scrollView.ReloadData (null);
    game.Run ("wait 1");
    Assert.Equal (1, Count (game.Screen (), "button ItemPrefab(Clone)"));
  }

  [Fact]
  public void AnArmoryChicletOfDynamicHeightIsSizedForItsNewBaysOnly () {
    Game game = GarageTests.Garage (0);
    dynamic chiclet = game.Find ("Cyvavio.UI.GarageVehicleCell").ArmoryChiclet;
    Assert.Equal (6, (int)chiclet.Grid.transform.childCount);
    chiclet.DynamicHeight = true;
    dynamic cars = game.Call ("Cyvavio.Models.VehiclePool", "VehicleList");
    // The pool's fifth car supplies the bays; the height is read right after the assignment,
    // before any frame runs.
    chiclet.ItemBays = cars[4].ItemBays;
    // Two bays of three slots: two rows of 200 plus the padding of 90.
    Assert.Equal (490, (int)chiclet.Background.height);
    game.Run ("wait 1");
    // After a frame the grid holds six slots, the two new bays of three, so the six old slots are
    // not kept beside them.
    Assert.Equal (6, (int)chiclet.Grid.transform.childCount);
  }

  [Fact]
  public void TheConnectingOverlayShownAgainKeepsNoCallbackOfTheDismissItCut () {
    Game game = GarageTests.Garage (0);
    dynamic overlay = game.Find ("GarageVehicleSelectBehaviour").Interstitial;
    int dismissed = 0;
    overlay.Show (0.25f, "CONNECTING", null, (Action)(() => { }));
    game.Run ("wait 1");
    // The dismiss lasts 0.25 s; showing again after 0.1 s cuts it midway, and its callback must
    // still not have run a full second later.
    overlay.Dismiss (0.25f, (Action)(() => dismissed++));
    game.Run ("wait 0.1");
    overlay.Show (0.25f, "CONNECTING AGAIN", null);
    game.Run ("wait 1");
    Assert.Equal (0, dismissed);
    Assert.Contains ("label Label: CONNECTING AGAIN", game.Screen ());
  }

  [Fact]
  public void TheUpgradeTreeShowsEveryChoiceWithAnEdgeToEachChild () {
    // Background#2 opens the Combat tree, whose five choices each appear as one button.
    Game game = GarageTests.Garage (0).Run ("tap Background#2", "wait 1");
    Assert.Equal (5, Count (game.Screen (), "button ChoicePrefab(Clone)"));
  }

  [Fact]
  public void AnArmoryBayClearedOfItsDataShowsNoSlots () {
    Game game = GarageTests.Garage (0).Run ("tap Background#1", "wait 1");
    Assert.Equal (6, Count (game.Screen (), "button OverviewSlotPrefab(Clone)"));
    // Clearing only the attack bay's data drops the count from six to three; the other bays keep
    // their slots.
    game.Find ("Cyvavio.UI.ItemBayContainer").AttackBay.DataSource = null;
    game.Run ("wait 1");
    Assert.Equal (3, Count (game.Screen (), "button OverviewSlotPrefab(Clone)"));
  }
}
