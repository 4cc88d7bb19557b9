/*
 * Drives the solo lobby through the commander flow with scripted taps and waits, then checks what
 * `show` prints and the latest lobby data line in the output. ToLobby builds a fresh game at home
 * with a named profile and walks it to the lobby. Each commander test continues from there with
 * Game.Run and reads state back through Game.Screen, Game.Output and Lobby. The last test starts
 * straight in AiScene and checks the difficulty lines the slider logs.
 */
using System.Linq;
using Xunit;

public class AiOpponentTests {
  // A named player at the solo lobby (Battle to 5) on the first car, Red Kourai.
  private static Game ToLobby () {
    return new Game ().AtHome ("BOB").Run ("tap SinglePlayerButton", "tap NextButton", "tap StartButton", "wait 5");
  }

  /// <summary>
  /// Lobby data is logged each time it is received, so the last matching line is the current state.
  /// Last throws when no such line was printed, which fails the test rather than returning empty.
  /// </summary>
  private static string Lobby (Game game) {
    return game.Output.Split ('\n').Last (line => line.Contains ("GameServiceDataReceiver: GameLobbyData"));
  }

  [Fact]
  public void CommanderJoinsOnTheChosenCarAndIsRemovedFromItsSlot () {
    // VehicleSelectButton#2 opens the second lobby slot, and CommanderButton#1 picks the first
    // commander listed.
    Game game = ToLobby ().Run ("tap VehicleSelectButton#2", "tap CommanderButton#1");
    string detail = game.Screen ();
    Assert.Contains ("label PageTitle: Rook", detail);
    Assert.Contains ("label WeaponName: BLASTER", detail);
    // The two labels are matched as consecutive show lines, so the vehicle name must be printed
    // directly under the favorite-vehicle title.
    Assert.Contains ("label VehicleContainerTitle: Favorite Vehicle\nlabel VehicleName: KOURAI", detail);

    // Two right arrows step the picker two cars on from the favorite, and the next assert pins the
    // car reached.
    game.Run ("tap RightArrowButton", "tap RightArrowButton");
    Assert.Contains ("label VehicleName: BLUE BOSON", game.Screen ());
    game.Run ("tap ChallengeButton", "wait 4.5");
    string vs = game.Screen ();
    Assert.Contains ("scene CommanderCarSelectAnimationScene", vs);
    Assert.Contains ("label CommanderNameLabel: Rook\nsprite CommanderSprite: commander_rook\nlabel VehicleNameLabel: BLUE BOSON", vs);

    game.Run ("wait 5");
    Assert.Contains ("scene PreGameLobbyScene", game.Screen ());
    Assert.Contains ("label ProfileLabel: Rook\nlabel VehicleLabel: LEVEL 1 [b]ROOKIE", game.Screen ());
    // Once the commander joins, its player id and car connection appear in the lobby data. The
    // later checks for that id's absence prove it was removed.
    Assert.Contains ("GamePlayerId: 100 VehicleConnectionUUID: 0x2C0F1A2B3C40002 ConnectionStates: Connected", Lobby (game));

    // A commander already in the lobby is not offered again.
    game.Run ("tap VehicleSelectButton#3");
    // The third slot's commander list must leave out the commander already seated, so no name
    // label shows it.
    Assert.DoesNotContain ("NameLabel: Rook", game.Screen ());
    game.Run ("tap BackButton", "tap VehicleSelectButton#2");
    Assert.Contains ("label BackLabel: REMOVE", game.Screen ());
    Assert.Contains ("label ChallengeButtonLabel: ACCEPT", game.Screen ());
    // Reopening the seated commander's slot already takes it out of the lobby data, before any
    // further tap.
    Assert.DoesNotContain ("GamePlayerId: 100", Lobby (game));
    // Two backs return to the lobby, where the removed commander appears nowhere on screen.
    game.Run ("tap BackButton", "tap BackButton");
    Assert.Contains ("scene PreGameLobbyScene", game.Screen ());
    Assert.DoesNotContain ("Rook", game.Screen ());
  }

  [Fact]
  public void LockedCommanderOnlyAlertsUntilEnoughStars () {
    Game game = ToLobby ().Run ("tap VehicleSelectButton#2");
    // The alert button must be absent before the tap, so the later checks show that the tap
    // created it.
    Assert.DoesNotContain ("CommanderLockedAlertViewModuleOkButton", game.Screen ());
    game.Run ("tap CommanderButton#3");
    // The popup's show call is found in the output, while the scene stays on commander select
    // instead of opening a detail.
    Assert.Contains ("CommanderSelect.CommanderLockedPopup.Show", game.Output);
    Assert.Contains ("scene CommanderSelectScene", game.Screen ());
    game.Run ("tap CommanderLockedAlertViewModuleOkButton");
    Assert.DoesNotContain ("CommanderLockedAlertViewModuleOkButton", game.Screen ());

    // Two stars against Rook unlock Talon; its detail lists its star challenges with their rewards.
    game.Call ("CommanderSender", "SetStars", 1u, 2);
    // After the stars are set, the slot is reopened and the same third commander now opens its
    // detail, whose stars button lists the challenges.
    game.Run ("tap BackButton", "tap VehicleSelectButton#2", "tap CommanderButton#3", "tap StarsButton");
    string stars = game.Screen ();
    Assert.Contains ("label PageTitle: Talon", stars);
    // The challenge text and its value are matched as adjacent lines, tying the reward of 600 to
    // the second challenge.
    Assert.Contains ("label Challenge2Label: Beat Talon again in a Race to 5 or more Laps.\nlabel ValueLabel2: 600", stars);
    game.Run ("tap CloseButton");
    // Closing the stars page removes every challenge label from the screen.
    Assert.DoesNotContain ("Challenge1Label", game.Screen ());
  }

  [Fact]
  public void CommanderThatCannotConnectGoesBackToItsDetail () {
    // Spektrix, the last car listed, is out of reach.
    Game game = ToLobby ().Run ("tap VehicleSelectButton#2", "tap CommanderButton#1");
    // Seven right arrows from the favorite car reach the last car listed, as the next assert
    // checks.
    for (int i = 0; i < 7; i++) {
      game.Run ("tap RightArrowButton");
    }
    Assert.Contains ("label VehicleName: SPEKTRIX", game.Screen ());
    // The 8-second wait covers the failed connection attempt. The output must then show the
    // failure and a pop from the connecting scene back to the detail.
    game.Run ("tap ChallengeButton", "wait 8");
    Assert.Contains ("NavigationStack.LobbyFlow.CarConnecting: Failed", game.Output);
    Assert.Contains ("POP: AiConnectingScene => CommanderDetailScene", game.Output);
    Assert.Contains ("label PageTitle: Rook", game.Screen ());
    Assert.DoesNotContain ("GamePlayerId: 100", Lobby (game));
  }

  [Fact]
  public void LegacyAiScreenSetsTheDifficultyBySlider () {
    // The three slider values 0.2, 0.5 and 0.9 each log one difficulty, and they are expected in
    // that order as EASY, MEDIUM and HARD.
    Game game = new Game ().Start ("AiScene").Run ("slide DifficultySlider 0.2", "slide DifficultySlider 0.5", "slide DifficultySlider 0.9");
    Assert.Contains ("AiBehaviour: EASY\nDAS Info AiBehaviour: MEDIUM\nDAS Info AiBehaviour: HARD", game.Output);
    Assert.Contains ("label PageTitle: ADD AI PLAYER", game.Screen ());
    Assert.Contains ("label VehicleNameLabel: RED KOURAI", game.Screen ());
  }
}
