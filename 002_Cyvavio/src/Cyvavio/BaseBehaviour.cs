using System;
using System.Reflection;
using UnityEngine;
using Cyvavio.UI;

namespace Cyvavio
{
  /// <summary>
  /// Base of every screen. When its scene starts it gets the bundle the previous screen sent, then
  /// WillTransitionIn and DidTransitionIn; PushScene and PopScene run WillTransitionOut, move the
  /// navigation stack, then run DidTransitionOut before the next scene loads. A TransitionDelegate
  /// on the same object animates between the two hooks of each pair.
  /// </summary>
  public abstract class BaseBehaviour : MainThreadBehaviour
  {
    public enum NavigationTransitionType
    {
      Reveal,
      Dismiss
    }

    // The next scene is built by Application.LoadLevel, so the bundle waits here until it starts.
    private static Bundle _PendingBundle;

    // Set by a screen while Back must do nothing, e.g. during a connection or firmware update. A screen that turns
    // Back on (false) and has no OnBackButtonPressed goes back a scene on it.
    protected bool DeviceBackButtonIgnore
    {
      get { return _BackIgnored; }
      set { _BackIgnored = value; _BackTurnedOn |= !value; }
    }

    private bool _BackIgnored, _BackTurnedOn;

    private bool _Leaving;

    protected virtual void WillTransitionIn() { }
    protected virtual void DidTransitionIn() { }
    protected virtual void WillTransitionOut() { }
    protected virtual void DidTransitionOut() { }
    protected virtual void OnBundleAvailable(Bundle b) { }

    protected void Start()
    {
      Bundle bundle = _PendingBundle;
      _PendingBundle = null;
      if (bundle != null)
      {
        OnBundleAvailable(bundle);
      }
      WillTransitionIn();
      Transition(NavigationTransitionType.Reveal, DidTransitionIn);
    }

    protected override void Update()
    {
      if (Input.GetKeyDown(KeyCode.Escape) && !DeviceBackButtonIgnore && !_Leaving)
      {
        DAS.Info("BaseBehaviour", "Device back button");
        if (BackButtonAction != null)
        {
          BackButtonAction();
        }
        else
        {
          MethodInfo handler = GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
          if (handler != null)
          {
            handler.Invoke(this, null);
          }
          else if (_BackTurnedOn)
          {
            PopScene();
          }
        }
      }
      base.Update();
    }

    protected virtual void PushScene(string sceneName = null, Bundle bundle = null)
    {
      Leave(bundle, () => NavigationStack.SharedInstance.Push(sceneName));
    }

    /// <summary>
    /// Without a scene name it goes where the current navigator's Previous says, or else (no
    /// navigator, or one that does not know this scene) one step back on the stack.
    /// </summary>
    protected virtual void PopScene(string sceneName = null, Bundle bundle = null)
    {
      if (sceneName == null && Navigator.GetCurrent() != null)
      {
        sceneName = Navigator.GetCurrent().Previous();
      }
      if (sceneName == null || sceneName == Scene.ErrorScene.ToString())
      {
        Leave(bundle, () => NavigationStack.SharedInstance.Pop());
      }
      else
      {
        Leave(bundle, () => NavigationStack.SharedInstance.PopTo(sceneName));
      }
    }

    public static void SetUIState(UIState state)
    {
      DAS.Info("BaseBehaviour", "UIState " + state);
    }

    public void TurnOnTouch()
    {
      Camera.main.GetComponent<UICamera>().enabled = true;
    }

    public void TurnOffTouch()
    {
      Camera.main.GetComponent<UICamera>().enabled = false;
    }

    // A second Push or Pop while this screen is already leaving is ignored.
    private void Leave(Bundle bundle, Action loadScene)
    {
      if (_Leaving)
      {
        return;
      }
      _Leaving = true;
      WillTransitionOut();
      Transition(NavigationTransitionType.Dismiss, () => {
        _PendingBundle = bundle;
        loadScene();
        DidTransitionOut();
      });
    }

    private void Transition(NavigationTransitionType transitionType, Action completion)
    {
      TransitionDelegate transition = GetComponent<TransitionDelegate>();
      if (transition != null)
      {
        transition.HandleTransitionEvent(transitionType, completion);
      }
      else
      {
        completion();
      }
    }
  }
}
