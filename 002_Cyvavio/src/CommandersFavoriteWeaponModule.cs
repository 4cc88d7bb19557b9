/*
 * Shows a bay item's localized name in capitals, with its sprite named "car_Item_" plus its detail
 * image.
 */
using UnityEngine;
using System;
using Cyvavio.Models;

public class CommandersFavoriteWeaponModule : MonoBehaviour
{
  public UILabel WeaponName;
  public UISprite WeaponImage;

  public void Setup(BayItem item)
  {
    WeaponName.text = item.LocalizedName.ToUpper();
    WeaponImage.spriteName = "car_Item_" + item.DetailImage;
  }
}
