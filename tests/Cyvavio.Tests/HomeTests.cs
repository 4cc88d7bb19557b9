/*
 * Drives the home screen through the test game: its labels and buttons, where each button leads, a
 * pending notification, a start with no profile, and the sprite picks of the car animation. Scene
 * changes are read from the Output log, which holds every push and pop of a run. The notification
 * is queued in the native stub before home is reached. The sprite test runs on a temporary copy of
 * the resources, which it deletes afterwards.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;

public class HomeTests {
  /// <summary>
  /// Queues a notification in the native stub; the test calls it before AtHome, so home finds the
  /// notification pending.
  /// </summary>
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

    // Each tap out is followed by the tap that returns home (Back, Close or Home), so each
    // following button is tapped on home.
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
    // A baseline game with nothing queued: after two seconds there is no popup and no points.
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
    // After a round trip through the profile screen the points still read 10, not 20, so the grant
    // was not repeated.
    game.Run ("tap ProfileButton", "tap BackButton");
    Assert.Contains ("label PointsLabel: 10", game.Screen ());
  }

  [Fact]
  public void HomeStartedBeforeAnyProfileStillSetsUpItsButtons () {
    // Start opens the home scene directly without AtHome, so no profile has been created.
    Game game = new Game ().Start ("HomeScene");
    Assert.Contains ("label SettingsLabel: SETTINGS", game.Screen ());
    game.Run ("tap SettingsButton");
    Assert.Contains ("Scene: ReleaseSettingsScene", game.Output);
  }

  // With four car sprites for three cars, each cycle of the car animation gives its cars three different sprites.
  [Fact]
  public void CarsOfOneAnimationCycleNeverShareASprite () {
    Game game = new Game ();
    string resources = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
    string source = Path.Combine (System.AppContext.BaseDirectory, "Resources");
    try {
      foreach (string file in Directory.GetFiles (source, "*", SearchOption.AllDirectories)) {
        string copy = Path.Combine (resources, Path.GetRelativePath (source, file));
        Directory.CreateDirectory (Path.GetDirectoryName (copy));
        File.Copy (file, copy);
      }
      string cars = Path.Combine (resources, "Textures", "HomeAnimCars");
      // Copying one car sprite under a new name gives four sprites for the three cars.
      File.Copy (Path.Combine (cars, "vehicle_rho.png"), Path.Combine (cars, "vehicle_zeta.png"));
      // Points the host at the copied resources through its static field.
      game.TypeOf ("UnityEngine.Host").GetField ("ResourcesPath").SetValue (null, resources);
      // 120 seconds leaves room for at least five cycles of three picks.
      game.AtHome ("ann").Run ("wait 120");
      string[] picks = Regex.Matches (game.Output, "InitCarAnimations: (\\w+)").Select (m => m.Groups[1].Value).ToArray ();
      Assert.True (picks.Length >= 15, string.Join (" ", picks));
      // Picks are grouped three at a time from the first one; for example a b c a d b passes,
      // while a b a fails.
      for (int cycle = 0; cycle + 3 <= picks.Length; cycle += 3) {
        Assert.Equal (3, picks.Skip (cycle).Take (3).Distinct ().Count ());
      }
    } finally {
      Directory.Delete (resources, true);
    }
  }
}
