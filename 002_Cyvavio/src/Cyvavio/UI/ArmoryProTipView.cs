/*
 * A slide-out panel showing two localized tip paragraphs. Setting State tweens the panel between
 * two fixed x positions and turns the disclosure icon. _TransitionInProgress rejects further
 * changes until the position tween ends, and DidChangeState fires at that point. OnTapFrame
 * toggles between the two states.
 */
using UnityEngine;
using System;

namespace Cyvavio.UI {
  public class ArmoryProTipView : MonoBehaviour {
    public enum ViewState {
      Collapsed,
      Expanded
    }

    /// <summary>
    /// Local x positions of View for each state.
    /// </summary>
    private const float _ViewXPositionCollapsed = -1630f;
    private const float _ViewXPositionExpanded = -215f;

    public UIWidget View;
    /// <summary>
    /// Enabled while the panel is out, covering the time from the start of expanding to the end of
    /// collapsing.
    /// </summary>
    public UIWidget BlockInteraction;
    public UILabel ViewTitle;
    public UILabel ParagraphTitle1;
    public UILabel ParagraphTitle2;
    public UILabel ParagraphDescription1;
    public UILabel ParagraphDescription2;
    public UIWidget DisclosureIcon;

    public event Action<ArmoryProTipView> DidChangeState;

    private bool _TransitionInProgress;
    private ViewState _State;

    void Awake() {
      BlockInteraction.enabled = false;
      ViewTitle.text = string.Format("{0}[FF0000]{1}", Localization.Get("armoryProTips.titleLabel.pro"),
                                   Localization.Get("armoryProTips.titleLabel.tip")).ToUpper();
      ParagraphTitle1.text = Localization.Get("armoryProTip.bay.title").ToUpper();
      ParagraphDescription1.text = Localization.Get("armoryProTip.bay.description");
      ParagraphTitle2.text = Localization.Get("armoryProTip.chassis.title").ToUpper();
      ParagraphDescription2.text = Localization.Get("armoryProTip.chassis.Description");
    }

    public ViewState State {
      get {
        return _State;
      }
      set {
        // A change requested during an animation is dropped, not queued, so fast repeated taps are
        // ignored.
        if (!_TransitionInProgress && _State != value) {
          AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
          _TransitionInProgress = true;
          _State = value;
          Vector3 position = View.transform.localPosition;
          if (_State == ViewState.Collapsed) {
            position.x = _ViewXPositionCollapsed;
          }
          else {
            position.x = _ViewXPositionExpanded;
            // The blocker is turned on as the expansion starts but turned off only in the finish
            // callback after collapsing.
            BlockInteraction.enabled = true;
          }
          Vector3 currentRotation = DisclosureIcon.transform.rotation.eulerAngles;
          currentRotation.z -= 180f;
          Quaternion rotation = Quaternion.RotateTowards(DisclosureIcon.transform.rotation,
                                                         Quaternion.Euler(currentRotation), -180f);
          // The icon tween lasts 0.5s while the panel tween lasts 0.25s; only the panel tween's
          // finish clears the busy flag.
          TweenRotation tweenRotation = TweenRotation.Begin(DisclosureIcon.gameObject, 0.5f, rotation);
          tweenRotation.SetStartToCurrentValue();
          TweenPosition tweenPosition = TweenPosition.Begin(View.gameObject, 0.25f, position);
          tweenPosition.SetStartToCurrentValue();
          // Completion is tied to the position tween alone.
          tweenPosition.SetOnFinished(new EventDelegate(delegate() {
                if (_State == ViewState.Collapsed) {
                  BlockInteraction.enabled = false;
                }
                _TransitionInProgress = false;
                if (DidChangeState != null) {
                  DidChangeState(this);
                }
              }));
        }
      }
    }

    public void OnTapFrame() {
      if (State == ViewState.Collapsed) {
        State = ViewState.Expanded;
      }
      else {
        State = ViewState.Collapsed;
      }
    }

  }
}
