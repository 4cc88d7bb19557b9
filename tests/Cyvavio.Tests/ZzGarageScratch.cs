// TEMPORARY scratch driver of the garage/armory helper (to be deleted): runs /tmp/gs/cmds when present.
using System;
using System.IO;
using Xunit;

public class ZzGarageScratch {
  [Fact]
  public void Run () {
    if (!File.Exists ("/tmp/gs/cmds")) return;
    TextWriter error = Console.Error;
    Game game = new Game ();
    StringWriter err = new StringWriter ();
    Console.SetError (err);
    try {
      game.Call ("ProfileServiceDataSender", "SetName", "ANN");
      game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
      game.Call ("ProfileServiceDataSender", "AddPoints", 1000u);
      game.Start ();
      foreach (string line in File.ReadAllLines ("/tmp/gs/cmds")) {
        game.Run (line);
      }
    } finally {
      Console.SetError (error);
      File.WriteAllText ("/tmp/gs/out", game.Output + "\n---- stderr\n" + err);
    }
  }
}
