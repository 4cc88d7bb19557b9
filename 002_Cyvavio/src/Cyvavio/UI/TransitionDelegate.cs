/*
 * Declares the handler a component implements to run a navigation transition of a given type, with
 * a completion block.
 */
using UnityEngine;

namespace Cyvavio.UI
{
  public abstract class TransitionDelegate : MonoBehaviour
  {
    public abstract void HandleTransitionEvent(BaseBehaviour.NavigationTransitionType transitionType, System.Action completionBlock);
  }  
}
