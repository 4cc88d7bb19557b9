/*
 * Plays races, the pad and the tutorial through the test game. Lobby builds each solo game by
 * calling the profile, game and navigation services directly and pushing the pre-game lobby. Each
 * test therefore starts there, and StartGameButton runs the VS screen and the lights. The tests
 * then feed native callbacks through GamepadDataReceiver, set environment variables or rewrite a
 * temporary vehicles file. They check the pause dialogs, alerts, results scene and home that
 * follow.
 */
using System;
using System.IO;
using Xunit;

public class RaceTests {
  /// A solo game of a type to its first target with the local car and an AI commander (the tutorial, type 4: its own
  /// game, alone), set up through the game's own calls, at the pre-game lobby; `tap StartGameButton` starts it and the
  /// race drives after 10 s of VS screen and lights.
  internal static Game Lobby (uint gameType, uint commander, ulong car = 0x01c0f1a2b3c40001) {
    Game game = new Game ();
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    // Marks the tutorial as not done for type 4, whose lobby is the tutorial's, and as done for
    // every other type.
    game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", gameType == 4 ? 0 : 1);
    game.Start ();
    game.Call ("Navigator", "CreateNavigator", gameType == 4 ? 3 : 0);
    // The tutorial gets no game type and no AI, so its lobby holds the local car alone.
    if (gameType != 4) {
      game.Call ("GameServiceDataSender", "SendSelectGameType", gameType, 0);
      // The AI takes the second car's ID; the default local car is the first.
      game.Call ("GameServiceDataSender", "SendAddAI", commander, 0x02c0f1a2b3c40002ul);
    }
    game.Call ("GameServiceDataSender", "SendConnectVehicleForLocalPlayer", car);
    // A lobby scene entered with no lobby data handles it as a failed game, so the update is
    // requested before the scene is pushed.
    game.Call ("GameServiceDataSender", "RequestLobbyUpdate", (byte)0);
    ((dynamic)game.Call ("Cyvavio.UI.NavigationStack", "get_SharedInstance")).Push ("PreGameLobbyScene");
    return game.Run ("wait 1");
  }

  [Fact]
  public void ThrottleDrivesScoreAndRankToTheTargetAndResults () {
    // Five seconds in, still within the ten of VS screen and lights, the commander's name is
    // shown.
    Game game = Lobby (6, 1).Run ("tap StartGameButton", "wait 5");
    Assert.Contains ("label CommanderName: Rook", game.Screen ());
    game.Run ("wait 5");                                                         // the lights are out: the AI leads
    string waiting = game.Screen ();
    Assert.Contains ("slider Throttle: 0.00", waiting);
    Assert.Contains ("label PlaceValueLabel: 2\nlabel PlaceOrdinalLabel: ND", waiting);
    Assert.DoesNotContain ("CommanderName", waiting);
    // Full throttle and a 1.2 s shot put the local car first with a score of 2 of 3.
    game.Run ("slide Throttle 1", "hold topBayButton 1.2", "wait 1.3");          // we shoot the AI empty first
    string lead = "label PlaceValueLabel: 1\nlabel PlaceOrdinalLabel: ST\nlabel ScoreValueLabel: 2\nlabel ScoreMaxLabel: / 3";
    Assert.Contains (lead, game.Screen ());
    game.Run ("wait 1");                                                         // its shot back empties ours: no score
    // The screen now also lists the game type, the opponent, the item and a 1.5 s duration, with
    // the lead unchanged.
    Assert.Contains ("label GameTypeLabel: RACE OF 3 LAPS\nlabel OpponentNameLabel: ROOK\nsprite ItemSprite: car_Item_blaster\nlabel DurationLabel: 1.5s\n" + lead,
                     game.Screen ());
    Assert.DoesNotContain ("Scene: ResultsScreenScene", game.Output);
    // The results scene comes only after four more seconds.
    game.Run ("wait 4");
    Assert.Contains ("Scene: ResultsScreenScene", game.Output);
  }

  [Fact]
  public void WeaponBayPauseResumeAndQuitHome () {
    // Commander 2 on game type 1; the bay is held for half a second once the race drives.
    Game game = Lobby (1, 2).Run ("tap StartGameButton", "wait 10", "hold topBayButton 0.5");
    Assert.Contains ("bay 1 item 1 state ItemActionStateInUse", game.Output);
    Assert.Contains ("button topBayButton (disabled)", game.Screen ());      // cooling down
    game.Run ("wait 2");
    // Two seconds later the button's line ends without "(disabled)".
    Assert.Contains ("button topBayButton\n", game.Screen ());
    game.Run ("tap EnergyLabelButton", "tap EnergyLabelButton", "tap EnergyLabelButton");   // no developer settings
    Assert.DoesNotContain ("EndGameButton", game.Screen ());
    game.Run ("hold PauseButton 0.6");
    Assert.Contains ("button ResumeButton\nbutton QuitButton\nlabel TitleLabel: PAUSED", game.Screen ());
    game.Run ("tap ResumeButton");
    Assert.DoesNotContain ("PAUSED", game.Screen ());
    // Quitting from the pause dialog goes home, with no results scene.
    game.Run ("hold PauseButton 0.6", "tap QuitButton", "wait 1");
    Assert.Contains ("Scene: HomeScene", game.Output);
    Assert.DoesNotContain ("Scene: ResultsScreenScene", game.Output);
  }

  [Fact]
  public void SwipesCycleTheBayItemsBothWays () {
    Game game = Lobby (1, 2, 0x05c0f1a2b3c40004).Run ("tap StartGameButton", "wait 10");   // a Corax: Lance and Blaster
    // The scroller's five entries alternate between the car's two items, with a neighbour on each
    // side of the centre one.
    string lance = "label ScrollItemLabel: BLASTER\nsprite ScrollItemSprite: UI_lance_icon\nlabel ScrollItemLabel: LANCE\n" +
                   "sprite ScrollItemSprite: UI_blaster_icon\nlabel ScrollItemLabel: BLASTER";
    Assert.Contains (lance, game.Screen ());
    game.Run ("drag topBayButton 80");
    Assert.Contains ("label ScrollItemLabel: LANCE\nsprite ScrollItemSprite: UI_blaster_icon\nlabel ScrollItemLabel: BLASTER\n" +
                     "sprite ScrollItemSprite: UI_lance_icon\nlabel ScrollItemLabel: LANCE", game.Screen ());
    // With two items, two drags of 80 in one direction return to the start, and two drags of -80
    // do too.
    game.Run ("drag topBayButton 80");
    Assert.Contains (lance, game.Screen ());
    game.Run ("drag topBayButton -80", "drag topBayButton -80");
    Assert.Contains (lance, game.Screen ());
    // The log shows that bay 1's first item took some state during the swipes.
    Assert.Contains ("bay 1 item 1 state", game.Output);
  }

  [Fact]
  public void NativeCallbacksReachTheLocalPadAndPickThePauseDialog () {
    Game game = Lobby (1, 2).Run ("tap StartGameButton", "wait 10");
    game.Call ("GamepadDataReceiver", "RankUpdate", 250u, 2u);
    game.Call ("GamepadDataReceiver", "BattleScoreUpdate", 250u, 0u, 100u, 4u);
    // The AI's update carries a score of 3, but the local score stays at the 4 set by the call
    // before.
    game.Call ("GamepadDataReceiver", "BattleScoreUpdate", 250u, 100u, 0u, 3u);   // scored by the AI: not ours
    string screen = game.Run ("wait 0.1").Screen ();
    Assert.Contains ("label PlaceValueLabel: 3\nlabel PlaceOrdinalLabel: RD\nlabel ScoreValueLabel: 4", screen);

    game.Call ("GamepadDataReceiver", "GamePause", 250u, 100u, 100u, 0u, 4);     // the AI's car lost, no resume
    screen = game.Run ("wait 0.1").Screen ();
    Assert.Contains ("button QuitButton\nlabel TitleLabel: AI DISCONNECTED", screen);
    Assert.DoesNotContain ("ResumeButton", screen);
    // Each pause replaces the dialog before it; another player's pause names that player and
    // offers no quit.
    game.Call ("GamepadDataReceiver", "GamePause", 250u, 100u, 100u, 1u, 1);     // another player paused
    screen = game.Run ("wait 0.1").Screen ();
    Assert.Contains ("label DescriptionLabel: Vega paused the game.", screen);
    Assert.DoesNotContain ("QuitButton", screen);
    game.Call ("GamepadDataReceiver", "GamePause", 250u, 0u, 0u, 1u, 3);         // our car lost, it may come back
    Assert.Contains ("button ResumeButton\nbutton QuitButton\nlabel TitleLabel: VEHICLE DISCONNECTED",
                     game.Run ("wait 0.1").Screen ());
  }

  [Fact]
  public void AlertsForALowBatteryAndADelocalizedCar () {
    Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", "1");                 // a low battery may start
    try {
      Game game = Lobby (6, 1, 0x03c0f1a2b3c40005).Run ("tap StartGameButton");       // the Rho's battery is low
      Assert.NotNull (game.Call ("UnityEngine.Host", "FindActive", "LowBatteryModule"));
      // Before any delocalization report, the local panel is not active.
      Assert.Null (game.Call ("UnityEngine.Host", "FindActive", "LocalDelocalizationPanel"));
      // Two delocalization reports with different first arguments; afterwards both the module and
      // the local panel are active, and the log names the AI player.
      game.Call ("GamepadDataReceiver", "VehicleDelocalized", 100u, 1u);
      game.Call ("GamepadDataReceiver", "VehicleDelocalized", 0u, 1u);
      game.Run ("wait 0.1");
      Assert.NotNull (game.Call ("UnityEngine.Host", "FindActive", "DelocalizedModule"));
      Assert.NotNull (game.Call ("UnityEngine.Host", "FindActive", "LocalDelocalizationPanel"));
      Assert.Contains ("Showing delocalized for player: GamePlayerTypeAi", game.Output);
    } finally {
      // The variable is cleared even on failure, so later tests in the process do not see it.
      Environment.SetEnvironmentVariable ("CYVAVIO_DEV_SETTINGS", null);
    }
  }

  [Fact]
  public void TheTutorialTakesThrottleAndTiltThroughItsOverlaysToTheDemosEndAndHome () {
    Game game = Lobby (4, 0, 0x02c0f1a2b3c40002).Run ("tap StartGameButton", "wait 10");
    // True when the host finds an active object of that name.
    Func<string, bool> shown = name => game.Call ("UnityEngine.Host", "FindActive", name) != null;
    // The tutorial opens on its throttle step, with the demo panel up and no tilt overlay yet.
    Assert.Contains ("TutorialOverlayCallback State: TUT_OVERLAY_THROTTLE_UP", game.Output);
    Assert.True (shown ("DemoPanel"));
    Assert.False (shown ("RotateLeftOverlay"));
    game.Run ("slide Throttle 1");
    Assert.True (shown ("RotateLeftOverlay"));                                    // throttle up done: tilt left
    // A tilt of -0.5 swaps the left overlay for the right one.
    game.Run ("tilt -0.5");
    Assert.True (!shown ("RotateLeftOverlay") && shown ("RotateRightOverlay"));
    game.Run ("tilt 0.5");
    Assert.False (shown ("RotateRightOverlay") || shown ("DemoPanel"));          // the overlays are through: the demo ends
    game.Run ("wait 3");
    Assert.Contains ("Scene: HomeScene", game.Output);
    Assert.DoesNotContain ("Scene: ResultsScreenScene", game.Output);
    // Lobby marked the tutorial as not done; finishing it sets the mark to 1.
    Assert.Equal (1, game.Call ("UnityEngine.PlayerPrefs", "GetInt", "TutorialCompleted"));
  }

  // The cars file edited mid-race: a car marked offtrack is off the track until the mark goes; a car whose line goes is
  // lost, which pauses the race until it is back, and lists it as not available.
  [Fact]
  public void TheCarsFileMidRaceDelocalizesAndLosesCars () {
    // A temporary vehicles file that the native layer is pointed to; each line is one car, and
    // rewriting the file changes what the running race sees.
    string cars = Path.GetTempFileName ();
    string kourai = "01c0f1a2b3c40001 1 Red_Kourai 2a10 normal\n", boson = "02c0f1a2b3c40002 2 Blue_Boson 2a10 full\n";
    File.WriteAllText (cars, kourai + boson);
    Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", cars);
    try {
      Game game = Lobby (6, 1).Run ("tap StartGameButton", "wait 10");
      // Appending offtrack to the first car's line shows the local delocalization panel within 0.2
      // s; restoring the line hides it.
      File.WriteAllText (cars, kourai.Replace ("normal", "normal offtrack") + boson);
      Assert.NotNull (game.Run ("wait 0.2").Call ("UnityEngine.Host", "FindActive", "LocalDelocalizationPanel"));
      File.WriteAllText (cars, kourai + boson);
      Assert.Null (game.Run ("wait 0.2").Call ("UnityEngine.Host", "FindActive", "LocalDelocalizationPanel"));

      // Dropping the AI's line pauses the race with AI DISCONNECTED and a resume button.
      File.WriteAllText (cars, kourai);
      Assert.Contains ("button ResumeButton\nbutton QuitButton\nlabel TitleLabel: AI DISCONNECTED", game.Run ("wait 0.2").Screen ());
      File.WriteAllText (cars, boson);                                            // the AI's car is back, ours is gone
      // Resuming while only the AI's line is back keeps the game paused, now for the local car.
      Assert.Contains ("label TitleLabel: VEHICLE DISCONNECTED", game.Run ("tap ResumeButton").Screen ());
      File.WriteAllText (cars, kourai + boson);
      // With both lines back, resuming clears every title.
      Assert.DoesNotContain ("TitleLabel", game.Run ("tap ResumeButton").Screen ());
      File.WriteAllText (cars, boson);
      // Quitting while the local car's line is gone leaves that car listed as not available in the
      // garage.
      game.Run ("wait 0.2", "tap QuitButton", "wait 1", "tap GarageButton");
      Assert.Contains ("label StatusLabel: NOT AVAILABLE", game.Screen ());
    } finally {
      // Restored even on failure, so later tests no longer read this file.
      Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", null);
      File.Delete (cars);
    }
  }

  [Fact]
  public void ResultsNeedTheNormalEndAndEveryResult () {
    Game game = Lobby (6, 1).Run ("tap StartGameButton", "wait 10");
    game.Call ("GamepadDataReceiver", "GameEndStateChanged", 5);                // the end alone: results still missing
    // After one second of driving there is still no results scene; eight seconds later there is.
    game.Run ("slide Throttle 1", "wait 1");
    Assert.DoesNotContain ("Scene: ResultsScreenScene", game.Output);
    game.Run ("wait 8");
    Assert.Contains ("Scene: ResultsScreenScene", game.Output);

    // A fresh lobby for the crash case, so nothing from the first game carries over.
    game = Lobby (6, 1).Run ("tap StartGameButton", "wait 10");
    game.Call ("GamepadDataReceiver", "GameEndStateChanged", 1);                // crashed: a popup that only quits
    string screen = game.Run ("wait 0.1").Screen ();
    Assert.Contains ("button QuitButton\nlabel TitleLabel: GAME ENDED", screen);
    Assert.DoesNotContain ("ResumeButton", screen);
    game.Run ("tap QuitButton", "wait 1");
    Assert.Contains ("Scene: HomeScene", game.Output);
  }

  [Fact]
  public void APauseDuringTheVsScreenStillLetsTheLightsStartAfterTheResume () {
    // Paused two seconds in, during the VS screen.
    Game game = Lobby (6, 1).Run ("tap StartGameButton", "wait 2", "hold PauseButton 0.6");
    Assert.Contains ("label TitleLabel: PAUSED", game.Screen ());
    // Ten seconds after the resume, the lights have shown and the VS commander name is gone.
    game.Run ("tap ResumeButton", "wait 10");
    Assert.Contains ("GamePadInput.LightsPopup.Show", game.Output);
    Assert.DoesNotContain ("CommanderName", game.Screen ());
  }

  // A quit ends the game; its end state may still come from the core after the lobby is gone.
  [Fact]
  public void AnEndStateAfterAQuitHomeIsTakenQuietly () {
    // The quit has already cleared the lobby data before the late end state arrives.
    Game game = Lobby (6, 1).Run ("tap StartGameButton", "wait 10", "hold PauseButton 0.6", "tap QuitButton", "wait 1");
    Assert.Null (game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData"));
    game.Call ("GamepadDataReceiver", "GameEndStateChanged", 5);
    // The late end state leaves the game on home.
    Assert.Contains ("scene HomeScene", game.Run ("wait 0.1").Screen ());
  }
}
