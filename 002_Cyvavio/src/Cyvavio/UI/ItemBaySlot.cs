/*
 * Draws a collapsed bay position. Its State sets the slot color and an overlay, which is hidden
 * when equipped, shows a plus when empty and a lock when locked.
 */
using Cyvavio.Models;
using UnityEngine;

namespace Cyvavio.UI
{
  public class ItemBaySlot : ItemBayGenericSlot
  {
    public UISprite UnavailableSprite;

    private EquipState _State;

    private void Awake()
    {
      // Slots start Locked until an item is assigned.
      State = EquipState.Locked;
    }

    public override BayItem Item
    {
      get { return base.Item; }
      set
      {
        // Any item means Equipped and null means Unequipped, so Locked is only reached by setting
        // State directly.
        base.Item = value;
        if (Item != null)
        {
          State = EquipState.Equipped;
        }
        else
        {
          State = EquipState.Unequipped;
        }
      }
    }

    public override EquipState State
    {
      get { return _State; }
      set
      {
        _State = value;
        switch (_State)
        {
          case EquipState.Equipped:
            GetComponent<UISprite>().color = SystemColors.EquippedArmorySlot;
            UnavailableSprite.enabled = false;
            break;
          case EquipState.Unequipped:
            GetComponent<UISprite>().color = SystemColors.UnequippedArmorySlot2;
            UnavailableSprite.SetAtlasSprite(UnavailableSprite.atlas.GetSprite("UI_item_plus"));
            UnavailableSprite.enabled = true;
            break;
          case EquipState.Locked:
            GetComponent<UISprite>().color = SystemColors.UnequippedArmorySlot2;
            UnavailableSprite.SetAtlasSprite(UnavailableSprite.atlas.GetSprite("UI_item_lock"));
            UnavailableSprite.enabled = true;
            break;
        }
      }
    }
  }
}
