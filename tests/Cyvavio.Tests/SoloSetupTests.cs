/*
 * Walks the solo path from home through game type choice, car selection and connection into the
 * lobby, using scripted taps and the Screen () and Output dumps. Home and ToCarSelect build each
 * starting point from a new Game, so the tests share no state. The car list keeps a fixed order,
 * so several tests reach a given car by a set number of right-arrow taps and depend on that order.
 * The last test also drives a lobby update through GameServiceDataSender and counts log lines from
 * one press.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class SoloSetupTests {
  // A named player at home (the first start is another issue's).
  private static Game Home () {
    return new Game ().AtHome ("ANN");
  }

  private static Game ToCarSelect () {
    // Accepts the default game type on the way to car select.
    return Home ().Run ("tap SinglePlayerButton", "tap NextButton");
  }

  [Fact]
  public void PlaySoloChoosesGameAndTargetThenConnectsTheCarAndEntersTheLobby () {
    Game game = Home ().Run ("tap SinglePlayerButton");
    string types = game.Screen ();
    // Battle is the first game type shown, with its two target values listed.
    Assert.Contains ("label gameName: Battle\nlabel gameDescription: Hit your opponents to score. Most points at the target wins.\n" +
                     "label gameSettings: Points\nlabel numPlayers: 2 OR MORE PLAYERS\nlabel mValue: 5\nlabel mValue: 10", types);
    Assert.Contains ("label gameName: Practice", types);

    // One right arrow moves to Practice and the second target arrow picks 5, as the logged
    // selection confirms.
    game.Run ("tap RightArrow", "tap mRightArrow#2", "tap NextButton");
    Assert.Contains ("GameTypeSelected: Practice to 5", game.Output);
    string cars = game.Screen ();
    Assert.Contains ("scene CarSelectScene", cars);
    Assert.Contains ("label ModelLabel: KOURAI\nsprite VehicleImage: vehicle_kourai-side\nlabel VehicleNameLabel: RED KOURAI", cars);
    Assert.Contains ("button StartButton\n", cars);

    // Start first shows the connecting scene. After 4 s the car is connected and the lobby carries
    // the chosen type and target.
    game.Run ("tap StartButton");
    Assert.Contains ("scene CarConnectingScene", game.Screen ());
    game.Run ("wait 4");
    string lobby = game.Screen ();
    Assert.Contains ("scene PreGameLobbyScene", lobby);
    Assert.Contains ("label gameTypeButtonLabel: PRACTICE", lobby);
    Assert.Contains ("GameDefinitionId: 2 GameTypeName: Practice ValueToReach: 5", game.Output);
    Assert.Contains ("VehicleConnectionUUID: 0x1C0F1A2B3C40001 ConnectionStates: Connected", game.Output);
  }

  [Fact]
  public void BackFromCarSelectGoesToGameTypeAndFromThereHome () {
    Game game = ToCarSelect ().Run ("tap BackButton");
    Assert.Contains ("scene GameTypeSelectScene", game.Screen ());
    game.Run ("tap BackButton");
    Assert.Contains ("scene HomeScene", game.Screen ());
    // Backing all the way out clears both the navigator's current entry and the lobby data, which
    // read back as null.
    Assert.Null (game.Call ("Navigator", "GetCurrent"));
    Assert.Null (game.Call ("GameServiceDataReceiver", "get_CurrentLobbyData"));
  }

  // The cars of stubs/rushhour/vehicles.txt in their order: the centred cell's state and the start button's.
  [Fact]
  public void CellsShowFirmwareLockBatteryAndAppStatesAndStartFollowsThem () {
    // Two steps right reach the car with a firmware update. Start runs the update, and 2 s later
    // the button reads SELECT.
    Game game = ToCarSelect ().Run ("tap ScrollViewButtonRight", "tap ScrollViewButtonRight");
    string katal = game.Screen ();
    Assert.Contains ("label StartButtonLabel: UPDATE", katal);
    Assert.Contains ("label StatusLabel: VEHICLE UPDATE AVAILABLE\nlabel VehicleNameLabel: KATAL", katal);
    game.Run ("tap StartButton");
    Assert.Contains ("UpdateFirmware.Complete: Success", game.Output);
    game.Run ("wait 2");
    Assert.Contains ("label StartButtonLabel: SELECT", game.Screen ());

    // The next car is locked and the one after it has a low battery. Both disable Start.
    game.Run ("tap ScrollViewButtonRight");
    string corax = game.Screen ();
    Assert.Contains ("button StartButton (disabled)", corax);
    Assert.Contains ("label StartButtonLabel: LOCKED", corax);
    Assert.Contains ("label StatusLabel: DEFEAT CORAX TO UNLOCK", corax);

    game.Run ("tap ScrollViewButtonRight");
    string rho = game.Screen ();
    Assert.Contains ("button StartButton (disabled)", rho);
    Assert.Contains ("label StatusLabel: LOW BATTERY\nlabel VehicleNameLabel: RHO", rho);

    // Three more steps reach the last car, which needs an app update. No right arrow remains at
    // the end of the list.
    for (int i = 0; i < 3; i++) {
      game.Run ("tap ScrollViewButtonRight");
    }
    string nova = game.Screen ();
    Assert.Contains ("button StartButton (disabled)", nova);
    Assert.Contains ("label StatusLabel: APP UPDATE REQUIRED\nlabel VehicleNameLabel: NOVA", nova);
    Assert.DoesNotContain ("ScrollViewButtonRight", nova);
  }

  [Fact]
  public void CarOutOfReachFailsToConnectAndBringsBackCarSelect () {
    Game game = ToCarSelect ();
    // Six steps right reach a car that cannot be reached. The failure status shows by 3.5 s, and
    // car select returns 2 s later on the same car.
    for (int i = 0; i < 6; i++) {
      game.Run ("tap ScrollViewButtonRight");
    }
    Assert.Contains ("label VehicleNameLabel: SPEKTRIX", game.Screen ());
    game.Run ("tap StartButton", "wait 3.5");
    Assert.Contains ("label StatusLabel: CONNECTION FAILED", game.Screen ());
    game.Run ("wait 2");
    string cars = game.Screen ();
    Assert.Contains ("scene CarSelectScene", cars);
    Assert.Contains ("label VehicleNameLabel: SPEKTRIX", cars);
  }

  // The developers' car pool filter (its own issue sets it) narrows the list to its cars.
  [Fact]
  public void CarPoolFilterListsOnlyItsCars () {
    Game game = Home ();
    // The filter is set before the car list is built, so only these two cars appear. The second
    // one is last, so it has no right arrow.
    game.Call ("Cyvavio.Bridge.VehicleServices", "SetFilter", new List<ulong> { 0x02c0f1a2b3c40002, 0x06c0f1a2b3c40006 });
    game.Run ("tap SinglePlayerButton", "tap NextButton");
    Assert.Contains ("label VehicleNameLabel: BLUE BOSON", game.Screen ());
    game.Run ("tap ScrollViewButtonRight");
    string cars = game.Screen ();
    Assert.Contains ("label VehicleNameLabel: HADION", cars);
    Assert.DoesNotContain ("KOURAI", cars);
    Assert.DoesNotContain ("ScrollViewButtonRight", cars);
  }

  // Rook in a battle lobby hints at a race; put away, the hint comes back with the next lobby update, and one press
  // then acts once.
  [Fact]
  public void GameTypeHintShownAgainActsOncePerPress () {
    // The script enters a battle lobby with Rook chosen, waits for the hint, then puts it away
    // with LeftButton.
    Game game = Home ().Run ("tap SinglePlayerButton", "tap NextButton", "tap StartButton", "wait 4", "tap VehicleSelectButton#2",
      "tap CommanderButton#1", "tap RightArrowButton", "tap RightArrowButton", "tap ChallengeButton", "wait 10", "tap LeftButton");
    Assert.DoesNotContain ("button RightButton", game.Screen ());
    // A lobby update request must bring the hint back.
    game.Call ("GameServiceDataSender", "RequestLobbyUpdate", (byte)0);
    game.Run ("wait 1");
    Assert.Contains ("button RightButton", game.Screen ());
    // The output length before the press marks where this press's log begins. The counts below
    // therefore see only the lines that this press caused, and each must appear once.
    int mark = game.Output.Length;
    game.Run ("tap RightButton");
    Assert.Single (Regex.Matches (game.Output.Substring (mark), "GameTypePopup.Confirm"));
    Assert.Single (Regex.Matches (game.Output.Substring (mark), "GameTypeSelected: Race to 3"));
  }
}
