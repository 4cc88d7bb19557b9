using System.Runtime.InteropServices;
using Xunit;

public class HomeTests {
  [DllImport ("rushhour")]
  private static extern void RushhourStubQueuePushNotification (string title, string message, string dismiss, uint points);

  [Fact]
  public void HomeShowsTheProfileAndEachButtonGoesToItsScreen () {
    Game game = new Game ().AtHome ("ann");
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
    Game none = new Game ().AtHome ("ann");
    none.Run ("wait 2");
    Assert.DoesNotContain ("ResumeButton", none.Screen ());
    Assert.Contains ("label PointsLabel: 0", none.Screen ());

    Game game = new Game ();
    RushhourStubQueuePushNotification ("Bonus", "Ten points for you", "Great", 10);
    game.AtHome ("ann").Run ("wait 3");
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
