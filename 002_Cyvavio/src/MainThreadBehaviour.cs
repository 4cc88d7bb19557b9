using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs work handed over from native callbacks on the main thread: DispatchMain queues it and the
/// next Update runs it.
/// </summary>
public class MainThreadBehaviour : MonoBehaviour
{
  /// <summary>
  /// What the device back button does now; one for the whole screen, so a widget can point it at
  /// its dialog and back again. Null (the default) leaves it to the screen's OnBackButtonPressed.
  /// </summary>
  public static Action BackButtonAction;
  public static readonly Action DefaultBackButtonAction = null;

  private readonly List<Action> _PendingActions = new List<Action>();

  protected void DispatchMain(Action action)
  {
    lock (_PendingActions)
    {
      _PendingActions.Add(action);
    }
  }

  /// <summary>
  /// Runs what was queued before this frame; work queued while running waits for the next one.
  /// </summary>
  protected virtual void Update()
  {
    Action[] actions;
    lock (_PendingActions)
    {
      if (_PendingActions.Count == 0)
      {
        return;
      }
      actions = _PendingActions.ToArray();
      _PendingActions.Clear();
    }
    foreach (Action action in actions)
    {
      action();
    }
  }
}
