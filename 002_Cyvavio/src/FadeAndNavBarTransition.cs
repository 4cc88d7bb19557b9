/*
 * Runs a screen transition by sliding the navigation bar along y and fading the background, then
 * calls completionBlock once every started tween has finished. A shared counter holds the number
 * of tweens started. Each tween's onFinished decrements it, and the tween that brings it to 0
 * calls completionBlock. Either object may be unset, in which case its tween is skipped.
 */
using static Cyvavio.BaseBehaviour;
using Cyvavio.UI;
using UnityEngine;
using System;

public class FadeAndNavBarTransition : Cyvavio.UI.TransitionDelegate {

  public GameObject NavigationBar;
  public GameObject Background;

  public override void HandleTransitionEvent(NavigationTransitionType transitionType, System.Action completionBlock) {
    // Fade In Transition Duration
    const float kTransitionDuration = 0.5f;

    // Navbar transition properties
    const float kOnscreenPos = 740;
    const float kOffscreenPos = 540;

    // Captured by transitionComplete. With two tweens started it reaches 2, and the second tween
    // to finish calls completionBlock. With neither NavigationBar nor Background set, nothing
    // starts and completionBlock is not called here.
    uint tweensPending = 0;

    EventDelegate transitionComplete = new EventDelegate(() => {
      tweensPending--;

      if (tweensPending == 0) {
        completionBlock();
      }
    });
    // oneShot makes each tween's finished list drop the delegate after running it, so a reused
    // tween does not call it again.
    transitionComplete.oneShot = true;

    // Reveal moves the bar from y 740 to 540 and fades the background from 0 to 1. Any other type
    // does the reverse: y 540 to 740 and alpha 1 to 0.
    if (transitionType == NavigationTransitionType.Reveal) {
      // deal with the nav bar first
      if (NavigationBar != null) {
        tweensPending++;

        // Only y is animated; x and z are kept from the current position.
        Vector3 fromPosition = new Vector3(NavigationBar.transform.position.x,
                                           kOnscreenPos,
                                           NavigationBar.transform.position.z);

        Vector3 toPosition = new Vector3(NavigationBar.transform.position.x,
                                         kOffscreenPos,
                                         NavigationBar.transform.position.z);

        TweenPosition tweenPosition = TweenPosition.Begin(NavigationBar,
                                                          kTransitionDuration,
                                                          toPosition);
        // Setting from after Begin makes the tween start at y 740 rather than at the bar's current
        // position.
        tweenPosition.from = fromPosition;
        EventDelegate.Add(tweenPosition.onFinished, transitionComplete);
      }

      // handle the background
      if (Background != null) {
        tweensPending++;

        TweenAlpha tweenAlpha = TweenAlpha.Begin(Background, kTransitionDuration, 1f);
        tweenAlpha.from = 0f;
        EventDelegate.Add(tweenAlpha.onFinished, transitionComplete);
      }

    } else {
      // deal with the nav bar first
      if (NavigationBar != null) {
        tweensPending++;

        Vector3 fromPosition = new Vector3(NavigationBar.transform.position.x,
                                           kOffscreenPos,
                                           NavigationBar.transform.position.z);

        Vector3 toPosition = new Vector3(NavigationBar.transform.position.x,
                                         kOnscreenPos,
                                         NavigationBar.transform.position.z);

        TweenPosition tweenPosition = TweenPosition.Begin(NavigationBar, kTransitionDuration, toPosition);
        tweenPosition.from = fromPosition;
        EventDelegate.Add(tweenPosition.onFinished, transitionComplete);
      }

      // handle the background
      if (Background != null) {
        tweensPending++;

        TweenAlpha tweenAlpha = TweenAlpha.Begin(Background, kTransitionDuration, 0f);
        tweenAlpha.from = 1f;
        EventDelegate.Add(tweenAlpha.onFinished, transitionComplete);
      }
    }
  }

}
