using System;
using Xunit;
using Xunit.Abstractions;

public class RaceTests {
  private readonly ITestOutputHelper _Log;
  public RaceTests (ITestOutputHelper log) { _Log = log; }

  [Fact]
  public void Scratch () {
    Game game = new Game ();
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    game.Start ();
    game.Call ("Navigator", "CreateNavigator", 0);
    game.Call ("GameServiceDataSender", "SendSelectGameType", 6u, 0);
    game.Call ("GameServiceDataSender", "SendConnectVehicleForLocalPlayer", 0x01c0f1a2b3c40001ul);
    game.Call ("GameServiceDataSender", "SendAddAI", 1u, 0x02c0f1a2b3c40002ul);
    game.Call ("GameServiceDataSender", "RequestLobbyUpdate", (byte)0);
    game.Call ("UnityEngine.Application", "LoadLevel", "GamePadInputScene");
    game.Run ("wait 1", "show", "wait 7", "show");
    System.IO.File.WriteAllText ("/tmp/scratch/out.txt", game.Output);
  }
}
