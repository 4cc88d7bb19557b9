/*
 * Holds references to a vehicle panel's labels, scroll view, grid and centering; no behavior.
 */
using UnityEngine;
using Cyvavio.Models;

public class CommandersFavoriteVehicleModule : MonoBehaviour
{
  public UILabel VehicleName;
  public UILabel VehicleContainerTitle;
  public UIScrollView CommanderScrollView;
  public UIGrid CommanderGrid;
  public UICenterOnChild GridCenterOnChild;

}
