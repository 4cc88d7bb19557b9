/*
 * Runs the garage's vehicle carousel on top of the base vehicle-select screen. The car scrolled
 * into view becomes the selection. Its connection events keep the name label, the rename button
 * and the cell's updates in step. Taps on a cell's upgrade category, item bays or vehicle first
 * run a firmware update when the car is incompatible. The category and item-bay taps then connect
 * the car behind a "CONNECTING" interstitial if needed and push the next scene. Renaming goes
 * through the static EditNameModule.OnNameChanged event, which is subscribed on entry and removed
 * on exit, and callbacks reach the UI through DispatchMain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvavio;
using Cyvavio.Models;
using Cyvavio.UI;
using BaseBehaviour = Cyvavio.BaseBehaviour;
using UnityEngine;
using UpdateType = Cyvavio.UpdateType;

public class GarageVehicleSelectBehaviour : BaseVehicleSelectBehaviour 
{
  /// <summary>
  /// Toggles the rename module. Its enabled state is recomputed from
  /// shouldEnableNameButtonForVehicle whenever the selection or its connection state changes.
  /// </summary>
  public UIButton VehicleNameButton;
  public UILabel VehicleNameLabel;
  public EditNameModule ChangeVehicleNameModule;
  
  /// <summary>
  /// Cell last scrolled to. It is null until the first scroll, yet renaming and OnNameChanged read
  /// its Vehicle, and connection events turn its ReceivesUpdates back on.
  /// </summary>
  private GarageVehicleCell _SelectedCell;
  /// <summary>
  /// Lets only the first pool change that finds any car decide whether to enable the rename button.
  /// It is cleared on that change even when the button stays off.
  /// </summary>
  private bool _ShouldEnableVehicleNameButtonFirstTime = true;
  
  protected override void WillTransitionIn()
  {
    base.WillTransitionIn();
    // The button stays off until a pool change or a scroll selection enables it for a suitable
    // car.
    VehicleNameButton.isEnabled = false;
  }

  protected override void DidTransitionIn() 
  {
    base.DidTransitionIn();
    BaseBehaviour.SetUIState(UIState.UIStateGarage);
    // The event is static, so it would keep calling this behaviour after the scene is gone;
    // DidTransitionOut removes it.
    EditNameModule.OnNameChanged += OnNameChanged;
  }

  protected override void DidTransitionOut()
  { 
    base.DidTransitionOut();
    // Clears the "$phys" global that each scroll selection sets to the selected car's id.
    DAS.SetGlobal("$phys", null);

    // The car outlives this scene, so its handler goes on every exit; a return scrolls to the car
    // and adds it again.
    if (LastSelectedVehicle != null) {
      LastSelectedVehicle.ConnectionStateEvent -= HandleSelectedVehicleConnectionStateEvent;
    }
    // The car is disconnected and dropped only when this level's name is no longer on the
    // navigation stack. While the name is still on the stack, the connection and
    // LastSelectedVehicle are kept.
    if (!NavigationStack.SharedInstance.Contains(Application.loadedLevelName) && LastSelectedVehicle != null) {
      LastSelectedVehicle.SetDesiredConnectionState( DesiredConnectionState.Disconnected );
      LastSelectedVehicle = null;
    }
    EditNameModule.OnNameChanged -= OnNameChanged;
  }

  protected override void HandleDidScrollToCellEvent(ScrollView scrollView, int itemIndex, ReusableScrollViewItem item)
  {
    // The cast requires every item in this scroll view to be a GarageVehicleCell.
    _SelectedCell = (GarageVehicleCell)item;
    // The previous car is disconnected and unsubscribed only when the selection really changes;
    // rescrolling to the same car keeps its connection, and its handler is removed before it is
    // added below, so it is subscribed once.
    if (LastSelectedVehicle != null && LastSelectedVehicle != ((GarageVehicleCell)item).Vehicle) {
      LastSelectedVehicle.SetDesiredConnectionState( DesiredConnectionState.Disconnected );
      LastSelectedVehicle.ConnectionStateEvent -= HandleSelectedVehicleConnectionStateEvent;
    }

    base.HandleDidScrollToCellEvent(scrollView, itemIndex, item);
    // The selection comes from DiscoveredVehicles by index. For example, itemIndex 2 selects the
    // third discovered car.
    LastSelectedVehicle = DiscoveredVehicles[itemIndex];
    // Writes UuId as lowercase hex with a "0x" prefix. For example, UuId 255 gives "0xff".
    DAS.SetGlobal("$phys", "0x" + LastSelectedVehicle.UuId.ToString("x"));

    LastSelectedVehicle.ConnectionStateEvent -= HandleSelectedVehicleConnectionStateEvent;
    LastSelectedVehicle.ConnectionStateEvent += HandleSelectedVehicleConnectionStateEvent;
    // A direct call brings the button and cell up to date with the current state without waiting
    // for the next connection event.
    HandleSelectedVehicleConnectionStateEvent(LastSelectedVehicle);

    VehicleNameLabel.text = LastSelectedVehicle.Name.ToUpper();
    VehicleNameButton.isEnabled = shouldEnableNameButtonForVehicle(LastSelectedVehicle);
  }

  protected override void HandleCellNeedsSetupEvent(ScrollView vehicleScrollView, int itemIndex, ReusableScrollViewItem item) 
  {
    base.HandleCellNeedsSetupEvent(vehicleScrollView, itemIndex, item);
    GarageVehicleCell cell = (GarageVehicleCell)item;
    cell.UpgradeCategoryTapped -= UpgradeCategoryTapped;
    cell.ItemBaysTapped -= ItemBaysTapped;
    cell.VehicleTapped -= HandleVehicleTapped;

    cell.UpgradeCategoryTapped += UpgradeCategoryTapped;
    cell.ItemBaysTapped += ItemBaysTapped;
    cell.VehicleTapped += HandleVehicleTapped;
  }

  protected override void HandlePoolContentsChanged(UpdateType updateType, Vehicle vehicle) 
  {
    base.HandlePoolContentsChanged(updateType, vehicle);
    // Checks the vehicle reported by this pool update, not the selected one. The button change is
    // posted through DispatchMain like the other UI changes here.
    if (DiscoveredVehicles.Count > 0 && _ShouldEnableVehicleNameButtonFirstTime) {
      _ShouldEnableVehicleNameButtonFirstTime = false;
      if (shouldEnableNameButtonForVehicle(vehicle)) {
        DispatchMain( () => {
          VehicleNameButton.isEnabled = true;
        });
      }
    }
  }

  private void HandleSelectedVehicleConnectionStateEvent(Vehicle vehicle) {
    // The connect flows turn the selected cell's updates off; any connection event turns them back
    // on.
    DispatchMain(() => {  
      VehicleNameButton.isEnabled = shouldEnableNameButtonForVehicle(vehicle);
      if (_SelectedCell != null) {
        _SelectedCell.ReceivesUpdates = true;
      }
    });
  }

  /// <summary>
  /// Enables the button only when the car is not Unavailable, its firmware needs no app update and
  /// is compatible, and, for the Corax model, the local profile has CoraxUnlocked. A connected,
  /// compatible Corax with a locked profile gives false. The &amp;&amp; chain skips the later
  /// checks once one fails.
  /// </summary>
  private bool shouldEnableNameButtonForVehicle(Vehicle vehicle) {
    bool shouldEnable = vehicle.ConnectionState != ConnectionState.Unavailable;
    shouldEnable = shouldEnable && !vehicle.FirmwareRequiresAppUpdate();
    shouldEnable = shouldEnable && vehicle.IsCompatibleWithCurrentFirmware();
    if (shouldEnable && vehicle.ModelId == VehiclePool.MODEL_ID_CORAX) {
      shouldEnable = ProfileServiceDataReceiver.GetLocalProfile().CoraxUnlocked;
    }
    return shouldEnable;
  }

  private void UpgradeCategoryTapped(GarageVehicleCell cell, UpgradeCategory upgradeCategory) 
  {
    // With incompatible firmware, the transition waits for the update and for DismissOTADelayed.
    // It runs only on Success; any other status ends the tap there.
    if (!cell.Vehicle.IsCompatibleWithCurrentFirmware()) {
      UpdateFirmware( (status) => {
        StartCoroutine( DismissOTADelayed( () => {
          if (status == FirmwareUpdateStatus.Success) {
            TransitionToUpgradeCategories( cell, upgradeCategory );
          }
        }));
      });
    }
    else {
      TransitionToUpgradeCategories( cell, upgradeCategory );
    }
  }
  
  private void TransitionToUpgradeCategories(GarageVehicleCell cell, UpgradeCategory category) {
    // A locked Corax returns silently, without the click sound or a connection attempt.
    if (cell.Vehicle.ModelId == VehiclePool.MODEL_ID_CORAX && !ProfileServiceDataReceiver.GetLocalProfile().CoraxUnlocked) {
      return;
    }
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    if( cell.Vehicle.ConnectionState == ConnectionState.Connected ) {
      // The category goes to the next scene through a static field that is set before the push.
      GarageUpgradeCategoryBehaviour.Category = category;
      PushScene("GarageUpgradeCategoryScene");
    } else {
      // For a car that is not connected, the connection is requested only in the interstitial's
      // shown callback, after the "CONNECTING" panel is up.
      Interstitial.Spinner.gameObject.SetActive(true);
      Interstitial.Show( 0.25f, "CONNECTING", null, () => {
        // Cell updates pause while connecting. On failure they resume after the "CONNECTION
        // FAILED" message is dismissed. On success they stay off as the scene is pushed, unless a
        // connection event turns them back on.
        cell.ReceivesUpdates = false;
        cell.Vehicle.SetDesiredConnectionState( DesiredConnectionState.Connected, ( status ) => {
          DispatchMain(() => {
            if( status == OperationStatus.Success ) {
              GarageUpgradeCategoryBehaviour.Category = category;
              PushScene("GarageUpgradeCategoryScene");
            } else {
              StartCoroutine( DismissInterstitialDelayed( "CONNECTION FAILED", () => { 
                cell.ReceivesUpdates = true; 
              }));
            }
          });
        });
      });
    }
  }

  /// <summary>
  /// Acts only on incompatible firmware: after a successful update, the cell is refreshed with the
  /// tapped vehicle. A tap on a compatible car does nothing here.
  /// </summary>
  private void HandleVehicleTapped(GarageVehicleCell cell, Vehicle vehicle) {
    if (!cell.Vehicle.IsCompatibleWithCurrentFirmware()) {
      UpdateFirmware( (status) => {
        StartCoroutine( DismissOTADelayed( () => {
          if (status == FirmwareUpdateStatus.Success) {
            cell.UpdateWithVehicle( vehicle );
          }
        }));
      });
    }
  }
  
  /// <summary>
  /// Uses the same firmware gate as UpgradeCategoryTapped, then goes to the armory.
  /// </summary>
  private void ItemBaysTapped(GarageVehicleCell cell) {
    if (!cell.Vehicle.IsCompatibleWithCurrentFirmware()) {
      UpdateFirmware( (status) => {
        StartCoroutine( DismissOTADelayed( () => {
          if (status == FirmwareUpdateStatus.Success) {
            TransitionToArmory( cell );
          }
        }));
      });
    }
    else {
      TransitionToArmory( cell );
    }
  }
  
  /// <summary>
  /// Follows the same connect-then-push flow as TransitionToUpgradeCategories, but hands the car to
  /// the item-bay scene through GarageItemBayBehaviour.Vehicle.
  /// </summary>
  private void TransitionToArmory(GarageVehicleCell cell) {
    if (cell.Vehicle.ModelId == VehiclePool.MODEL_ID_CORAX && !ProfileServiceDataReceiver.GetLocalProfile().CoraxUnlocked) {
      return;
    }
    AudioController.PlaySound( AudioSimpleSounds.AudioSimpleSoundsUiMenuClick );
    if( cell.Vehicle.ConnectionState == ConnectionState.Connected ) {
      GarageItemBayBehaviour.Vehicle = cell.Vehicle;
      PushScene("GarageItemBayScene");
    } else {
      Interstitial.Spinner.gameObject.SetActive(true);
      Interstitial.Show( 0.25f, "CONNECTING", null, () => {
        cell.ReceivesUpdates = false;
        cell.Vehicle.SetDesiredConnectionState( DesiredConnectionState.Connected, ( status ) => {
          DispatchMain(() => {
            if( status == OperationStatus.Success ) {
              GarageItemBayBehaviour.Vehicle = cell.Vehicle;
              PushScene("GarageItemBayScene");
            } else {
              StartCoroutine( DismissInterstitialDelayed( "CONNECTION FAILED", () => { 
                cell.ReceivesUpdates = true; 
                }));
            }
          });
        });
      });
    }
  }

  /// <summary>
  /// Swaps the spinner for the message and holds it for 1.5 s. It then dismisses over 0.25 s, and
  /// completion runs after that dismissal.
  /// </summary>
  IEnumerator DismissInterstitialDelayed( string message, Action completion = null ) {
    Interstitial.Spinner.gameObject.SetActive( false );
    Interstitial.Label.text = message;
    yield return new WaitForSeconds( 1.5f );
    Interstitial.Dismiss( 0.25f, completion );
  }
  
  /// <summary>
  /// Keeps the OTA popup up for 2 s after the firmware result. It then hides the popup and runs
  /// completion, so the follow-up step starts only once the popup is gone.
  /// </summary>
  IEnumerator DismissOTADelayed( Action completion = null ) {
    yield return new WaitForSeconds( 2.0f );
    OTAPopup.SetActive( false );

    if( completion != null ) {
      completion();
    }
  }

  public override void OnBackButtonPressed()
  {
    // Back first closes an open rename module; only when the module is closed does it navigate
    // back.
    if (ChangeVehicleNameModule.gameObject.activeSelf) {
      ChangeVehicleNameModule.gameObject.SetActive(false);
    }
    else
    {
      base.OnBackButtonPressed();
    }
  }
  
  public void OnVehicleNameButtonPressed() {
    if (ChangeVehicleNameModule.gameObject.activeSelf) {
      ChangeVehicleNameModule.gameObject.SetActive(false);
    }
    else {
      DAS.Event("UI.GarageVehicleDetailViewController.BUTTON.EDIT_VEHICLE_NAME", string.Empty);
      // Checks firmware on LastSelectedVehicle but fills the module with _SelectedCell's vehicle
      // name.
      if (!LastSelectedVehicle.IsCompatibleWithCurrentFirmware()) {
        UpdateFirmware( (status) => {
          StartCoroutine( DismissOTADelayed( () => {
            if (status == FirmwareUpdateStatus.Success) {
              ChangeVehicleNameModule.gameObject.SetActive(true);
              // The module opens only after a successful update; on failure the button press has
              // no visible effect.
              ChangeVehicleNameModule.Setup(_SelectedCell.Vehicle.Name, "ENTER VEHICLE NAME");
            }
          }));
        });
      }
      else {
        ChangeVehicleNameModule.gameObject.SetActive(true);
        ChangeVehicleNameModule.Setup(_SelectedCell.Vehicle.Name, "ENTER VEHICLE NAME");
      }
    }
  }


  private void OnNameChanged(string keyboardText)
  {
    GarageVehicleCell cell = _SelectedCell;
    // An empty entry falls back to the car's Model string as its name.
    if (keyboardText.Length == 0) {
      keyboardText = cell.Vehicle.Model;
    }
    DAS.Info("GarageVehicleSelectBehaviour", "ChangeVehicleName " + keyboardText);
    // Only Disconnected and Connected are handled. Any other state, such as Unavailable, leaves
    // the name unchanged without feedback.
    if (cell.Vehicle.ConnectionState == ConnectionState.Disconnected) {
      Interstitial.Spinner.gameObject.SetActive(true);
      Interstitial.Show( 0.25f, "CONNECTING", null, () => {
        cell.ReceivesUpdates = false;
        cell.Vehicle.SetDesiredConnectionState( DesiredConnectionState.Connected, ( status ) => {
          DispatchMain(() => {
            if( status == OperationStatus.Success ) {
              DAS.Info("GarageVehicleSelectBehaviour", string.Format("ChangeVehicleName.CONNECTED [{0:X}]", cell.Vehicle.UuId));
              cell.Vehicle.SetName( keyboardText, (nameChangeStatus) => {
                DispatchMain( () => {
                  // A failed rename also shows "CONNECTION FAILED" and resumes cell updates. The
                  // label changes only on success.
                  if (nameChangeStatus == OperationStatus.Failure) {
                    StartCoroutine( DismissInterstitialDelayed( "CONNECTION FAILED", () => { 
                      cell.ReceivesUpdates = true; 
                      }));
                    DAS.Info("GarageVehicleSelectBehaviour", string.Format("ChangeVehicleName.SET_NAME_FAILED [{0:X}]", cell.Vehicle.UuId));
                  }
                  else {
                    Interstitial.Dismiss( 0.25f );
                    VehicleNameLabel.text = keyboardText.ToUpper();
                    DAS.Info("GarageVehicleSelectBehaviour", string.Format("ChangeVehicleName.SET_NAME_SUCCESS [{0:X}]", cell.Vehicle.UuId));
                  }
                });
              });
            } else {
              DAS.Info("GarageVehicleSelectBehaviour", string.Format("ChangeVehicleName.CONNECTION_FAILED [{0:X}]", cell.Vehicle.UuId));
              StartCoroutine( DismissInterstitialDelayed( "CONNECTION FAILED", () => { 
                cell.ReceivesUpdates = true; 
                }));
            }
          });
        });
      });
    }
    else if (cell.Vehicle.ConnectionState == ConnectionState.Connected) {
      // A connected car is renamed without the interstitial. A failure returns silently and leaves
      // the label unchanged.
      cell.Vehicle.SetName( keyboardText, (nameChangeStatus) => {
        if (nameChangeStatus == OperationStatus.Failure) {
          return;
        }
        DispatchMain(() => { 
          VehicleNameLabel.text = keyboardText.ToUpper(); 
        });
      });
    }
  }
}
