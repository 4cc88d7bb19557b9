using UnityEngine;
using Cyvavio.UI;

/// <summary>
/// Game scene transition. Handles starting the game set.
/// </summary>
public class GameSceneBehaviour : Cyvavio.BaseBehaviour{

  /// <summary>
  /// The place control.
	/// </summary>
  public place mPlace;

  /// <summary>
  /// Set the place before transitioning into the scene
  /// </summary>
  protected override void WillTransitionIn() {
    // Places count from 0, so 3 shows the fourth-place badge; it is set before the scene becomes
    // visible.
    mPlace.SetPlace(3);
  }

  public void CarFinishedTweening() {
  }
}
