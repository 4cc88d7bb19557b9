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
      // One-shot, so each transition's callback leaves the tweener once it has run.
      EventDelegate.Add(tweener.onFinished, () => {
        tweenersCount--;
        if (tweenersCount == 0) {
          completionBlock();
        }
      }, true);

      tweener.enabled = true;
      if (transitionType == Cyvavio.BaseBehaviour.NavigationTransitionType.Reveal) {
        tweener.PlayForward();
      } else {
        tweener.PlayReverse();
      }
    }
  }
}
