using System.Runtime.InteropServices;
using Xunit;

public class HomeTests {
  [DllImport ("rushhour")]
  private static extern void RushhourStubQueuePushNotification (string title, string message, string dismiss, uint points);

  // A game at home: a named profile that has done the tutorial, booted from the start.
  public static Game AtHome (Game game, string name = "ann") {
    game.Call ("ProfileServiceDataSender", "SetName", name);
    game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    return game.Start ();
  }

  [Fact]
  public void HomeShowsTheProfileAndEachButtonGoesToItsScreen () {
    Game game = AtHome (new Game ());
    string home = game.Screen ();
    foreach (string line in new[] { "label mProfile: ANN", "label PointsLabel: 0", "button ProfileButton", "button MultiplayerButton",
      "button SinglePlayerButton", "button GarageButton", "button GuideButton", "button SettingsButton", "button TutorialButton",
      "button PrivacyLink" }) {
      Assert.Contains (line, home);
    }
    Assert.DoesNotContain ("DevSettingsButton", home);
    Assert.Equal ("avatar_00", game.Find ("HomeBehaviour").ProfileAvatarSprite.sprite2D.name);

    game.Run ("tap GuideButton", "tap PrivacyLink", "tap ProfileButton", "tap BackButton", "tap MultiplayerButton", "tap BackButton",
      "tap SinglePlayerButton", "tap BackButton", "tap SettingsButton", "tap CloseButton", "tap TutorialButton", "tap HomeButton",
      "tap GarageButton");
    Assert.Contains ("OpenURL: http://go.example/privacy", game.Output);
    foreach (string scene in new[] { "ProfileScene", "HostSettingsScene", "GameTypeSelectScene", "ReleaseSettingsScene" }) {
      Assert.Contains ("PUSH: HomeScene => " + scene, game.Output);
      Assert.Contains ("POP: " + scene + " => HomeScene", game.Output);
    }
    Assert.Contains ("PUSH: TutorialSkipScene => HomeScene", game.Output);
    Assert.Contains ("Scene: GarageVehicleSelectScene", game.Output);
  }

  [Fact]
  public void APendingNotificationShowsAndGrantsItsPointsOnce () {
    Game none = AtHome (new Game ());
    none.Run ("wait 2");
    Assert.DoesNotContain ("ResumeButton", none.Screen ());
    Assert.Contains ("label PointsLabel: 0", none.Screen ());

    Game game = new Game ();
    RushhourStubQueuePushNotification ("Bonus", "Ten points for you", "Great", 10);
    AtHome (game).Run ("wait 3");
    string popup = game.Screen ();
    foreach (string line in new[] { "label TitleLabel: BONUS", "label DescriptionLabel: Ten points for you", "label ResumeButtonLabel: GREAT",
      "label PointsLabel: 10" }) {
      Assert.Contains (line, popup);
    }
    game.Run ("tap ResumeButton", "wait 2");
    Assert.DoesNotContain ("BONUS", game.Screen ());
    game.Run ("tap ProfileButton", "tap BackButton");
    Assert.Contains ("label PointsLabel: 10", game.Screen ());
  }
}
