/*
 * Fills an NGUI table with slots for an item bay. Setting DataSource or changing Expanded calls
 * Refresh, which can destroy and recreate the slot objects, then binds each slot to an item and
 * routes slot taps to the Tapped event. When collapsed, it shows one slot per capacity position,
 * matched to items by slot number. When expanded, it lists the bay's items in a fixed order by
 * equip and ownership state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvavio.Models;
using UnityEngine;

namespace Cyvavio.UI
{
  public class ItemBayScrollView : MonoBehaviour
  {
    public event System.Action<ItemBayGenericSlot> Tapped;
    
    public UITable Table;
    public ItemBayGenericSlot SlotPrefab;
    public UIScrollView NGUIScrollView;
    public UISprite Background;
    public bool Flipped;
    public ItemBayGenericSlot FocusSlot;
    
    private bool _Expanded = false;
    private ItemBay _DataSource;

    #region Monobehaviour
    private void Awake()
    {
      // Table is always taken from the scroll view's children, replacing any value assigned
      // beforehand.
      Table = NGUIScrollView.GetComponentInChildren<UITable>();
      Table.transform.localPosition = new Vector3(-775.0f, 175.0f, 0.0f);
      Table.Smooth = true;
      if (Flipped)
      {
        Background.flip = UIBasicSprite.Flip.Vertically;
      }
    }
    #endregion

    #region Accessors
    public bool Expanded
    {
      get { return _Expanded; }
      set
      {
        // Refreshes only on a real change, and only when a data source exists.
        if (_Expanded != value)
        {
          _Expanded = value;
          if(_DataSource != null)
            Refresh(true);
        }
      }
    }
    
    public ItemBay DataSource
    {
      get { return _DataSource; }
      set
      {
        if (_DataSource != value)
        {
          _DataSource = value;
          // Runs even when the new value is null, so clearing the data source destroys the slots.
          Refresh(true);
        }
      }
    }
    #endregion

    #region Slot
    private void SlotTapped(ItemBayGenericSlot slot)
    {
      if (Tapped != null)
        Tapped(slot);
    }
    #endregion
    
    public void Refresh(bool recreateObjects)
    {
      if (recreateObjects)
      {
        foreach (var child in Table.transform)
        {
          GameObject.Destroy(((Transform) child).gameObject);
        }
      }

      // With no data source (set to null to clear the view) no slots are made.
      if (_DataSource == null)
      {
        return;
      }
  
      if (!_Expanded)
      {
        // Without recreation, slots are reused by position from the table's children. Empty
        // positions from SlotCount up to Capacity are locked; for example, with SlotCount 3 and
        // Capacity 5, empty slots 3 and 4 become Locked.
        for (uint index = 0; index < _DataSource.Capacity; index++)
        {
          ItemBayGenericSlot slot;
          if (recreateObjects)
          {
            var slotObject = NGUITools.AddChild(Table.gameObject, SlotPrefab.gameObject);
            slot = slotObject.GetComponent<ItemBayGenericSlot>();
          }
          else
          {
            slot = Table.children.ToArray()[index].GetComponent<ItemBayGenericSlot>();
          }
          slot.Index = index;
          slot.ItemBayScrollView = this;
          slot.gameObject.GetComponent<UISprite>().flip = Flipped ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing;
          slot.Tapped = SlotTapped;
  
          // An item fills this slot only if its slot number matches and it is equipped to this
          // bay's type.
          var item = _DataSource.Items.Find((bayItem) => bayItem.Slot == index && bayItem.EquippedBayId == _DataSource.Type);
          if (item != null)
          {
            slot.Item = item;
          }
          else
          {
            slot.Item = null;
            // Locking casts to ItemBaySlot, so in collapsed mode SlotPrefab must carry that
            // component. This overrides the Unequipped state the Item setter just chose.
            if (index >= _DataSource.SlotCount)
            {
              ((ItemBaySlot) slot).State = ItemBayGenericSlot.EquipState.Locked;
            }
          }
        }
      }
      else
      {
        uint index = 0;
        var items = new List<BayItem>();
        // Order: hard-equipped, then equipped or last equipped, then equippable, then purchased
        // but not equippable, then purchasable.
        items.AddRange(_DataSource.Items.Where((item) => item.EquipState == ItemEquipState.IES_HARD_EQUIPPED)); //IES_HARD_EQUIPPED
        items.AddRange(_DataSource.Items.Where((item) => item.EquipState == ItemEquipState.IES_EQUIPPED || item.EquipState == ItemEquipState.IES_LAST_EQUIPPED)); //IES_EQUIPPED/IES_LAST_EQUIPPED
        items.AddRange(_DataSource.Items.Where((item) => item.EquipState == ItemEquipState.IES_CAN_EQUIP)); //IES_CAN_EQUIP
        items.AddRange(_DataSource.Items.Where((item) => item.OwnershipState == ItemOwnershipState.IOS_PURCHASED && item.EquipState == ItemEquipState.IES_CAN_NOT_EQUIP)); //IOS_PURCHASED
        items.AddRange(_DataSource.Items.Where((item) => item.OwnershipState == ItemOwnershipState.IOS_CAN_BE_PURCHASED)); //IOS_CAN_BE_PURCHASED
        foreach (var item in items)
        {
          ItemBayGenericSlot slot;
          if (recreateObjects)
          {
            var slotObject = NGUITools.AddChild(Table.gameObject, SlotPrefab.gameObject);
            slot = slotObject.GetComponent<ItemBayGenericSlot>();
          }
          else
          {
            slot = Table.children.ToArray()[index].GetComponent<ItemBayGenericSlot>();
          }
          slot.Index = index;
          index++;
          slot.ItemBayScrollView = this;
          slot.gameObject.GetComponent<UISprite>().flip = Flipped ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing;
          slot.Tapped = SlotTapped;
          slot.Item = item;
          // While a slot has focus, every other item is shown as Unequipped, overriding the state
          // its Item setter chose.
          if (FocusSlot != null && item != FocusSlot.Item)
          {
            slot.State = ItemBayGenericSlot.EquipState.Unequipped;
          }
        }
      }
  
      Table.Reposition();
    }
  }
}
