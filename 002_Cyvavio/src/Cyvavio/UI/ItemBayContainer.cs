/*
 * Holds the attack and support item-bay scroll views and switches between an overview of both and
 * an edit view of one. Setting OperationMode raises OperationModeWillChange, then tweens the
 * captions, scale and position over 0.25 seconds. OperationModeChanged is raised only after the
 * animation has finished, and in edit modes only after the table reposition. The bay chosen for
 * editing is kept in _BayInEditMode, which the return to Overview uses to restore that bay's clip
 * region, slot prefab and layout.
 */
using UnityEngine;
using Cyvavio.Models;
using System.Collections.ObjectModel;

namespace Cyvavio.UI {
  public class ItemBayContainer : MonoBehaviour {
		
    public ItemBayScrollView AttackBay;
    public ItemBayScrollView SupportBay;
    public UIWidget BayCaptions;

    public ItemBayGenericSlot OverviewSlotPrefab;
    public ItemBayGenericSlot EditSlotPrefab;

    /// <summary>
    /// The bay currently expanded. It is set when entering an edit mode and cleared in the Overview
    /// tween callback.
    /// </summary>
    private ItemBayScrollView _BayInEditMode;
    /// <summary>
    /// Slot to focus when entering edit mode. It is copied to the edited bay and cleared on return
    /// to Overview.
    /// </summary>
    public ItemBayGenericSlot FocusSlot;

    public event System.Action<ItemBayGenericSlot> Tapped;
    public event System.Action<ItemBayDetailSlot> TappedTransaction;
    public event System.Action<Mode> OperationModeChanged;
    public event System.Action<Mode> OperationModeWillChange;

    private void Awake() {
      this.AttackBay.Tapped += this.HandleSlotTapped;
      this.SupportBay.Tapped += this.HandleSlotTapped;
    }

    private void HandleSlotTapped(ItemBayGenericSlot slot) {
      if (Tapped != null) {
        Tapped(slot);
      }
    }

    private void HandleTappedTransaction(ItemBayDetailSlot slot) {
      if (TappedTransaction != null) {
        TappedTransaction(slot);
      }
    }

    private ReadOnlyCollection<ItemBay> _ItemBays;
    /// <summary>
    /// Index 0 feeds the attack bay and index 1 the support bay, so the collection needs at least
    /// two entries. Assigning the same instance again does nothing.
    /// </summary>
    public ReadOnlyCollection<ItemBay> ItemBays {
      get {
        return _ItemBays;
      }
      set {
        if (this._ItemBays != value) {
          this._ItemBays = value;
          AttackBay.DataSource = this._ItemBays[0];
          SupportBay.DataSource = this._ItemBays[1];
        }
      }
    }

    public enum Mode {
      Overview,
      EditAttackBay,
      EditSupportBay
    }

    /// <summary>
    /// Defaults to Overview, the first enum value, so assigning Overview first triggers nothing.
    /// </summary>
    private Mode _OperationMode;
    public Mode OperationMode {
      get {
        return this._OperationMode;
      }
      set {
        // Listeners of OperationModeWillChange see the new mode before any state changes.
        if (this._OperationMode != value) {
          if (this.OperationModeWillChange != null) {
            this.OperationModeWillChange(value);
          }

          this._OperationMode = value;
          EventDelegate tweenFinishedCallback = null;
          // Return to Overview: both bays refresh, the captions fade to 1, and the container
          // scales to 1 and moves to (0, -100, 2). OperationModeChanged fires when the position
          // tween ends.
          if (this._OperationMode == Mode.Overview) {
            AttackBay.Refresh(false);
            SupportBay.Refresh(false);

            // fade in bay caption
            TweenAlpha tweenAlpha = TweenAlpha.Begin(BayCaptions.gameObject, 0.25f, 1f);
            tweenAlpha.SetStartToCurrentValue();
            // scale to normal size
            TweenScale tweenScale = TweenScale.Begin(this.gameObject, 0.25f, new Vector3(1f, 1f, 1f));
            tweenScale.SetStartToCurrentValue();
            // slide back to home
            TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, 0.25f, new Vector3(0f, -100f, 2f));
            tweenPosition.SetStartToCurrentValue();
            tweenFinishedCallback = new EventDelegate(() => {
              // Cleared only in the callback, because the steps below still use _BayInEditMode
              // right away.
              this._BayInEditMode = null;
              if (this.OperationModeChanged != null) {
                this.OperationModeChanged(this._OperationMode);
              }
            });
            tweenFinishedCallback.oneShot = true;
            EventDelegate.Set(tweenPosition.onFinished, tweenFinishedCallback);

            // restore clip widget
            UIPanel clipPanel = this._BayInEditMode.GetComponentInChildren<UIPanel>();
            clipPanel.clipOffset = new Vector2(0f, 0f);
            clipPanel.baseClipRegion = new Vector4(0f, 0f, 1920f, 380f);

            this._BayInEditMode.FocusSlot = null;
            FocusSlot = null;

            this._BayInEditMode.SlotPrefab = OverviewSlotPrefab;

            this._BayInEditMode.Expanded = false;
            // The table moves back from x -495, its edit-mode position, to -775.
            this._BayInEditMode.Table.transform.localPosition = new Vector3(-775f, 175f, 0f);
            this._BayInEditMode.NGUIScrollView.transform.localPosition = new Vector3(0f, this._BayInEditMode.NGUIScrollView.transform.localPosition.y, 0f);
            this._BayInEditMode.Table.repositionNow = true;

            // slot background image
            this._BayInEditMode.Background.enabled = true;
          } else {
            // Edit mode: the container is scaled to 2 and moved to y -559 for the attack bay or y
            // 400 for the support bay.
            float posY;
            if (this._OperationMode == Mode.EditAttackBay) {
              this._BayInEditMode = this.AttackBay;
              posY = -559f;
            } else {
              this._BayInEditMode = this.SupportBay;
              posY = 400f;
            }

            this._BayInEditMode.FocusSlot = FocusSlot;

            // fade out bay caption
            TweenAlpha tweenAlpha = TweenAlpha.Begin(BayCaptions.gameObject, 0.25f, 0f);
            tweenAlpha.SetStartToCurrentValue();
            // slide in to reach the top of the screen
            TweenScale tweenScale = TweenScale.Begin(this.gameObject, 0.25f, new Vector3(2f, 2f, 2f));
            tweenScale.SetStartToCurrentValue();
            // reposition to vertically center
            TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, 0.25f, new Vector3(0f, posY, 2f));
            tweenPosition.SetStartToCurrentValue();
            // Clip region, background, slot prefab and expansion change only after the move
            // finishes.
            EventDelegate onPositionTweenFinished = new EventDelegate(() => {
              // fix the clipping bounds
              UIPanel clipPanel = this._BayInEditMode.GetComponentInChildren<UIPanel>();
              clipPanel.clipOffset = new Vector2(-330f, 0f);
              clipPanel.baseClipRegion = new Vector4(0f, 0f, 960f, 380f);

              // disable background for the list view
              this._BayInEditMode.Background.enabled = false;

              this._BayInEditMode.SlotPrefab = EditSlotPrefab;

              // set expanded mode
              this._BayInEditMode.Expanded = true;
              // wait for the table to reposition itself
              // further event handling after the table reposition is necessary
              this._BayInEditMode.Table.onReposition += () => {
                // once the table finished positioning itself, stop listening for updates
                // when we change this value later NGUI will trigger repositions
                this._BayInEditMode.Table.onReposition = null;

                // Each detail slot in the table is hooked to TappedTransaction here, so every
                // child must carry an ItemBayDetailSlot.
                foreach (Transform child in this._BayInEditMode.Table.transform) {
                  ItemBayDetailSlot slot = child.GetComponent<ItemBayDetailSlot>();
                  slot.TappedTransaction += this.HandleTappedTransaction;
                }
                // signal the controller that we are fully set to full edit mode
                if (this.OperationModeChanged != null) {
                  this.OperationModeChanged(this._OperationMode);
                }
              };
              // The table moves to x -495, and repositionNow makes NGUI lay it out, which fires
              // the onReposition handler above.
              this._BayInEditMode.Table.transform.localPosition = new Vector3(-495f, 175f, 0f);
              this._BayInEditMode.Table.repositionNow = true;
            });
            onPositionTweenFinished.oneShot = true;
            EventDelegate.Set(tweenPosition.onFinished, onPositionTweenFinished);
          }
        }
      }
    }
  }
}
