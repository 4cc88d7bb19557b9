/*
 * Holds the fixed colours the garage screens share and picks a category's tint. ColorForCategory
 * switches on the category's Type: combat, chassis and engine each get their own colour, and every
 * other type falls through to the energy tint.
 */
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio
{
  /// <summary>
  /// The colours the garage screens share: one tint per upgrade category and the armory slot states.
  /// </summary>
  public static class SystemColors
  {
    /// <summary>
    /// The three-argument Color constructor leaves alpha at 1, so every colour here is opaque.
    /// </summary>
    private static readonly Color CombatCategory = new Color(0.91f, 0.22f, 0.20f);
    private static readonly Color ChassisCategory = new Color(0.20f, 0.55f, 0.91f);
    private static readonly Color EngineCategory = new Color(0.98f, 0.60f, 0.11f);
    private static readonly Color EnergyCategory = new Color(0.33f, 0.85f, 0.35f);

    public static readonly Color CategoryUpgradeAvailable = new Color(1f, 1f, 1f);
    public static readonly Color CategoryUpgradeUnavailable = new Color(0.35f, 0.35f, 0.35f);

    /// <summary>
    /// Same RGB values as the combat category tint.
    /// </summary>
    public static readonly Color EquippedArmorySlot = new Color(0.91f, 0.22f, 0.20f);
    public static readonly Color UnequippedArmorySlot = new Color(0.25f, 0.25f, 0.25f);
    public static readonly Color UnequippedArmorySlot2 = new Color(0.40f, 0.40f, 0.40f);

    public static Color ColorForCategory(UpgradeCategory category)
    {
      switch (category.Type)
      {
        case UpgradeCategory.SymbolicType.Combat:
          return CombatCategory;
        case UpgradeCategory.SymbolicType.Chassis:
          return ChassisCategory;
        case UpgradeCategory.SymbolicType.Engine:
          return EngineCategory;
        // Energy and any type not listed above both land here.
        default:
          return EnergyCategory;
      }
    }
  }
}
