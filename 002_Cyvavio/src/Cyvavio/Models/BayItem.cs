using System;

namespace Cyvavio.Models
{
  /// <summary>
  /// An item listed in one of a car's item bays: the catalogue item (GameItem) with the car's
  /// ownership and equip state of it. The bay updates it in place when the car's state changes.
  /// </summary>
  public class BayItem
  {
    /// <summary>
    /// The car's state of one item, as the vehicle service reports it.
    /// </summary>
    public class Descriptor
    {
      public byte GameItemId;
      public ItemEquipState EquipState;
      public ItemOwnershipState OwnershipState;
      public byte EquippedBayId;
      public int Slot;
    }

    public byte Id { get; private set; }
    public string LocalizedName { get; private set; }
    public string LocalizedDescription { get; private set; }
    public string DetailImage { get; private set; }
    public string Type { get; private set; }
    public uint Price { get; private set; }
    public ItemEquipState EquipState { get; private set; }
    public ItemOwnershipState OwnershipState { get; private set; }
    public ItemBay.SymbolicType EquippedBayId { get; private set; }
    public int Slot { get; private set; }

    /// <summary>
    /// The bay the item is listed in; null for an item made outside a car (a preview).
    /// </summary>
    public ItemBay Bay { get; internal set; }

    public BayItem(Descriptor descriptor)
    {
      Id = descriptor.GameItemId;
      LocalizedName = LocalizedDescription = DetailImage = Type = string.Empty;
      GameItem item;
      if (GameItem.GetGameItemDict().TryGetValue(Id, out item)) {
        LocalizedName = Localization.Get(item.ItemName);
        LocalizedDescription = Localization.Get(item.ItemDescription);
        DetailImage = item.ImageName;
        Type = Localization.Get(item.Trait);
        Price = item.Price;
      }
      Update(descriptor);
    }

    internal bool IsEquipped
    {
      get {
        return EquipState == ItemEquipState.IES_EQUIPPED || EquipState == ItemEquipState.IES_LAST_EQUIPPED
          || EquipState == ItemEquipState.IES_HARD_EQUIPPED;
      }
    }

    internal void Update(Descriptor descriptor)
    {
      EquipState = descriptor.EquipState;
      OwnershipState = descriptor.OwnershipState;
      EquippedBayId = (ItemBay.SymbolicType)descriptor.EquippedBayId;
      Slot = descriptor.Slot;
    }
  }
}
