using System;
using Xunit;

public class RaceTests {
  [Fact]
  public void Scratch () {
    var err = new System.IO.StringWriter (); Console.SetError (err);
    Game game = new Game ();
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    game.Start ();
    string cmds = Environment.GetEnvironmentVariable ("RACE9") ?? "show";
    foreach (string c in cmds.Split (';')) {
      game.Run (c);
      System.IO.File.WriteAllText ("/tmp/race9/out.txt", game.Output + "\n>>> " + c + "\n---stderr---\n" + err);
    }
    System.IO.File.WriteAllText ("/tmp/race9/out.txt", game.Output + "\n---stderr---\n" + err);
  }
}
