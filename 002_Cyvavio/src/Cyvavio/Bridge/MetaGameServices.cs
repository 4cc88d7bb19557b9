/*
 * Wraps native rushhour functions that describe vehicle types, item bays, upgrade categories,
 * upgrade choices and upgrade definitions, and turns their raw buffers into managed arrays,
 * strings and a dictionary. Most wrappers call the native function twice. The first call, with an
 * empty or default-sized buffer, reports how much room is needed; the wrapper allocates that, and
 * a second call fills it. Strings come back as length-prefixed byte buffers handled by the PString
 * helpers: a two-byte little-endian length followed by UTF-8 bytes. The ids chain together:
 * vehicle type ids lead to category ids, category ids lead to upgrade choice ids and a tree of
 * them, and each choice leads to an upgrade definition id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Cyvavio.Bridge
{
  /// <summary>
  /// Keeps no state between calls; the only static fields are the two PString sizes shared by every
  /// string helper.
  /// </summary>
  static class MetaGameServices
  {
    /// <summary>
    /// Writes the type name and image asset name into two PString buffers; GetVehicleType calls it
    /// once to learn the lengths and again to read the strings.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void MetaGameServiceGetVehicleType(byte vehicleTypeId,
                                                              [Out] byte[] outTypeName,
                                                              [Out] byte[] outImageAssetName);

    /// <summary>
    /// Returns the number of category ids; it is called first with size 0 to learn the count, then
    /// with an array of that size to fill it.
    /// </summary>
    [DllImport("rushhour")]
    private static extern int MetaGameServiceGetVehicleUpgradeCategoryIds(byte vehicleTypeId,
                                                                          [Out] ushort[] categoryIds,
                                                                          int size);

    /// <summary>
    /// Reports the count through the out parameter and success through the bool, so the wrapper can
    /// tell failure apart from an empty result.
    /// </summary>
    [DllImport("rushhour")]
    private static extern bool MetaGameServiceGetVehicleItemBayIds(byte vehicleType,
                                                                   [Out] byte[] outItemBayIds,
                                                                   out int count);

    /// <summary>
    /// The capacity comes back as an out int and the name as a PString, and this function is called
    /// only once.
    /// </summary>
    [DllImport("rushhour")]
    private static extern bool MetaGameServiceGetVehicleItemBayDescriptor(byte vehicleType,
                                                                          byte itemBayId,
                                                                          [Out] byte[] name,
                                                                          out int capacity);

    /// <summary>
    /// Returns the name length; the wrapper first passes nameLen 0 only to read that length, then
    /// calls again with the length as the limit.
    /// </summary>
    [DllImport("rushhour")]
    private static extern int MetaGameServiceGetVehicleUpgradeCategory(byte vehicleTypeId,
                                                                        ushort categoryId,
                                                                        out ushort slotCount,
                                                                        [Out] StringBuilder name,
                                                                        int nameLen); 

    /// <summary>
    /// Uses the same count-then-fill convention as the category id call, keyed additionally by
    /// category.
    /// </summary>
    [DllImport("rushhour")]
    private static extern int MetaGameServiceGetVehicleUpgradeIds(byte vehicleTypeId, 
                                                                  ushort categoryId,
                                                                  [Out] ushort[] upgradeIds,
                                                                  int size);

    /// <summary>
    /// Returns the number of entries in upgradeEdges and sets upgradeCount to the number of choice
    /// ids; with size 0 it only reports these two sizes.
    /// </summary>
    [DllImport("rushhour")]
    private static extern int MetaGameServiceGetVehicleUpgradeTree(byte vehicleTypeId, 
                                                                           ushort categoryId,
                                                                           [Out] ushort[] upgradeIds,
                                                                           out uint upgradeCount,
                                                                           [Out] ushort[] upgradeEdges,
                                                                           int size);

    /// <summary>
    /// Every result is a scalar out parameter, so one call is enough and no buffer sizing is
    /// involved.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void MetaGameServiceGetVehicleUpgradeChoice(byte vehicleTypeId, 
                                                                      ushort categoryId,
                                                                      ushort upgradeChoiceId,
                                                                      out ushort upgradeDefinitionId,
                                                                      out ushort row,
                                                                      out ushort col,
                                                                      out uint price,
                                                                      out uint resalePrice);

    /// <summary>
    /// Fills nine PString buffers in one call, so the wrapper sizes and refills all nine together.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void MetaGameServiceGetVehicleUpgradeDefinition(ushort upgradeDefinitionId,
                                                                          [Out] byte[] outName,
                                                                          [Out] byte[] outLocalizedNameKey,
                                                                          [Out] byte[] outImageIcon,
                                                                          [Out] byte[] outImageDetail,
                                                                          [Out] byte[] outImageSchematic,
                                                                          [Out] byte[] outDescription,
                                                                          [Out] byte[] outLocalizedDescriptionKey,
                                                                          [Out] byte[] outEffectName,
                                                                          [Out] byte[] outEffectValue);

    [DllImport("rushhour")]
    private static extern int MetaGameServiceGetVehicleTypes([Out] byte[] typeIds, int size);

    /// <summary>
    /// Starting size in bytes of every PString buffer, including the two-byte length field; a
    /// buffer grows past this only after a first call reports a longer string.
    /// </summary>
    private static int PStringDefaultLength = 32;
    /// <summary>
    /// Size of the little-endian length prefix at the start of each PString buffer; the string
    /// bytes start right after it.
    /// </summary>
    private static int PStringLengthFieldSize = 2;

    /// <summary>
    /// Reads both strings in two passes: the first call on fresh 32-byte buffers leaves each
    /// string's length in its prefix, PStringReserve grows any buffer that is too small, and the
    /// second call writes the full strings.
    /// </summary>
    public static void GetVehicleType(byte vehicleTypeId, out string typeName, out string imageAssetName) {
      // preflight
      byte[] outName = PStringCreate();
      byte[] outImageAssetName = PStringCreate();
      MetaGameServiceGetVehicleType(vehicleTypeId, outName, outImageAssetName);
      // Example: a 40-byte name leaves prefix 40, so 40 + 2 = 42 > 32 and the buffer grows to 42
      // bytes; a 10-byte asset name gives 12 and keeps its 32-byte buffer.
      PStringReserve(ref outName);
      PStringReserve(ref outImageAssetName);
      MetaGameServiceGetVehicleType(vehicleTypeId, outName, outImageAssetName);
      typeName = PStringGetString(ref outName);
      imageAssetName = PStringGetString(ref outImageAssetName);
    }

    public static int GetVehicleUpgradeCategoryIds(byte vehicleTypeId, ushort[] categoryIds, int size)
    {
      return MetaGameServiceGetVehicleUpgradeCategoryIds(vehicleTypeId, categoryIds, size);
    }

    /// <summary>
    /// Returns null, not an empty array, when the first call reports zero or a negative count, so
    /// callers that iterate the result need a null check.
    /// </summary>
    public static ushort[] GetVehicleUpgradeCategoryIds(byte vehicleTypeId)
    {
      ushort[] results = null;
      int count = GetVehicleUpgradeCategoryIds(vehicleTypeId, results, 0);
      if (count > 0)
      {
        results = new ushort[count];
        count = GetVehicleUpgradeCategoryIds(vehicleTypeId, results, count);
      }
      return results;
    }

    /// <summary>
    /// The first call passes a null buffer only to get the count; the method returns null on
    /// failure of either call or when no bays are reported.
    /// </summary>
    public static byte[] GetVehicleItemBayIds(byte vehicleType)
    {
      byte[] results = null;
      int count = 0;
      bool success = MetaGameServiceGetVehicleItemBayIds(vehicleType, null, out count);
      if (success && count > 0)
      {
        results = new byte[count];
        success = MetaGameServiceGetVehicleItemBayIds(vehicleType, results, out count);
        if (success)
        {
          return results;
        }
      }
      return null;
    }

    public static void GetVehicleItemBayDescriptor(byte vehicleType, byte itemBayId, out string name, out int capacity)
    {
      name = null;
      byte[] result = PStringCreate();
      // The prefix is preset to 30, which is 32 minus the two-byte length field, so PStringReserve
      // computes 32, does not resize, and a single native call receives the 32-byte buffer.
      result[0] = (byte)(PStringDefaultLength - PStringLengthFieldSize);
      PStringReserve(ref result);
      // name stays null when the native call returns false, while capacity holds whatever the call
      // wrote to it.
      if (MetaGameServiceGetVehicleItemBayDescriptor(vehicleType, itemBayId, result, out capacity))
      {
        name = PStringGetString(ref result);
      }
    }

    public static string GetVehicleUpgradeCategory(byte vehicleTypeId, ushort categoryId, out ushort slotCount)
    {
      StringBuilder sb = new StringBuilder(PStringDefaultLength);
      // The first call passes nameLen 0 and uses only the returned length.
      int length = MetaGameServiceGetVehicleUpgradeCategory(vehicleTypeId, categoryId, out slotCount, sb, 0);
      if (length > 0)
      {
        // Setting Length rather than capacity pads the builder with '\0' characters up to at least
        // 32 before the second call; a reported length of 12 gives Length 32, and a length of 50
        // gives 50.
        sb.Length = Math.Max(PStringDefaultLength, length);
        length = MetaGameServiceGetVehicleUpgradeCategory(vehicleTypeId, categoryId, out slotCount, sb, length);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns null when the first call reports no upgrades; DebugDumpUpgrades relies on that null
    /// to print NO UPGRADES.
    /// </summary>
    public static ushort[] GetVehicleUpgradeIds(byte vehicleTypeId, ushort categoryId)
    {
      ushort[] upgradeIds = null;
      int count = MetaGameServiceGetVehicleUpgradeIds(vehicleTypeId, categoryId, upgradeIds, 0);
      if (count > 0)
      {
        upgradeIds = new ushort[count];

        count = MetaGameServiceGetVehicleUpgradeIds(vehicleTypeId, categoryId, upgradeIds, count);
      }
      return upgradeIds;
    }

    /// <summary>
    /// Decodes a flattened tree: for each choice, in upgradeIds order, upgradeEdges holds a child
    /// count followed by that many child choice ids.
    /// </summary>
    public static Dictionary<ushort, ushort[]> GetVehicleUpgradeTree(byte vehicleTypeId, ushort categoryId, out uint choiceCount)
    {
      ushort[] outChoices = null;
      ushort[] outEdges = null;

      // The size-0 call reports the edge array length as its return value and the choice count
      // through choiceCount; when no edges are reported it returns null, and choiceCount keeps the
      // value the call wrote.
      int edgesCount = MetaGameServiceGetVehicleUpgradeTree(vehicleTypeId, categoryId, outChoices, out choiceCount, outEdges, 0);
      if (edgesCount == 0)
      {
        return null;
      }

      outChoices = new ushort[choiceCount];
      outEdges = new ushort[edgesCount];

      edgesCount = MetaGameServiceGetVehicleUpgradeTree(vehicleTypeId, categoryId, outChoices, out choiceCount, outEdges, edgesCount);

      Dictionary<ushort, ushort[]> tree = new Dictionary<ushort, ushort[]>();
      // Example: choices [5, 7] with edges [2, 7, 9, 0] give 5 -> {7, 9} after reading count 2 and
      // two ids, then 7 -> {} after reading count 0, leaving edgeIndex at 4.
      int edgeIndex = 0;
      for (int i = 0; i < choiceCount; i++)
      {
        ushort choiceId = outChoices[i];
        ushort childCount = outEdges[edgeIndex++];
        ushort[] children = new ushort[childCount];
        for (int j = 0; j < childCount; j++)
        {
          children[j] = outEdges[edgeIndex++];
        }
        // If a choice id appears twice, the children from its last occurrence win.
        tree[choiceId] = children;
      }

      return tree;
    }

    public static void GetVehicleUpgradeChoice(byte vehicleTypeId,
                                              ushort categoryId,
                                              ushort upgradeChoiceId,
                                              out ushort upgradeDefinitionId,
                                              out ushort row,
                                              out ushort col,
                                              out uint price,
                                              out uint resalePrice)
    {
      MetaGameServiceGetVehicleUpgradeChoice(vehicleTypeId, categoryId, upgradeChoiceId,
        out upgradeDefinitionId, out row, out col, out price, out resalePrice);
    }

    /// <summary>
    /// Convenience overload that calls the full version and discards the plain name and
    /// description.
    /// </summary>
    public static void GetVehicleUpgradeDefinition(ushort upgradeDefinitionId, 
                                                    out string localizedNameKey, 
                                                    out string imageIcon,
                                                    out string imageDetail,
                                                    out string imageSchematic,
                                                    out string localizedDescriptionKey,
                                                    out string effectName,
                                                    out string effectValue)
    {
      string name, description;
      GetVehicleUpgradeDefinition(upgradeDefinitionId, out name, out localizedNameKey, out imageIcon,
        out imageDetail, out imageSchematic, out description, out localizedDescriptionKey,
        out effectName, out effectValue);
    }

    /// <summary>
    /// Same two-pass pattern as GetVehicleType, applied to nine buffers: every buffer is sized by
    /// the first call, grown where its length needs it, and all nine strings are written again by
    /// the second call.
    /// </summary>
    public static void GetVehicleUpgradeDefinition(ushort upgradeDefinitionId, 
                                          out string name, 
                                          out string localizedNameKey, 
                                          out string imageIcon,
                                          out string imageDetail,
                                          out string imageSchematic,
                                          out string description,
                                          out string localizedDescriptionKey,
                                          out string effectName,
                                          out string effectValue)
    {
      byte[] outName = PStringCreate();
      byte[] outLocalizedNameKey = PStringCreate();
      byte[] outImageIcon = PStringCreate();
      byte[] outImageDetail = PStringCreate();
      byte[] outImageSchematic = PStringCreate();
      byte[] outDescription = PStringCreate();
      byte[] outLocalizedDescriptionKey = PStringCreate();
      byte[] outEffectName = PStringCreate();
      byte[] outEffectValue = PStringCreate();

      MetaGameServiceGetVehicleUpgradeDefinition(upgradeDefinitionId, outName, outLocalizedNameKey, 
          outImageIcon, outImageDetail, outImageSchematic, outDescription, outLocalizedDescriptionKey, 
          outEffectName, outEffectValue);
      PStringReserve(ref outName);
      PStringReserve(ref outLocalizedNameKey);
      PStringReserve(ref outImageIcon);
      PStringReserve(ref outImageDetail);
      PStringReserve(ref outImageSchematic);
      PStringReserve(ref outDescription);
      PStringReserve(ref outLocalizedDescriptionKey);
      PStringReserve(ref outEffectName);
      PStringReserve(ref outEffectValue);
      MetaGameServiceGetVehicleUpgradeDefinition(upgradeDefinitionId, outName, outLocalizedNameKey, 
        outImageIcon, outImageDetail, outImageSchematic, outDescription, outLocalizedDescriptionKey, 
        outEffectName, outEffectValue);

      name = PStringGetString(ref outName);
      localizedNameKey = PStringGetString(ref outLocalizedNameKey);
      imageIcon = PStringGetString(ref outImageIcon);
      imageDetail = PStringGetString(ref outImageDetail);
      imageSchematic = PStringGetString(ref outImageSchematic);
      description = PStringGetString(ref outDescription);
      localizedDescriptionKey = PStringGetString(ref outLocalizedDescriptionKey);
      effectName = PStringGetString(ref outEffectName);
      effectValue = PStringGetString(ref outEffectValue);
    }

    /// <summary>
    /// Each call allocates a new zeroed buffer, so its length prefix reads 0 until the native side
    /// writes one.
    /// </summary>
    private static byte[] PStringCreate()
    {
      return new byte[PStringDefaultLength];
    }

    /// <summary>
    /// Reads the prefix as little-endian, so bytes [0x2C, 0x01] give 0x012C = 300; a buffer shorter
    /// than the two-byte field reports 0.
    /// </summary>
    private static UInt16 PStringGetLength(ref byte[] pString)
    {
      if (pString.Length < PStringLengthFieldSize)
      {
        return 0;
      }
      return (UInt16)(((pString[1] << 8) | pString[0]) & 0xFFFF);
    }

    /// <summary>
    /// Decodes length bytes of UTF-8 that start right after the prefix; a zero length gives an
    /// empty string, never null.
    /// </summary>
    private static string PStringGetString(ref byte[] pString)
    {
      UInt16 length = PStringGetLength(ref pString);
      if (length > 0)
      {
        return Encoding.UTF8.GetString(pString, PStringLengthFieldSize, length);
      }
      return string.Empty;
    }

    /// <summary>
    /// Grows the buffer to the prefix length plus 2 when that exceeds 32 and otherwise leaves it
    /// alone; length 10 gives 12 with no resize, and length 100 gives 102 with a resize. The
    /// computed size is returned either way.
    /// </summary>
    private static UInt16 PStringReserve(ref byte[] pString)
    {
      UInt16 length = PStringGetLength(ref pString);
      UInt16 newPStringLength = (UInt16)(length + PStringLengthFieldSize);
      if (newPStringLength > PStringDefaultLength)
      {
        Array.Resize(ref pString, newPStringLength);
      }
      return newPStringLength;
    }

    /// <summary>
    /// Uses the same count-then-fill pattern and returns null when no vehicle types are reported.
    /// </summary>
    public static byte[] GetVehicleTypes()
    {
      byte[] results = null;
      int count = MetaGameServiceGetVehicleTypes(results, 0);
      if (count > 0)
      {
        results = new byte[count];
        count = MetaGameServiceGetVehicleTypes(results, count);
      }
      return results;
    }
  }
}
