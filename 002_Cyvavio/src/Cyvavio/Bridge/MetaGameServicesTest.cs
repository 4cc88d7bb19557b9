/*
 * Logs the vehicle metadata exposed by MetaGameServices through DAS.Info under the tag
 * MetaGameServicesTest. The dump methods nest: each category of a vehicle leads to that category's
 * upgrades, and the upgrade dump ends with the category's upgrade tree. A single
 * DebugDumpUpgradeCategories call therefore walks everything it can reach for one vehicle type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyvavio.Bridge
{
  internal static class MetaGameServicesTest
  {
    /// <summary>
    /// Builds one log entry with a line per vehicle type id, showing the id, the type name and the
    /// image asset name.
    /// </summary>
    public static void DebugDumpVehicleTypes()
    {
      var sb = new System.Text.StringBuilder();
      byte[] vehicleTypeIds = MetaGameServices.GetVehicleTypes();
      foreach (byte vehicleTypeId in vehicleTypeIds)
      {
        string typeName, assetName;
        MetaGameServices.GetVehicleType(vehicleTypeId, out typeName, out assetName);
        sb.Append(string.Format("[{0}]: {1} (image: {2})\n", vehicleTypeId, typeName, assetName));
      }

      DAS.Info("MetaGameServicesTest", sb.ToString());
    }
    
    /// <summary>
    /// vehicleModelId is used as the vehicle type id in every lookup, and each category is logged
    /// before its upgrades so the output reads in nesting order.
    /// </summary>
    public static void DebugDumpUpgradeCategories(byte vehicleModelId)
    {
      var categoryIds = MetaGameServices.GetVehicleUpgradeCategoryIds(vehicleModelId);
      
      foreach (var categoryId in categoryIds)
      {
        ushort slotCount;
        var categoryName = MetaGameServices.GetVehicleUpgradeCategory(vehicleModelId, categoryId, out slotCount);
        DAS.Info("MetaGameServicesTest", string.Format("Category [{0}] name: {1} slots: {2}",
          categoryId, categoryName, slotCount));
        DebugDumpUpgrades(vehicleModelId, categoryId);
      }
    }

    /// <summary>
    /// After logging NO UPGRADES for a null result it returns early, so the tree dump is skipped as
    /// well. Otherwise each upgrade id is used as a choice id, resolved to its definition id, and
    /// logged as one multi-line entry.
    /// </summary>
    public static void DebugDumpUpgrades(byte vehicleModelId, ushort categoryId)
    {
      DAS.Info("MetaGameServicesTest", "GetUpgrades: " + (vehicleModelId) + " " + categoryId);
      var upgradeIds = MetaGameServices.GetVehicleUpgradeIds(vehicleModelId, categoryId);
      if (upgradeIds == null)
      {
        DAS.Info("MetaGameServicesTest", "NO UPGRADES");
        return;
      }
      
      DAS.Info("MetaGameServicesTest", "UPGRADE COUNT: " + upgradeIds.Length);
      foreach (var upgradeId in upgradeIds)
      {
        ushort upgradeDefinitionId;
        ushort row, col;
        uint price, resalePrice;
        MetaGameServices.GetVehicleUpgradeChoice(vehicleModelId, categoryId, upgradeId, out upgradeDefinitionId, out row, out col, out price, out resalePrice);
        string name, localizedName, imageIcon, imageDetail, imageSchematic, description, localizedDescription, effectName, effectValue;
        MetaGameServices.GetVehicleUpgradeDefinition(upgradeDefinitionId, out name, out localizedName, out imageIcon, out imageDetail, out imageSchematic,
          out description, out localizedDescription, out effectName, out effectValue);
        // A new builder per upgrade keeps each upgrade in its own log entry rather than one
        // combined dump.
        var sb = new StringBuilder();
        sb.Append(string.Format("[{0} def:{1}] {2} ({3})\n", upgradeId, upgradeDefinitionId, name, localizedName));
        sb.Append(string.Format("  icon: {0} | detail: {1} | schematic: {2}\n", imageIcon, imageDetail, imageSchematic));
        sb.Append(string.Format("  description: {0} ({1})\n", description, localizedDescription));
        sb.Append(string.Format("  effectName: {0} | effectValue: {1}\n", effectName, effectValue));
        sb.Append(string.Format("  ROW: {0} COL: {1} COST: {2}\n", row, col, price));
        DAS.Info("MetaGameServicesTest", sb.ToString());
      }
      DebugDumpUpgradeTree(vehicleModelId, categoryId);
    }

    /// <summary>
    /// GetVehicleUpgradeTree returns null when there are no edges; that is dumped as an empty tree.
    /// </summary>
    public static void DebugDumpUpgradeTree(byte vehicleModelId, ushort categoryId)
    {
      uint choiceCount;
      var tree = MetaGameServices.GetVehicleUpgradeTree(vehicleModelId, categoryId, out choiceCount) ?? new Dictionary<ushort, ushort[]>();
      DAS.Info("MetaGameServicesTest", " tree " + tree.Count);
      var sb = new StringBuilder();
      // Each entry prints as "[choice] child,child,..."; a choice without children prints only
      // "[choice] ".
      foreach(var edge in tree)
      {
        var root = edge.Key;
        var children = edge.Value;
        sb.Append(string.Format("[{0}] ", root));
        sb.Append(string.Join(",", children.Select(x => x.ToString()).ToArray()));
        sb.AppendLine();
      }
      DAS.Info("MetaGameServicesTest", sb.ToString());

    }
  }
}
