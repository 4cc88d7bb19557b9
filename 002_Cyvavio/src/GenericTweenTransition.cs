using Cyvavio.UI;
using UnityEngine;

/// <summary>
/// Plays every listed tweener forward on Reveal and in reverse otherwise.
/// </summary>
public class GenericTweenTransition : TransitionDelegate {

  [SerializeField]
  public UITweener[] Tweeners;

  /// <summary>
  /// Tweeners are disabled so none plays before a transition asks for it.
  /// </summary>
  private void Awake() {
    // disable all tweeners
    foreach(var tweener in Tweeners){
      tweener.enabled = false;
    }
  }

  public override void HandleTransitionEvent(Cyvavio.BaseBehaviour.NavigationTransitionType transitionType, System.Action completionBlock) {

    // count down finished tweeners and call completion block when 0
    int tweenersCount = Tweeners.Length;

    foreach (var tweener in Tweeners) {
      // AddOnFinished is called on every transition, so the same tweener keeps earlier callbacks
      // from previous transitions.
      tweener.AddOnFinished(() => {
        tweenersCount--;
        if (tweenersCount == 0) {
          completionBlock();
        }
      });

      tweener.enabled = true;
      if (transitionType == Cyvavio.BaseBehaviour.NavigationTransitionType.Reveal) {
        tweener.PlayForward();
      } else {
        tweener.PlayReverse();
      }
    }
  }
}
