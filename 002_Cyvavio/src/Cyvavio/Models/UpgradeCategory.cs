using Cyvavio.Bridge;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvavio.Models
{
  /// <summary>
  /// One upgrade system of a car: its catalogue tree of choices and the car's state of each. The
  /// same instances live as long as the car, and RefreshStates updates them in place.
  /// </summary>
  public class UpgradeCategory
  {
    /// <summary>
    /// Values are the native category ids.
    /// </summary>
    public enum SymbolicType : ushort
    {
      Combat = 1,
      Chassis = 2,
      Engine = 3,
      Energy = 4
    }

    public Vehicle Vehicle { get; private set; }
    public SymbolicType Type { get; private set; }
    public string Name { get; private set; }
    public string LocalizedName { get; private set; }
    public int Capacity { get; private set; }
    public int ActiveCount { get; private set; }
    public int ChoiceCount { get; private set; }
    public List<Upgrade> Upgrades { get; private set; }

    internal ushort Id { get; private set; }

    internal UpgradeCategory(Vehicle vehicle, ushort categoryId)
    {
      Vehicle = vehicle;
      Id = categoryId;
      Type = (SymbolicType)categoryId;
      ushort slotCount;
      Name = MetaGameServices.GetVehicleUpgradeCategory(vehicle.ModelId, categoryId, out slotCount);
      LocalizedName = Localization.Get(Name);
      Capacity = slotCount;

      // The tree maps each choice to its children; no tree means a category without choices.
      uint choiceCount;
      Dictionary<ushort, ushort[]> tree = MetaGameServices.GetVehicleUpgradeTree(vehicle.ModelId, categoryId, out choiceCount) ?? new Dictionary<ushort, ushort[]>();
      ChoiceCount = (int)choiceCount;
      Dictionary<ushort, Upgrade> upgrades = tree.Keys.ToDictionary(choiceId => choiceId, choiceId => new Upgrade(this, choiceId));
      foreach (var choice in tree) {
        foreach (ushort childId in choice.Value.Where(upgrades.ContainsKey)) {
          upgrades[childId].Parents.Add(upgrades[choice.Key]);
        }
      }
      Upgrades = upgrades.Values.ToList();
      RefreshStates();
    }

    /// <summary>
    /// Reads the car's state of every choice; a choice the car does not report is invalid. Active
    /// are the choices the car holds.
    /// </summary>
    internal void RefreshStates()
    {
      byte cacheId;
      Dictionary<ushort, UpgradeChoiceState> states;
      if (VehicleServices.GetCategoryChoiceStates(Vehicle.UuId, Id, out cacheId, (uint)ChoiceCount, out states) != OperationStatus.Success) {
        states = new Dictionary<ushort, UpgradeChoiceState>();
      }
      foreach (Upgrade upgrade in Upgrades) {
        UpgradeChoiceState state;
        upgrade.State = states.TryGetValue(upgrade.ChoiceId, out state) ? state : UpgradeChoiceState.UCS_INVALID;
      }
      ActiveCount = Upgrades.Count(upgrade => upgrade.State >= UpgradeChoiceState.UCS_PURCHASED_SELLABLE);
    }
  }
}
