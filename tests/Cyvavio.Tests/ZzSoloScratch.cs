using System;
using Xunit;

public class ZzSoloScratch {
  [Fact]
  public void Scratch () {
    Game game = new Game ();
    var err = new System.IO.StringWriter (); Console.SetError (err);
    game.Call ("ProfileServiceDataSender", "SetName", "ANN");
    if (Environment.GetEnvironmentVariable ("TUT") == null) game.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    game.Start ();
    string cmds = Environment.GetEnvironmentVariable ("SCRATCH") ?? "show";
    foreach (string c in cmds.Split (';')) {
      if (c.StartsWith ("!")) { System.Diagnostics.Process.Start ("/bin/sh", new[] { "-c", c.Substring (1) }).WaitForExit (); continue; }
      if (c.StartsWith ("@ai ")) { string[] w = c.Split (' '); game.Call ("GameServiceDataSender", "SendAddAI", uint.Parse (w[1]), Convert.ToUInt64 (w[2], 16)); continue; }
      game.Run (c);
      if (Environment.GetEnvironmentVariable ("PROBE") != null) {
        dynamic grid = game.Call ("UnityEngine.Host", "FindActive", "Grid");
        if (grid != null) {
          string line = "PROBE";
          foreach (dynamic child in grid.transform) line += " " + child.localPosition.x.ToString ("R");
          dynamic sv = game.Call ("UnityEngine.Host", "FindActive", "NGUIScrollView");
          line += " sv " + sv.transform.localPosition.x.ToString ("R");
          Console.WriteLine (line);
        }
      }
    }
    System.IO.File.WriteAllText ("/tmp/scratch/out.txt", game.Output + "\n---stderr---\n" + err);
  }
}
