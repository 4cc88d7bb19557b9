/*
 * Shows a vehicle's item bays as a grid of slots, one row per bay, with equipped slots coloured
 * differently from empty ones. Assigning ItemBays rebuilds the whole grid and resizes Background
 * to fit it. OnChicletTapped passes taps on to the Tapped callback.
 */
using UnityEngine;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cyvavio.Models;

namespace Cyvavio.UI {
  public class ArmoryChiclet : MonoBehaviour {
    public UILabel Label;
    public UISprite Background;
    public UIGrid Grid;
    public GameObject ChicletSlot;
    public bool DynamicHeight;

    public Action<ArmoryChiclet> Tapped;

    private ReadOnlyCollection<ItemBay> _ItemBays;
    /// <summary>
    /// Extra pixels added around the grid when sizing Background.
    /// </summary>
    private int _WidthPadding = 40;
    private int _HeightPadding = 90;

    void Start() {
      Label.text = Localization.Get("garageVehicleDetail.label.armory").ToUpper();
      Color color = SystemColors.UnequippedArmorySlot;
      Background.color = color;
      // Default and hover use the same colour; pressed uses the same colour at 0.8 alpha.
      Background.GetComponent<UIButton>().defaultColor = color;
      Background.GetComponent<UIButton>().hover = color;
      Background.GetComponent<UIButton>().pressed = new Color(color.r, color.g, color.b, 0.8f);
    }

    public bool ButtonEnabled {
      get {
        return Background.GetComponent<UIButton>().enabled;
      }
      set {
        Background.GetComponent<UIButton>().enabled = value;
      }
    }

    public ReadOnlyCollection<ItemBay> ItemBays {
      get {
        return _ItemBays;
      }
      set {
        // This is a reference comparison, so reassigning the same collection does not rebuild the
        // grid even if its contents changed.
        if (_ItemBays != value) {
          _ItemBays = value;
          foreach (Transform chiclet in Grid.GetChildList()) {
            // NGUITools.Destroy takes each old slot out of the grid at once (the object itself goes
            // at the end of the frame), so only the new slots are counted below.
            NGUITools.Destroy(chiclet.gameObject);
          }
          // Max throws on an empty sequence, so at least one bay is required.
          Grid.maxPerLine = _ItemBays.Select(b => b.Capacity).Max();
          foreach (ItemBay bay in _ItemBays) {
            // Each bay gets maxPerLine slots, so each bay fills exactly one row; slots past that
            // bay's capacity are created but deactivated.
            for (int i = 0; i < Grid.maxPerLine; i++) {
              ChicletSlot chiclet = NGUITools.AddChild(Grid.gameObject, ChicletSlot).GetComponent<ChicletSlot>();
              // Example: with capacity 3, ActiveCount 1 and maxPerLine 4, slot 0 is equipped,
              // slots 1 and 2 are unequipped, and slot 3 is hidden.
              if (i < bay.Capacity) {
                if (i < bay.ActiveCount) {
                  chiclet.Equipped = true;
                  chiclet.GetComponent<UISprite>().color = SystemColors.EquippedArmorySlot;
                }
                else {
                  chiclet.Equipped = false;
                  chiclet.GetComponent<UISprite>().color = SystemColors.UnequippedArmorySlot;
                }
              }
              else {
                chiclet.gameObject.SetActive(false);
              }
            }
          }
          // Without DynamicHeight, the background is always sized for two rows whatever the bay
          // count.
          int rowCount = 2;
          if (DynamicHeight) {
            // Example: 3 bays with a largest capacity of 4 give 12 slots, which is 3 rows.
            rowCount = Mathf.CeilToInt(Grid.GetChildList().Count / (float)Grid.maxPerLine);
          }
          Grid.repositionNow = true;
          // Example: a cellWidth of 50 with maxPerLine 4 gives a width of 50*4+40 = 240.
          Background.width = (int)Grid.cellWidth * Grid.maxPerLine + _WidthPadding;
          Background.height = (int)Grid.cellHeight * rowCount + _HeightPadding;
        }
      }
    }

    public void Refresh() {
    }

    public void OnChicletTapped() {
      if (Tapped != null) {
        Tapped(this);
      }
    }
  }
}
