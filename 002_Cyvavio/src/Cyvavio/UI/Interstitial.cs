/*
 * Full-screen overlay with a label. Show fades its panel in and Dismiss fades it out, each running
 * an optional completion once the fade ends. Awake starts it inactive, with alpha 0 and no text.
 * Both methods reuse the tween that TweenAlpha.Begin returns for this object, so the callback of
 * the latest Show or Dismiss is the one that runs.
 */
using UnityEngine;
using System;

namespace Cyvavio.UI {
  public class Interstitial : MonoBehaviour {

    public GameObject Spinner;
    public GameObject Background;
    public UILabel Label;

    private EventDelegate _DisplayCompletionBlock;
    private void Awake() {
      this.gameObject.SetActive(false);
      GetComponent<UIPanel>().alpha = 0f;
      this.Label.text = null;
    }

    /// <summary>
    /// A null textColor keeps the label's current colour.
    /// </summary>
    public void Show(float duration, string text, Color? textColor, System.Action completionBlock = null) {
      this.Label.text = text;
      if (textColor != null) {
        this.Label.color = textColor.Value;
      }
      this.gameObject.SetActive(true);
      TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, duration, 1f);
      tweenAlpha.SetStartToCurrentValue();
      // A callback still pending on the reused tween (e.g. a Dismiss's) must not run after this fade.
      tweenAlpha.onFinished.Clear();

      if (completionBlock != null) {
        this._DisplayCompletionBlock = new EventDelegate(() => {
          completionBlock();
        });
        this._DisplayCompletionBlock.oneShot = true;

        // EventDelegate.Set replaces the finished list, so only this completion runs after the
        // fade-in.
        EventDelegate.Set(tweenAlpha.onFinished, this._DisplayCompletionBlock);
      }
    }

    public void Dismiss(float duration, System.Action completionBlock = null) {
      // The fade target is 0.01. The finish callback deactivates the object before completionBlock
      // runs.
      TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, duration, 0.01f);
      tweenAlpha.SetStartToCurrentValue();

      if (completionBlock != null) {
        this._DisplayCompletionBlock = new EventDelegate(() => {
          this.gameObject.SetActive(false);
          completionBlock();
        });
        this._DisplayCompletionBlock.oneShot = true;

        EventDelegate.Set(tweenAlpha.onFinished, this._DisplayCompletionBlock);
      } else {
        // Hidden once the fade ends, so the fade plays and the next Show fades in from it.
        EventDelegate.Set(tweenAlpha.onFinished, new EventDelegate(() => this.gameObject.SetActive(false)));
      }
    }
  }
}
