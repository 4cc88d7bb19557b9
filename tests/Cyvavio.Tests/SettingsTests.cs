/*
 * Checks the settings screen against stored state: the version and device ID from the bridge
 * services, slider volumes kept in PlayerPrefs, and the vibration and notification toggles.
 * Game.Call invokes a member by type and member name, so tests seed or read state before and after
 * the scripted taps. Each test builds its own Game and reaches the settings screen from home.
 */
using Xunit;

public class SettingsTests {
  [Fact]
  public void SettingsShowTheAppAndKeepVolumesAndToggles () {
    Game game = new Game ().AtHome ("ann").Run ("tap SettingsButton");
    string id = ((string)game.Call ("Cyvavio.Bridge.ApplicationServices", "GetDeviceID")).ToUpper ();
    string settings = game.Screen ();
    Assert.Contains ("label VersionLabel: V" + game.Call ("Cyvavio.Bridge.ApplicationServices", "GetAppDisplayVersion"), settings);
    // Only the last 12 characters of the upper-cased ID are shown. Math.Max keeps the start at 0
    // for shorter IDs, so an 8-character ID would be shown whole.
    Assert.Contains ("label DeviceIDLabel: " + id.Substring (System.Math.Max (0, id.Length - 12)), settings);
    Assert.Contains ("slider MusicSlider: 1.00", settings);

    // Each toggle is tapped once, so both flip from their defaults before Close saves them.
    game.Run ("slide MusicSlider 0.3", "slide FXSlider 0.4", "slide VOSlider 0.5", "tap VibrationCheckbox", "tap NotificationsCheckbox",
      "tap QuitButton", "tap PrivacyLink", "tap CloseButton");
    // One tap leaves vibration at 1, and the second tap below brings it back to 0. Notifications
    // go off here and back on there.
    Assert.Equal (1, game.Call ("UnityEngine.PlayerPrefs", "GetInt", "Vibration"));
    Assert.False ((bool)game.Call ("ProfileServiceDataSender", "IsPushNotificationEnabled"));
    Assert.Contains ("OpenURL: http://go.vendor.example/privacy", game.Output);

    game.Run ("tap SettingsButton");
    string again = game.Screen ();
    foreach (string line in new[] { "slider MusicSlider: 0.30", "slider FXSlider: 0.40", "slider VOSlider: 0.50" }) {
      Assert.Contains (line, again);
    }
    game.Run ("tap VibrationCheckbox", "tap NotificationsCheckbox", "tap CloseButton");
    Assert.Equal (0, game.Call ("UnityEngine.PlayerPrefs", "GetInt", "Vibration"));
    Assert.True ((bool)game.Call ("ProfileServiceDataSender", "IsPushNotificationEnabled"));
  }

  [Fact]
  public void SavedVolumesReachTheNativeSideAtStartAndComeBackFromIt () {
    Game game = new Game ();
    // Volumes are seeded before the home screen loads, so the settings screen must read them at
    // start. KEY_SOUND_FX is left unset and shows 1.00.
    game.Call ("UnityEngine.PlayerPrefs", "SetFloat", "KEY_MUSIC", 0.2f);
    game.Call ("UnityEngine.PlayerPrefs", "SetFloat", "KEY_SOUND_VO", 0.6f);
    game.AtHome ("ann").Run ("tap SettingsButton");
    string settings = game.Screen ();
    Assert.Contains ("slider MusicSlider: 0.20", settings);
    Assert.Contains ("slider FXSlider: 1.00", settings);
    Assert.Contains ("slider VOSlider: 0.60", settings);

    // Setting the sound volume through AudioController writes KEY_SOUND_FX and leaves the seeded
    // music value untouched.
    game.Call ("AudioController", "SetVolumeSounds", 0.7f);
    Assert.Equal (0.7f, game.Call ("UnityEngine.PlayerPrefs", "GetFloat", "KEY_SOUND_FX"));
    Assert.Equal (0.2f, game.Call ("UnityEngine.PlayerPrefs", "GetFloat", "KEY_MUSIC"));
  }

  [Fact]
  public void TurningNotificationsOffAsksAndNoKeepsThemOn () {
    // Turning notifications off first asks for confirmation. Answering with Resume closes the
    // question and keeps notifications on after Close.
    Game game = new Game ().AtHome ("ann").Run ("tap SettingsButton", "tap NotificationsCheckbox");
    Assert.Contains ("button ResumeButton", game.Screen ());
    game.Run ("tap ResumeButton");
    Assert.DoesNotContain ("button ResumeButton", game.Screen ());
    game.Run ("tap CloseButton");
    Assert.True ((bool)game.Call ("ProfileServiceDataSender", "IsPushNotificationEnabled"));
  }
}
