/*
 * Covers playing with friends from both sides: as a host choosing guests on host setup, and as a
 * guest following a host to car select. Every test builds a new profile from boot and reaches host
 * settings; host tests then tap IWillButton and guest tests tap MyFriendButton. Two tests steer
 * the native side through temporary files named by native environment variables, and they unset
 * and delete these in finally blocks so that later tests see the defaults. The checks read player
 * connection states and the lobby size through the game's static helpers.
 */
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public class FriendsTests {
  /// <summary>
  /// Declared from the same native library the game uses. One test calls it and then expects a
  /// host-disconnected lobby failure.
  /// </summary>
  [DllImport ("rushhour")]
  private static extern void RushhourStubHostDisconnects ();

  // From the program's start: a new profile, then Home's "play with friends".
  private static Game ToHostSettings () {
    return new Game ().Start ().Run ("tap GetStartedButton", "tap GetStartedButton", "tap OkButton", "type NameInput bob",
                                     "tap HomeButton", "tap MultiplayerButton");
  }

  // Taps the row of the guest NAME on host setup (rows are counted as `show` lists them).
  private static void TapGuest (Game game, string name) {
    string screen = game.Screen ();
    // Each guest row begins with its button line, so counting those lines up to the name label
    // gives the row's tap number. The first match is tapped, and a name that is not listed fails
    // the test with the screen.
    int row = 0;
    foreach (string line in screen.Split ('\n')) {
      row += line == "button AvailablePlayer(Clone)" ? 1 : 0;
      if (line == "label PlayerName: " + name) {
        game.Run ("tap AvailablePlayer(Clone)#" + row);
        return;
      }
    }
    Assert.Fail (name + " is not listed:\n" + screen);
  }

  private static string State (Game game, byte id) {
    // GetPlayer takes a byte id, so callers' constant ints convert to byte, and the state enum is
    // compared by its name.
    return ((dynamic)game.Call ("PlayerServiceUtils", "GetPlayer", id)).ConnectionState.ToString ();
  }

  private static int LobbySize (Game game) {
    // Throws when there is no lobby data, because the dynamic access reads GamePlayers from null.
    return ((dynamic)game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData")).GamePlayers.Count;
  }

  [Fact]
  public void HostInvitesKicksAndInvitesGuestsThenChoosesTheGame () {
    Game game = ToHostSettings ().Run ("tap IWillButton");
    string screen = game.Screen ();
    string wifi = (string)game.Call ("Cyvavio.Bridge.ApplicationServices", "GetWifiSSIDName");
    // The title depends on Wi-Fi: an empty network name must show the enable prompt instead of a
    // network name.
    Assert.Contains (wifi == "" ? "PLEASE ENABLE WIFI" : "LOOKING FOR PLAYERS ON " + wifi, screen);
    Assert.Contains ("label PlayerName: MAYA", screen);
    Assert.Contains ("label PlayerName: TOBI", screen);
    Assert.Contains ("button DoneButton (disabled)", screen);
    Assert.Equal (7u, ((dynamic)game.Call ("PlayerServiceUtils", "GetPlayer", (byte)2)).AvatarId);

    // The same row toggles: the first tap connects the guest, and the second disconnects it,
    // leaving only the host in the lobby.
    TapGuest (game, "MAYA");
    Assert.Equal ("PlayerConnectionStateConnected", State (game, 2));
    TapGuest (game, "MAYA");
    Assert.Equal ("PlayerConnectionStateDisconnected", State (game, 2));
    Assert.Equal (1, LobbySize (game));
    // A guest sent away is listed again as available, unticked, and can be invited again.
    screen = game.Screen ();
    // Exactly one row must remain for the kicked guest, so that guest is not listed twice.
    Assert.Single (screen.Split ('\n'), line => line == "label PlayerName: MAYA");
    Assert.Contains ("label PlayerName: MAYA\nsprite Checkbox: UI_checkbox-button-unselected", screen);

    TapGuest (game, "MAYA");
    TapGuest (game, "TOBI");
    // The host plus two invited guests gives a lobby of 3.
    Assert.Equal (3, LobbySize (game));
    game.Run ("tap DoneButton");
    Assert.Contains ("scene GameTypeSelectScene", game.Screen ());
  }

  // The guest takes the first free car, which is low and on its charger: its lobby slot shows the warning.
  [Fact]
  public void GuestCarLowAndOnChargerShowsTheWarningInTheLobby () {
    string cars = Path.GetTempFileName ();
    // The second vehicle entry is marked low+charging, which the lobby slot must reflect.
    File.WriteAllText (cars, "01c0f1a2b3c40001 1 Red_Kourai 2a10 normal\n02c0f1a2b3c40002 2 Blue_Boson 2a10 low+charging\n");
    Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", cars);
    // The variable is set before the Game is built inside try, and finally unsets it and deletes
    // the file even when an assert fails.
    try {
      Game game = ToHostSettings ().Run ("tap IWillButton");
      TapGuest (game, "MAYA");
      game.Run ("tap DoneButton", "tap NextButton", "tap StartButton", "wait 4");
      Assert.Contains ("label ProfileLabel: MAYA\nlabel VehicleLabel: LEVEL 4 [b]BOSON\nlabel StatusLabel: CAR ON CHARGER", game.Screen ());
      // The guest's module is taken at index 1 of FindObjectsOfType's result, and the name check
      // on the next line confirms that it is the guest's slot.
      dynamic slot = ((object[])game.Call ("UnityEngine.Object", "FindObjectsOfType", game.Find ("PreGamePlayerModule").GetType ()))[1];
      Assert.Equal ("MAYA", slot.ProfileLabel.text);
      // With the car on its charger, the status label shows in place of the vehicle label, and the
      // name turns red (1, 0, 0, 1).
      Assert.True (slot.StatusLabel.enabled);
      Assert.False (slot.VehicleLabel.enabled);
      Assert.Equal (game.New ("UnityEngine.Color", 1f, 0f, 0f, 1f), slot.ProfileLabel.color);
    } finally {
      Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", null);
      File.Delete (cars);
    }
  }

  [Fact]
  public void GuestNotInvitedIsLostWhenTheHostStopsChoosingAndBackLeavesSetup () {
    Game game = ToHostSettings ().Run ("tap IWillButton");
    TapGuest (game, "TOBI");
    game.Run ("tap DoneButton");
    // When only the second listed guest is chosen and Done is tapped, the other guest becomes
    // unavailable while the chosen one stays connected.
    Assert.Equal ("PlayerConnectionStateUnavailable", State (game, 2));
    Assert.Equal ("PlayerConnectionStateConnected", State (game, 3));

    // One back returns to the guest list with the other guest shown again. A second back leaves
    // setup, and no lobby data remains.
    game.Run ("tap BackButton");
    Assert.Contains ("label PlayerName: MAYA", game.Screen ());
    game.Run ("tap BackButton");
    Assert.Contains ("scene HostSettingsScene", game.Screen ());
    Assert.Null (game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData"));
  }

  [Fact]
  public void AfterBackingOutOfHostingBackOnOtherScreensGoesOneStep () {
    // After hosting is backed out, back on the medals page goes one step, to the profile.
    Game game = ToHostSettings ().Run ("tap IWillButton", "tap BackButton", "tap BackButton", "tap ProfileButton", "tap MedalsButton", "tap BackButton");
    Assert.Contains ("scene ProfileScene", game.Screen ());
  }

  [Fact]
  public void GuestOnAnotherVersionGetsThePopupInsteadOfAnInvite () {
    string peers = Path.GetTempFileName ();
    File.WriteAllText (peers, "2 MAYA 7 0.9.0 rushhour\n");
    Game.SetNativeEnvironment ("RUSHHOUR_PEERS", peers);
    try {
      Game game = ToHostSettings ().Run ("tap IWillButton");
      // No OK popup exists before the tap, so the later one comes from the invite. The guest then
      // stays connecting and the lobby keeps only the host.
      Assert.DoesNotContain ("OkButton", game.Screen ());
      TapGuest (game, "MAYA");
      Assert.Contains ("button OkButton", game.Screen ());
      Assert.Equal ("PlayerConnectionStateConnecting", State (game, 2));
      Assert.Equal (1, LobbySize (game));
    } finally {
      Game.SetNativeEnvironment ("RUSHHOUR_PEERS", null);
      File.Delete (peers);
    }
  }

  [Fact]
  public void GuestFollowsTheHostToCarSelectAndBackReturnsToHostSettings () {
    // As a guest, the profile goes straight to car select, and the output logs the host's
    // player-selection state.
    Game game = ToHostSettings ().Run ("tap MyFriendButton");
    Assert.Contains ("scene CarSelectScene", game.Screen ());
    Assert.Contains ("HostState: HostPreGameLobbyStatePlayerSelection", game.Output);
    Assert.Equal ("MAYA", ((dynamic)game.Call ("PlayerServiceUtils", "GetPlayer", (byte)2)).PlayerName);

    // The host we left goes on without us: the join screen waits, and back goes to host settings.
    game.Run ("tap BackButton", "wait 2");
    string screen = game.Screen ();
    Assert.Contains ("scene JoinWaitScene", screen);
    // Matches accepts either title, since the join screen shows WAITING or the Wi-Fi prompt.
    Assert.Matches ("TitleLabel: (WAITING|PLEASE ENABLE WIFI)", screen);
    game.Run ("tap BackButton");
    Assert.Contains ("scene HostSettingsScene", game.Screen ());

    // Joining again from host settings reaches car select once more.
    game.Run ("tap MyFriendButton");
    Assert.Contains ("scene CarSelectScene", game.Screen ());
  }

  [Fact]
  public void HostThatDisconnectsFailsTheLobbyAndTheGuestWaitsAgain () {
    Game game = ToHostSettings ().Run ("tap MyFriendButton");
    // The output is marked before the native call, so the checks read only lines logged after it.
    int mark = game.Output.Length;
    RushhourStubHostDisconnects ();
    game.Run ("wait 2");
    Assert.Contains ("FailedReason: GameLobbyFailedReasonHostDisconnected", game.Output.Substring (mark));
    Assert.Contains ("POP: CarSelectScene => JoinWaitScene", game.Output.Substring (mark));
    Assert.Contains ("scene JoinWaitScene", game.Screen ());
    Assert.Equal ("RemoteNavigator", game.Call ("Navigator", "GetCurrent").GetType ().Name);
  }
}
