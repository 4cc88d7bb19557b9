/*
 * Builds one upgrade choice from two catalogue lookups. The car's model id, the category id and
 * the choice id give the choice's definition id, tree row and column, and prices. That definition
 * id then gives the text keys, images and effect. Name and description are localized from their
 * keys. The icon and schematic images are fetched but not kept.
 */
using Cyvavio.Bridge;
using System;
using System.Collections.Generic;

namespace Cyvavio.Models
{
  /// <summary>
  /// One choice of an upgrade category: its place in the tree, price and definition from the
  /// catalogue, and the car's state of it.
  /// </summary>
  public class Upgrade
  {
    public UpgradeCategory Category { get; private set; }
    public string LocalizedName { get; private set; }
    public string LocalizedDescription { get; private set; }
    public string DetailImage { get; private set; }
    public string EffectName { get; private set; }
    public string EffectValue { get; private set; }
    public uint Price { get; private set; }
    public uint ResalePrice { get; private set; }
    public int Column { get; private set; }
    public int Row { get; private set; }
    /// <summary>
    /// The constructor leaves this at its default; UpgradeCategory.RefreshStates sets it after
    /// construction and on every later refresh.
    /// </summary>
    public UpgradeChoiceState State { get; internal set; }

    /// <summary>
    /// The choices this one hangs from in the tree.
    /// </summary>
    public List<Upgrade> Parents { get; private set; }

    internal ushort ChoiceId { get; private set; }

    internal Upgrade(UpgradeCategory category, ushort choiceId)
    {
      Category = category;
      ChoiceId = choiceId;
      // Starts empty here. The owning category adds parents only after every choice of its tree
      // has been built, since a parent may be created after its child.
      Parents = new List<Upgrade>();
      ushort definitionId, row, column;
      uint price, resalePrice;
      MetaGameServices.GetVehicleUpgradeChoice(category.Vehicle.ModelId, category.Id, choiceId, out definitionId, out row, out column, out price, out resalePrice);
      Row = row;
      Column = column;
      Price = price;
      ResalePrice = resalePrice;
      string localizedNameKey, imageIcon, imageDetail, imageSchematic, localizedDescriptionKey, effectName, effectValue;
      MetaGameServices.GetVehicleUpgradeDefinition(definitionId, out localizedNameKey, out imageIcon, out imageDetail, out imageSchematic,
        out localizedDescriptionKey, out effectName, out effectValue);
      LocalizedName = Localization.Get(localizedNameKey);
      LocalizedDescription = Localization.Get(localizedDescriptionKey);
      DetailImage = imageDetail;
      EffectName = effectName;
      EffectValue = effectValue;
    }
  }
}
