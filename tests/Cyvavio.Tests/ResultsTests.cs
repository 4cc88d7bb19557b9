/*
 * Plays whole matches through the Game harness with scripted taps, waits and holds, then checks
 * the end-of-match screens in the text dump from Screen () and the log in Output. The screens
 * checked are the per-player tabs in rank order, the points breakdown, rematch and home
 * navigation, and the commander star and unlock cards that play before the score tally. Several
 * tests set CYVAVIO_DEV_SETTINGS to 1 to reach the developer end-game buttons. They clear it in a
 * finally block so that later tests in the same process see it unset. The last test places the end
 * animation overlay directly and gives it star data built by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class ResultsTests {
  /// <summary>
  /// Reads the integer after "label &lt;name&gt;: " in the first matching line of a screen dump.
  /// With no match the group value is empty, so int.Parse throws and the test fails. The name goes
  /// into the pattern unescaped, so it must not contain regex metacharacters.
  /// </summary>
  private static int Label (string screen, string name) {
    return int.Parse (Regex.Match (screen, "label " + name + ": (\\d+)").Groups[1].Value);
  }

  [Fact]
  public void TabsPerPlayerRematchToTheLobbyAndHomeWithThePoints () {
    // The same inputs are replayed after the rematch, so both races cover the same ground.
    string[] race = { "tap StartGameButton", "wait 10", "slide Throttle 1", "hold topBayButton 1.2", "wait 6" };
    Game game = RaceTests.Lobby (6, 1).Run (race);
    string first = game.Run ("tap MedalsButton").Screen ();                         // the rewards overlay shows
    // One tab per player, by rank: the winner's time, the laps of the one who did not finish.
    Assert.Matches ("label SubTabText: Time: 00:06\nlabel TabText: ANN\n(.|\n)*label SubTabText: Laps 2/3\nlabel TabText: ROOK", first);
    // The headline points must be the sum of the three breakdown labels. For example, the 100 of
    // the star bounty is one part of that total.
    int points = Label (first, "PointsLabel");
    Assert.Equal (points, Label (first, "StarsBountyLabel") + Label (first, "MedalsBountyLabel") + Label (first, "BountyValueLabel"));
    Assert.Contains ("label StarsBountyLabel: 100", first);                          // Rook's first star
    Assert.Equal (4, Regex.Matches (first, "label CountLabel: X 1").Count);          // first blood, survivor, speedster, champion
    // Tapping the second cloned tab switches the overlay to the other player's rewards.
    string rook = game.Run ("tap TabObject(Clone)#2").Screen ();
    Assert.Contains ("label PointsLabel: 100", rook);                                // sharpshooter: its shot back dealt more
    // That player has exactly one medal row.
    Assert.Single (Regex.Matches (rook, "CountLabel"));

    // A rematch returns to the pre-game lobby rather than starting the race at once.
    game.Run ("tap RematchButton", "wait 1");
    Assert.Contains ("scene PreGameLobbyScene", game.Screen ());
    game.Run (race);
    string second = game.Screen ();
    Assert.Contains ("label NameLabel: Talon", second);                              // two stars unlock Talon
    // Adds the second race's points to the first, so the home screen's total can be checked as
    // their sum.
    points += Label (second, "PointsLabel");
    game.Run ("tap HomeButton", "wait 1");
    Assert.Contains ("scene HomeScene", game.Screen ());
    Assert.Contains ("label PointsLabel: " + points, game.Screen ());
    game.Run ("tap ProfileButton", "tap MedalsButton");                              // two races of 3 laps of 5 m
    Assert.Contains ("label StatsLabel: Distance Driven: 30m | Vehicles Raced: 1 | Games Completed: 2", game.Screen ());
  }

  [Fact]
  public void BattleTabsShowKillsAndAQuitEarnsNothing () {
    // Holding the pause button opens the pause menu, and Quit ends the match early.
    Game game = RaceTests.Lobby (1, 2).Run ("tap StartGameButton", "wait 14", "hold PauseButton 0.6", "tap QuitButton", "wait 1");
    Assert.Contains ("Scene: HomeScene", game.Output);
    Assert.Contains ("label PointsLabel: 0", game.Screen ());

    // The flag is cleared in finally so that a failed assertion does not leave it set for other
    // tests.
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");
    try {
      game = RaceTests.Lobby (1, 2).Run ("tap StartGameButton", "wait 14");                  // Vega has beaten us
      // The three energy-label taps come before the developer end-game button here and in every
      // dev-settings test below.
      game.Run ("tap EnergyLabelButton", "tap EnergyLabelButton", "tap EnergyLabelButton", "tap EndGameButton", "wait 1");
      // In battle the tabs show a score, not a time or laps. The opponent, ranked first, must have
      // a nonzero score and the local player must have zero.
      Assert.Matches ("label SubTabText: Score: [1-9]\nlabel TabText: VEGA\n(.|\n)*label SubTabText: Score: 0\nlabel TabText: ANN",
                      game.Screen ());
    } finally {
      Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
    }
  }

  [Fact]
  public void StarsAndUnlocksPlayBeforeTheTallyAndTheFinalCommanderFirst () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");
    try {
      string[] devEnd = { "tap StartGameButton", "wait 10", "tap EnergyLabelButton", "tap EnergyLabelButton", "tap EnergyLabelButton" };
      // Ends with three stars, so the star cards play before the tally appears.
      Game game = RaceTests.Lobby (6, 1).Run (devEnd).Run ("tap EndGameThreeStarsButton", "wait 1");
      string cards = game.Screen ();
      Assert.Equal (3, Regex.Matches (cards, "Challenge1Label: Beat Rook").Count);   // a card per star, then the unlock
      Assert.Contains ("label NameLabel: Talon\nlabel InfoLabel: Level 3 Brawler", cards);
      // The tally's total is absent while the cards are still playing.
      Assert.DoesNotContain ("TotalScoreLabel", cards);
      // Once the cards have played out, the tally starts and shows the star total.
      game.Run ("wait 18");
      Assert.Contains ("Starting Tally Animation", game.Output);
      Assert.Contains ("label StarsLabel: 600", game.Screen ());

      // The fake-data ending opens a final screen first. The Corax unlock appears only after
      // Continue, and the tally follows after a shorter wait.
      game = RaceTests.Lobby (6, 1).Run (devEnd).Run ("tap EndGameFakeDataButton", "wait 1");
      string final = game.Screen ();
      Assert.Contains ("label StarsInfo: 0 / 18\nsprite AvatarSprite: avatar_00\nbutton ContinueButton", final);
      Assert.DoesNotContain ("CORAX", final);
      game.Run ("tap ContinueButton");
      Assert.Contains ("label NameLabel: CORAX\nlabel InfoLabel: You can now Command Corax!", game.Screen ());
      game.Run ("wait 4");
      Assert.Contains ("Starting Tally Animation", game.Output);
    } finally {
      Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
    }
  }

  [Fact]
  public void TheCommandersCardsAfterTheAnimationStartAtTheFirstCell () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");
    try {
      // Waits long enough for the cards and the tally to start before reopening the commanders
      // view.
      Game game = RaceTests.Lobby (6, 1).Run ("tap StartGameButton", "wait 10", "tap EnergyLabelButton", "tap EnergyLabelButton",
                                              "tap EnergyLabelButton", "tap EndGameThreeStarsButton", "wait 19");
      Assert.Contains ("Starting Tally Animation", game.Output);
      game.Run ("tap CommandersButton", "wait 0.1");                                   // the same four cards again
      dynamic overlay = game.Find ("CommanderUnlockOverlay");
      dynamic grid = overlay.CommanderUnlockGrid;
      // The grid must be rebuilt with the same four cards and scrolled back so that the first card
      // sits at x = 0.
      Assert.Equal (4, (int)grid.transform.childCount);
      Assert.Equal (0f, (float)grid.transform.GetChild (0).localPosition.x);
      Assert.InRange ((int)overlay.getCurrentIndex (), 0, 3);                           // a card of this setup is centred
    } finally {
      Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
    }
  }

  // No screen holds the end animation overlay yet: it is placed as a prefab and set up as a results screen would.
  [Fact]
  public void TheEndAnimationShowsEachModuleInTurnThenTheTally () {
    // A named player at home gives the overlay a screen to be placed on.
    Game game = new Game ().AtHome ("ANN");
    dynamic overlay = game.Place ("CommanderEndAnimationOverlay");
    Type tally = game.TypeOf ("CommanderScoreTallyOverlay");
    object score = ((dynamic)overlay.ScoreOverlay).GetComponent (tally);          // the results screen's tally of this match
    // The tally's data field is non-public, so it is filled by reflection with a new
    // GamePlayerResultData before Setup runs.
    tally.GetField ("data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (score, game.New ("GamePlayerResultData"));
    dynamic star = game.New ("CommanderStarData");
    star.CommanderId = 1u;
    // StarType's enum type is known only at run time, so the value 1 is converted with
    // Enum.ToObject on the field's own type.
    star.StarType = (dynamic)Enum.ToObject (((object)star.StarType).GetType (), 1);
    // Setup takes a List of the game's own star type, so the list is built with MakeGenericType
    // from the star object's type.
    IList stars = (IList)Activator.CreateInstance (typeof (List<>).MakeGenericType (((object)star).GetType ()));
    stars.Add ((object)star);
    overlay.Setup (new List<uint> { 3u }, (dynamic)stars, true);                  // Rook's first star, Talon, Corax

    string[] shown = { "Challenge1Label: Beat Rook", "NameLabel: Talon", "NameLabel: CORAX" };
    for (int i = 0; i < shown.Length; i++) {
      // The first check comes after 2.5 s and each later one after 6 s more. At each check only
      // the i-th card is on screen, and the tally has not yet started.
      string screen = game.Run ("wait " + (i == 0 ? 2.5 : 6)).Screen ();          // each fades in, stays, fades out
      for (int j = 0; j < shown.Length; j++) {
        Assert.Equal (i == j, screen.Contains (shown[j]));
      }
      Assert.DoesNotContain ("Starting Tally Animation", game.Output);
    }
    // Another 6 s after the last card starts the tally and removes every card label.
    game.Run ("wait 6");
    Assert.Contains ("Starting Tally Animation", game.Output);
    Assert.Equal (0, Regex.Matches (game.Screen (), "Challenge1Label|NameLabel").Count);
  }
}
