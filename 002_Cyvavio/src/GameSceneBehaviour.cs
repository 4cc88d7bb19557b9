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
    // The value 3 is passed as written and has no stated meaning here; it is applied before the
    // scene becomes visible.
    mPlace.SetPlace(3);
  }

  public void CarFinishedTweening() {
  }
}
