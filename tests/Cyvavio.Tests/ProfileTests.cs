/*
 * Exercises the profile screen and what home shows from it. Stars and a completed game are written
 * through native calls before home is reached, so the profile and medals screens have them to read
 * when they open. Renames and avatar picks are checked on the profile screen and again after
 * returning home. The last test reads the receiver's private update event to see which screens
 * still handle it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

public class ProfileTests {
  [DllImport ("rushhour")]
  private static extern void rh_commander_add_stars (uint commanderId, uint gameDefinitionId, uint stars);

  [DllImport ("rushhour")]
  private static extern void rh_profile_game_completed (uint points, float distance, ulong uuid, uint[] medalIds, uint[] medalCounts,
                                                        uint medalSize);

  [Fact]
  public void ProfileRenamesAndChoosesAnAvatarShownAtHome () {
    Game game = new Game ();
    // Two stars for commander 1 in game 1 show as 2/18.
    rh_commander_add_stars (1, 1, 2);
    game.AtHome ("ann").Run ("tap ProfileButton");
    string profile = game.Screen ();
    foreach (string line in new[] { "label ProfileNameLabel: ANN", "label UpgradePointsValue: 0", "label StarCountLabel: 2/18" }) {
      Assert.Contains (line, profile);
    }
    // The name is typed in lower case and shown in capitals.
    game.Run ("tap EditNameButton", "type NameInput bob");
    Assert.Contains ("label ProfileNameLabel: BOB", game.Screen ());

    game.Run ("tap ChooseAvatarButton", "tap AvatarButton#2");
    Assert.Contains ("POP: AvatarSelectScene => ProfileScene", game.Output);
    // Choosing an avatar pops back to the profile with it; home shows the same sprite later.
    Assert.Equal ("avatar_07", game.Find ("ProfileBehaviour").AvatarSprite.sprite2D.name);

    game.Run ("tap MedalsButton", "tap MedalPrefab(Clone)#1");
    Assert.Contains ("label MedalTitle: FIRST BLOOD", game.Screen ());
    game.Run ("tap CloseButton", "tap BackButton", "tap BackButton");
    Assert.Contains ("label mProfile: BOB", game.Screen ());
    Assert.Equal ("avatar_07", game.Find ("HomeBehaviour").ProfileAvatarSprite.sprite2D.name);
  }

  [Fact]
  public void AnEmptyOrBlankNameIsRefused () {
    // The first edit submits an empty name; the second sets blanks straight on the input and
    // submits them.
    Game game = new Game ().AtHome ("ann").Run ("tap ProfileButton", "tap EditNameButton", "type NameInput");
    game.Run ("tap EditNameButton");
    dynamic input = game.Find ("EditNameModule").NameInput;
    input.value = "   ";
    input.Submit ();
    game.Run ("wait 0.5");
    Assert.Contains ("label ProfileNameLabel: ANN", game.Screen ());
    // The stored name keeps its lower case; only the label is in capitals.
    Assert.Equal ("ann", ((dynamic)game.Call ("ProfileServiceDataReceiver", "GetLocalProfile")).Name);
  }

  [Fact]
  public void MedalsShowWhatTheProfileEarnedAndItsRecords () {
    Game game = new Game ();
    // One medal, id 5, earned twice, and a distance of 5400 that the stats line shows as 5m.
    rh_profile_game_completed (0, 5400f, 0x1C0F1A2B3C40001, new uint[] { 5 }, new uint[] { 2 }, 1);
    game.AtHome ("ann").Run ("tap ProfileButton", "tap MedalsButton");
    string medals = game.Screen ();
    Assert.Single (System.Text.RegularExpressions.Regex.Matches (medals, "label CountLabel: X 2"));
    Assert.Contains ("label StatsLabel: Distance Driven: 5m | Vehicles Raced: 1 | Games Completed: 1", medals);

    game.Run ("tap MedalPrefab(Clone)#5");
    string popup = game.Screen ();
    Assert.Contains ("label MedalTitle: CHAMPION", popup);
    Assert.Contains ("label BountyAmount: 250", popup);
    // The medal's popup adds its own "X 2" count beside the one on the list.
    Assert.Equal (2, System.Text.RegularExpressions.Regex.Matches (popup, "label CountLabel: X 2").Count);
    game.Run ("tap CloseButton", "tap MedalPrefab(Clone)#1");
    Assert.Contains ("label MedalTitle: FIRST BLOOD", game.Screen ());
    // The first medal was never earned, so its popup adds no count label.
    Assert.Single (System.Text.RegularExpressions.Regex.Matches (game.Screen (), "CountLabel"));
  }

  // The profile service's update event outlives each screen: a profile screen that was left no longer handles it.
  [Fact]
  public void LeftProfileScreensNoLongerHandleProfileUpdates () {
    // Opens and leaves a profile screen twice before the medals screen.
    Game game = new Game ().AtHome ("ann").Run ("tap ProfileButton", "tap BackButton", "tap ProfileButton", "tap MedalsButton");
    Delegate updated = (Delegate)game.TypeOf ("ProfileServiceDataReceiver").GetField ("OnProfileServiceUpdated", BindingFlags.Static | BindingFlags.NonPublic).GetValue (null);
    // A null event has no handlers, so the check passes.
    Assert.DoesNotContain (updated == null ? new Delegate[0] : updated.GetInvocationList (), handler => handler.Target.GetType ().Name == "ProfileBehaviour");
  }
}
