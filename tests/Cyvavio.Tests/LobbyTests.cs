using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public class LobbyTests {
  [DllImport ("rushhour")]
  private static extern void RushhourStubGameFails ();

  // A named player through Play solo: the game type (RightArrow taps from Battle), then the car (right taps from the
  // first), connected, in the lobby.
  private static Game ToLobby (int gameType, int car) {
    Game game = new Game ().AtHome ("ANN").Run ("tap SinglePlayerButton");
    for (int i = 0; i < gameType; i++) {
      game.Run ("tap RightArrow");
    }
    game.Run ("tap NextButton");
    for (int i = 0; i < car; i++) {
      game.Run ("tap ScrollViewButtonRight");
    }
    return game.Run ("tap StartButton", "wait 4");
  }

  [Fact]
  public void PracticeAloneIsReadyAndStartsTheRace () {
    Game game = ToLobby (1, 0);
    string lobby = game.Screen ();
    Assert.Contains ("label ProfileLabel: ANN\nlabel VehicleLabel: LEVEL 4 [b]KOURAI\nbutton VehicleSelectButton\n" +
                     "sprite CommanderHeadshotSprite: avatar_00\nbutton VehicleSelectButton\nbutton VehicleSelectButton\nbutton VehicleSelectButton\n", lobby);
    Assert.Contains ("label gameTypeButtonLabel: PRACTICE", lobby);
    Assert.Contains ("label StartStatusLabel: READY [FF0000]TO START[-]", lobby);
    game.Run ("tap StartGameButton");
    Assert.Contains ("scene GamePadInputScene", game.Screen ());
    Assert.Contains ("State: GameLobbyStateRunning", game.Output);
  }

  [Fact]
  public void BattleWaitsForAnOpponentWhoseHintSwitchesTheGame () {
    Game game = ToLobby (0, 0);
    Assert.Contains ("button StartGameButton (disabled)", game.Screen ());
    Assert.Contains ("label StartStatusLabel: WAITING [FF0000]FOR PLAYERS[-]", game.Screen ());

    // Rook joins on Blue Boson; he prefers a race and hints at it.
    game.Run ("tap VehicleSelectButton#2", "tap CommanderButton#1", "tap RightArrowButton", "tap RightArrowButton",
              "tap ChallengeButton", "wait 10");
    string lobby = game.Screen ();
    Assert.Contains ("label ProfileLabel: Rook", lobby);
    Assert.Contains ("button StartGameButton\n", lobby);
    Assert.Contains ("label StartStatusLabel: READY [FF0000]TO START[-]", lobby);
    Assert.Contains ("label TitleLabel: LET'S [FF0000]RACE!", lobby);
    game.Run ("tap RightButton");
    lobby = game.Screen ();
    Assert.Contains ("label gameTypeButtonLabel: RACE", lobby);
    Assert.DoesNotContain ("TitleLabel", lobby);

    // The switch redrew the lobby; one tap on Rook's cell still removes him once and opens his detail.
    int mark = game.Output.Length;
    game.Run ("tap VehicleSelectButton#2");
    string tap = game.Output.Substring (mark);
    Assert.Single (tap.Split ('\n'), line => line.Contains ("PreGameLobby.PlayerCell"));
    Assert.DoesNotContain ("Cell Pressed was Empty", tap);
    Assert.Contains ("label PageTitle: Rook", game.Screen ());
  }

  [Fact]
  public void CarOnChargerBlocksTheStart () {
    string lobby = ToLobby (1, 5).Screen ();
    Assert.Contains ("label VehicleLabel: LEVEL 4 [b]HADION\nlabel StatusLabel: CAR ON CHARGER", lobby);
    Assert.Contains ("button StartGameButton (disabled)", lobby);
  }

  [Fact]
  public void GameTypeChangesFromTheLobbyAndBackKeepsIt () {
    Game game = ToLobby (0, 0).Run ("tap gameTypeButton");
    int mark = game.Output.Length;
    game.Run ("tap RightArrow", "tap NextButton");
    // The lobby screen that was left hears no lobby update while the game type is chosen.
    Assert.DoesNotContain ("In PreGameLobbyBehaviour", game.Output.Substring (mark, game.Output.IndexOf ("POP: GameTypeSelectScene", mark) - mark));
    Assert.Contains ("label gameTypeButtonLabel: PRACTICE", game.Screen ());
    game.Run ("tap gameTypeButton", "tap BackButton");
    Assert.Contains ("label gameTypeButtonLabel: PRACTICE", game.Screen ());
    Assert.Contains ("POP: GameTypeSelectScene => PreGameLobbyScene", game.Output);
  }

  [Fact]
  public void BackReleasesTheCarAndGoesToCarSelect () {
    Game game = ToLobby (0, 0).Run ("tap BackButton");
    Assert.Contains ("scene CarSelectScene", game.Screen ());
    Assert.Equal (0ul, ((dynamic)game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData")).LocalPlayer.VehicleConnectionUUID);
  }

  // The car is switched off (its line leaves the vehicles file): the next lobby update reports it lost.
  [Fact]
  public void LostCarShowsThePopupAndOkGoesBackToCarSelect () {
    string cars = Path.GetTempFileName ();
    File.WriteAllText (cars, "01c0f1a2b3c40001 1 Red_Kourai 2a10 normal\n02c0f1a2b3c40002 2 Blue_Boson 2a10 full\n");
    Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", cars);
    try {
      Game game = ToLobby (0, 0);
      Assert.DoesNotContain ("OkButton", game.Screen ());
      File.WriteAllText (cars, "02c0f1a2b3c40002 2 Blue_Boson 2a10 full\n");
      game.Run ("tap gameTypeButton", "tap NextButton");
      Assert.Contains ("button OkButton", game.Screen ());
      Assert.Contains ("PreGameLobby.VehicleDisconnectedPopup.Show", game.Output);
      // Another lobby update arrives while the car is still gone: OK still acts once.
      game.Call ("GameServiceDataSender", "RequestLobbyUpdate", (byte)0);
      game.Run ("wait 1");
      int mark = game.Output.Length;
      game.Run ("tap OkButton");
      Assert.Single (game.Output.Substring (mark).Split ('\n'), line => line.Contains ("VehicleDisconnectedPopup.Ok"));
      Assert.Contains ("scene CarSelectScene", game.Screen ());
    } finally {
      Game.SetNativeEnvironment ("RUSHHOUR_VEHICLES", null);
      File.Delete (cars);
    }
  }

  [Fact]
  public void FailedGameGoesHome () {
    Game game = ToLobby (1, 0);
    RushhourStubGameFails ();
    game.Run ("wait 1");
    Assert.Contains ("scene HomeScene", game.Screen ());
    Assert.Null (game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData"));
  }

  // Played as the editor plays a chosen scene: no lobby exists, so the screen handles it as a failed game.
  [Fact]
  public void LobbyEnteredWithNoLobbyTreatsItAsFailed () {
    Game game = new Game ().Start ("PreGameLobbyScene").Run ("wait 1");
    Assert.Contains ("PreGameLobbyBehaviour: Received Lobby Failed Event", game.Output);
  }

  [Fact]
  public void TutorialLobbyHasTwoSlotsAndNoGameTypeButton () {
    Game game = new Game ();
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    game.Start ().Run ("tap PlayButton", "tap StartButton", "wait 4");
    string lobby = game.Screen ();
    Assert.Contains ("label VehicleLabel: LEVEL 4 [b]BOSON\nbutton VehicleSelectButton\nsprite CommanderHeadshotSprite: avatar_00\nbutton VehicleSelectButton\n" +
                     "label StartStatusLabel: [FF0000]TUTORIAL[-]", lobby);
    Assert.DoesNotContain ("gameTypeButton", lobby);
  }
}
