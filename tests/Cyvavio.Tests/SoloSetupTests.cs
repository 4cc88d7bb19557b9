using System;
using Xunit;

public class SoloSetupTests {
  [Fact]
  public void Scratch () {
    Game game = new Game ();
    var err = new System.IO.StringWriter (); Console.SetError (err);
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    game.Start ();
    string cmds = Environment.GetEnvironmentVariable ("SCRATCH") ?? "show";
    game.Run (cmds.Split (';'));
    System.IO.File.WriteAllText ("/tmp/scratch/out.txt", game.Output + "\n---stderr---\n" + err);
  }
}
