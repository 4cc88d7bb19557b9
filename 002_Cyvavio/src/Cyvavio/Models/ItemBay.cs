using Cyvavio.Bridge;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvavio.Models
{
  /// <summary>
  /// One item bay of a car: its catalogue entry (name, capacity) and the car's items for it. The
  /// same instances live as long as the car, and Refresh updates them in place.
  /// </summary>
  public class ItemBay
  {
    /// <summary>
    /// Values are the native bay ids, the same numbers the gamepad uses (1 attack, 2 support).
    /// </summary>
    public enum SymbolicType : byte
    {
      Attack = 1,
      Support = 2
    }

    private Vehicle _Vehicle;

    public SymbolicType Type { get; private set; }
    public string LocalizedName { get; private set; }
    public int Capacity { get; private set; }

    /// <summary>
    /// Slots open for use; the ones from SlotCount up to Capacity are locked.
    /// </summary>
    public int SlotCount { get; private set; }
    public int ActiveCount { get; private set; }
    public List<BayItem> Items { get; private set; }

    internal ItemBay(Vehicle vehicle, byte bayId)
    {
      _Vehicle = vehicle;
      Type = (SymbolicType)bayId;
      string name;
      int capacity;
      MetaGameServices.GetVehicleItemBayDescriptor(vehicle.ModelId, bayId, out name, out capacity);
      LocalizedName = Localization.Get(name ?? string.Empty);
      Capacity = capacity;
      Items = new List<BayItem>();
      Refresh();
    }

    /// <summary>
    /// Reads the car's state of this bay. Items already listed keep their instance, so screens
    /// holding one see its new state.
    /// </summary>
    internal void Refresh()
    {
      List<BayItem.Descriptor> descriptors;
      uint slotCount;
      if (VehicleServices.GetVehicleItemBayState(_Vehicle.UuId, (byte)Type, out descriptors, out slotCount) != OperationStatus.Success) {
        return;
      }
      descriptors = descriptors ?? new List<BayItem.Descriptor>();
      SlotCount = (int)slotCount;
      Items.RemoveAll(item => !descriptors.Exists(descriptor => descriptor.GameItemId == item.Id));
      foreach (BayItem.Descriptor descriptor in descriptors) {
        BayItem item = Items.Find(listed => listed.Id == descriptor.GameItemId);
        if (item == null) {
          item = new BayItem(descriptor);
          item.Bay = this;
          Items.Add(item);
        }
        else {
          item.Update(descriptor);
        }
      }
      ActiveCount = Items.Count(item => item.IsEquipped && item.EquippedBayId == Type);
    }
  }
}
