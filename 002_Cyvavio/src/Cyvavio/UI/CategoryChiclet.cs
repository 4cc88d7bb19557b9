/*
 * Draws an upgrade category as a tinted box holding one slot per unit of capacity, with slots
 * filled up to the active count, and reports taps through the Tapped callback. Setting Category
 * rebuilds the slots, colours and size. Refresh only re-marks which existing slots are filled, so
 * it relies on the slot count still matching the category.
 */
using Cyvavio.Models;
using UnityEngine;
using System;

namespace Cyvavio.UI {
  public class CategoryChiclet : MonoBehaviour {

    public UILabel Label;
    public UISprite Background;
    public UIGrid Grid;
    public GameObject ChicletSlot;
    /// <summary>
    /// When true, the background height follows the actual number of slot rows instead of a fixed
    /// 2.
    /// </summary>
    public bool DynamicHeight = false;

    /// <summary>
    /// Extra pixels added to the grid's width and height when sizing the background.
    /// </summary>
    private int _WidthPadding = 60;
    private int _HeightPadding = 90;

    private Color _TintColor;

    public System.Action<CategoryChiclet> Tapped;

    public bool ButtonEnabled {
      get {
        return Background.GetComponent<UIButton>().enabled;
      }
      set {
        Background.GetComponent<UIButton>().enabled = value;
      }
    }

    private UpgradeCategory _Category;
    public UpgradeCategory Category {
      get {
        return _Category;
      }
      set {
        // Assigning the same category again does nothing, so a changed ActiveCount is shown
        // through Refresh.
        if (_Category != value) {
          _Category = value;

          // clear existing chiclets
          foreach (Transform child in Grid.GetChildList()) {
            // NGUITools.Destroy takes each old child out of the grid at once, so the DynamicHeight
            // row count below counts only the new slots.
            NGUITools.Destroy(child.gameObject);
          }

          _TintColor = SystemColors.ColorForCategory(_Category);

          Label.text = _Category.LocalizedName.ToUpper();
          Label.color = _TintColor;
          Background.color = _TintColor;

          Background.GetComponent<UIButton>().defaultColor = _TintColor;
          Background.GetComponent<UIButton>().hover = _TintColor;
          // The pressed state uses the tint at 0.8 alpha.
          Background.GetComponent<UIButton>().pressed = new Color(_TintColor.r, _TintColor.g, _TintColor.b, 0.8f);

          for (int i = 0; i < _Category.Capacity; ++i) {
            var slot = NGUITools.AddChild(this.Grid.gameObject, this.ChicletSlot).GetComponent<ChicletSlot>();
            // Slots with an index below ActiveCount are filled. For example, capacity 4 with
            // ActiveCount 1 gives one full slot and three empty ones.
            slot.Equipped = i < _Category.ActiveCount;
            slot.GetComponent<UISprite>().color = _TintColor;
          }

          int numRows = 2;
          if (DynamicHeight) {
            // Rows are rounded up: 5 slots with maxPerLine 3 give ceil(5/3) = 2 rows.
            numRows = Mathf.CeilToInt((float)Grid.GetChildList().Count / (float)Grid.maxPerLine);
          }
          Grid.repositionNow = true;

          // Size example: cellWidth 100 with maxPerLine 3 gives a width of 100*3+60 = 360.
          // cellHeight 50 with 2 rows gives a height of 50*2+90 = 190.
          Background.width = (int)Grid.cellWidth * Grid.maxPerLine + _WidthPadding;
          Background.height = (int)Grid.cellHeight * numRows + _HeightPadding;
        }
      }
    }

    public void Refresh() {
      // update each chiclet slot
      Transform[] children = this.Grid.GetChildList().ToArray();
      // Slots are matched to the count by child order, so the first ActiveCount children show as
      // equipped.
      for (int i = 0; i < children.Length; ++i) {
        children[i].GetComponent<ChicletSlot>().Equipped = i < this._Category.ActiveCount;
      }
    }

    /// <summary>
    /// Called from the button; forwards the tap to Tapped when a listener is set.
    /// </summary>
    public void OnChicletTapped() {
      if (Tapped != null) {
        Tapped(this);
      }
    }
  }
}
