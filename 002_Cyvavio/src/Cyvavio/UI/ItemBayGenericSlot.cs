/*
 * Holds what every item-bay slot shares: the item image, the index, the tap callback and the link
 * to the owning scroll view, with State left to each subclass.
 */
using System.IO;
using Cyvavio.Models;
using UnityEngine;

namespace Cyvavio.UI
{
  public abstract class ItemBayGenericSlot : MonoBehaviour
  {
    public UISprite ItemSprite;
    public uint Index;
    public System.Action<ItemBayGenericSlot> Tapped;
  
    public abstract EquipState State { get; set; }
    private BayItem _Item;
    public virtual BayItem Item
    {
      get { return _Item; }
      set
      {
        _Item = value;
        if (_Item != null)
        {
          // The atlas sprite name is the prefix plus the image file name without folder or
          // extension; for example, "icons/shield.png" gives "car_Item_shield".
          string spriteName = "car_Item_" + Path.GetFileNameWithoutExtension(Item.DetailImage);
          ItemSprite.SetAtlasSprite(ItemSprite.atlas.GetSprite(spriteName));
          ItemSprite.enabled = true;
        }
        else
        {
          ItemSprite.enabled = false;
        }
      }
    }
  
    private ItemBayScrollView _ItemBayScrollView;
    public ItemBayScrollView ItemBayScrollView
    {
      get { return _ItemBayScrollView; }
      set
      {
        _ItemBayScrollView = value;
        // Points the slot's UIDragScrollView at the view's NGUI scroll view, so dragging on the
        // slot scrolls the list. The component must be present.
        if (_ItemBayScrollView != null)
          GetComponent<UIDragScrollView>().scrollView = _ItemBayScrollView.NGUIScrollView;
        else
          GetComponent<UIDragScrollView>().scrollView = null;
      }
    }

    public void OnTapped()
    {
      if (Tapped != null)
        Tapped(this);
    }
    
    public enum EquipState
    {
      Equipped,
      Unequipped,
      Locked
    }  
  }
}
