/*
 * Walks a new profile through the first start from boot: the welcome and get-started taps, the OK
 * and a typed nickname reach the skip screen. The tests check how the name is stored (upper-cased,
 * or Player when empty). They also check that playing the tutorial reaches car select under a
 * tutorial navigator, offering only cars that pass the pool's boson filter, and that back on get
 * started pops to welcome.
 */
using Xunit;

public class FirstStartTests {
  private static Game ToSkipScreen (string nickname) {
    return new Game ().Start ().Run ("tap GetStartedButton", "tap GetStartedButton", "tap OkButton", "type NameInput " + nickname);
  }

  [Fact]
  public void NewUserNamesAProfileAndPlaysTheTutorial () {
    Game game = ToSkipScreen ("ann");
    Assert.Contains ("scene TutorialSkipScene", game.Screen ());
    Assert.Equal ("ANN", ((dynamic)game.Call ("ProfileServiceDataReceiver", "GetLocalProfile")).Name);

    game.Run ("tap PlayButton", "wait 2");
    Assert.Contains ("scene CarSelectScene", game.Screen ());
    Assert.Equal ("TutorialNavigator", game.Call ("Navigator", "GetCurrent").GetType ().Name);
    Assert.Contains ("GameTypeName: Tutorial", game.Output);
    dynamic cars = (dynamic)game.Call ("Cyvavio.Models.VehiclePool", "VehicleList");
    // The count check keeps the loop from passing on an empty list.
    Assert.True (cars.Count > 0);
    foreach (object car in cars) {
      Assert.True ((bool)game.Call ("Cyvavio.Models.VehiclePool", "BosonFilter", car));
    }
  }

  [Fact]
  public void EmptyNicknameIsPlayerAndSkipGoesHome () {
    Game game = ToSkipScreen ("");
    Assert.Equal ("Player", ((dynamic)game.Call ("ProfileServiceDataReceiver", "GetLocalProfile")).Name);
    game.Run ("tap HomeButton");
    Assert.Contains ("scene HomeScene", game.Screen ());
  }

  [Fact]
  public void BackOnGetStartedReturnsToWelcome () {
    Game game = new Game ().Start ().Run ("tap GetStartedButton", "tap BackButton");
    Assert.Contains ("POP: TutorialGetStartedScene => TutorialWelcomeScene", game.Output);
    Assert.Contains ("scene TutorialWelcomeScene\nbutton GetStartedButton", game.Screen ());
  }
}
