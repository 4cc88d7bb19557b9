/*
 * Checks which first scene boot loads for each profile state. A fresh game reaches welcome, a
 * named profile reaches the skip screen, and a named profile with TutorialCompleted set to 1 goes
 * home. Each case uses its own Game.
 */
using Xunit;

public class BootTests {
  [Fact]
  public void BootGoesToWelcomeSkipOrHomeByTheProfile () {
    Assert.Contains ("Scene: TutorialWelcomeScene", new Game ().Start ().Output);

    Game named = new Game ();
    named.Call ("ProfileServiceDataSender", "SetName", "ANN");
    named.Start ();
    Assert.Contains ("Scene: TutorialSkipScene", named.Output);
    Assert.DoesNotContain ("Scene: TutorialWelcomeScene", named.Output);

    Game completed = new Game ();
    completed.Call ("ProfileServiceDataSender", "SetName", "ANN");
    completed.Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    completed.Start ();
    Assert.Contains ("Scene: HomeScene", completed.Output);
    Assert.DoesNotContain ("Scene: TutorialSkipScene", completed.Output);
  }
}
