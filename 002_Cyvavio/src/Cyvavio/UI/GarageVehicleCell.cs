/*
 * Vehicle cell for the garage screen. Besides the base status display, it shows bounty, skill
 * level, upgrade-category chiclets and an armory chiclet for item bays, and it raises events when
 * these or the vehicle are tapped. Every state handler returns early while ReceivesUpdates is
 * false. Turning that flag back on replays the item-bay, battery, connection and upgrade handlers
 * so the cell catches up. Tapping the vehicle and drawing the status label follow the same order
 * of firmware checks.
 */
using Cyvavio.Models;

namespace Cyvavio.UI {

  #pragma warning disable 618
  /// <summary>
  /// View controller for vehicle cells in the Garage screen
  /// </summary>
  public class GarageVehicleCell : BaseVehicleCell {

    public UILabel BountyLabel;
    public ArmoryChiclet ArmoryChiclet;
    public UILabel CategoriesLabel;
    public UI2DSprite CurrencySymbol;

    public event System.Action<GarageVehicleCell, UpgradeCategory> UpgradeCategoryTapped;
    public event System.Action<GarageVehicleCell> ItemBaysTapped;
    public event System.Action<GarageVehicleCell, Vehicle> VehicleTapped;

    /// <summary>
    /// Starts true; the replay happens only on a change from false to true.
    /// </summary>
    private bool _ReceivesUpdates = true;
    public bool ReceivesUpdates {
      get {
        return _ReceivesUpdates;
      }
      set {
        if (_ReceivesUpdates != value) {
          _ReceivesUpdates = value;

          if(_ReceivesUpdates){
            HandleItemBaysEvent(_Vehicle);
            HandleBatteryStateEvent(_Vehicle);
            HandleConnectionStateEvent(_Vehicle);
            HandleUpgradesCategoriesEvent(_Vehicle);
          }
        }
      }
    }

    /// <summary>
    /// Subscribes once to every category chiclet and to the armory chiclet. PrepareForReuse clears
    /// the outer events but leaves these subscriptions in place.
    /// </summary>
    protected override void Awake() {
      base.Awake();
      this.CategoriesLabel.text = Localization.Get("garageVehicleDetail.label.upgrades").ToUpper();

      foreach (var chiclet in CategoriesChiclets) {
        chiclet.Tapped += HandleChicletTapped;
      }

      this.ArmoryChiclet.Tapped += (ArmoryChiclet sender) => {
        if (this.ItemBaysTapped != null){
          this.ItemBaysTapped(this);
        }
      };
    }

    public void OnVehicleTapped() {
      // Checks in order. An OverDrive vehicle opens the OverDrive store link. Firmware that needs
      // a newer app opens this app's store link. Both log a Garage.UpdateApp event with the app
      // version and the firmware version in hex. A vehicle incompatible with the current firmware
      // raises VehicleTapped, and a compatible one does nothing.
      if (_Vehicle.IsOverDriveVehicle()) {
        DAS.Event("Garage.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", Bridge.ApplicationServices.GetAppDisplayVersion(), _Vehicle.FirmwareVersion));
        Bridge.ApplicationServices.OpenOverDriveAppStoreLink();
      } else if (_Vehicle.FirmwareRequiresAppUpdate()) {
        DAS.Event("Garage.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", Bridge.ApplicationServices.GetAppDisplayVersion(), _Vehicle.FirmwareVersion));
        Bridge.ApplicationServices.OpenAppStoreLink();
      } else if (!_Vehicle.IsCompatibleWithCurrentFirmware() && VehicleTapped != null){
        VehicleTapped(this, this._Vehicle);
      }
    }

    /// <summary>
    /// Turns updates back on, which replays the handlers if they were off, and drops the
    /// UpgradeCategoryTapped and ItemBaysTapped listeners; VehicleTapped listeners are kept.
    /// </summary>
    public override void PrepareForReuse() {
      this.ReceivesUpdates = true;
      UpgradeCategoryTapped = null;
      ItemBaysTapped = null;
    }

    #region State Requests

    protected override void HandleBatteryStateEvent(Vehicle obj) {
      if (!ReceivesUpdates) {
        return;
      }
      
      base.HandleBatteryStateEvent(obj);
    }

    protected override void HandleUpgradesCategoriesEvent(Vehicle obj) {
      if (!ReceivesUpdates) {
        return;
      }
      
      base.HandleUpgradesCategoriesEvent(obj);
    }

    protected override void HandleItemBaysEvent(Vehicle vehicle) {
      if (!ReceivesUpdates) {
        return;
      }

      // The armory chiclet gets a new data source when it has none or when any of the vehicle's
      // bays is not in its current list; otherwise it only refreshes.
      DispatchMain(() => {
        var shouldUpdateDataSource = this.ArmoryChiclet.ItemBays == null || this.ArmoryChiclet.ItemBays.Count == 0;
        if (!shouldUpdateDataSource) {
          foreach (var itemBay in vehicle.ItemBays) {
            if (!this.ArmoryChiclet.ItemBays.Contains(itemBay)) {
              shouldUpdateDataSource = true;
              break;
            }
          }
        }

        if (shouldUpdateDataSource) {
          this.ArmoryChiclet.ItemBays = vehicle.ItemBays;
        } else {
          this.ArmoryChiclet.Refresh();
        }
        // The ShouldDisplayData result also shows or hides the armory chiclet, and UpdateLabels is
        // rerun so the labels match it.
        var shouldDisplayData = ShouldDisplayData(vehicle);
        ArmoryChiclet.gameObject.SetActive(shouldDisplayData);
        this.UpdateLabels();

      });
    }

    /// <summary>
    /// Fills bounty and skill level through localized format strings. It shows or hides the
    /// categories label, bounty label and currency symbol with one ShouldDisplayData result.
    /// </summary>
    protected override void UpdateLabels() {
      if (!ReceivesUpdates) {
        return;
      }

      base.UpdateLabels();
      BountyLabel.text = string.Format(Localization.Get("garageVehicleDetail.label.bounty"), _Vehicle.Bounty).ToUpper();
      LevelLabel.text = string.Format(Localization.Get("garageVehicleDetail.label.skill"), _Vehicle.Level).ToUpper();
      var displayData = ShouldDisplayData(_Vehicle);
      this.CategoriesLabel.enabled = displayData;
      this.BountyLabel.enabled = displayData;
      this.CurrencySymbol.enabled = displayData;
    }

    /// <summary>
    /// Does not call the base. Enables or disables the armory chiclet and every category chiclet
    /// together.
    /// </summary>
    protected override void UpdateButtonStates(bool state)
    {
      this.ArmoryChiclet.ButtonEnabled = state;

      foreach(var chiclet in CategoriesChiclets){
        chiclet.ButtonEnabled = state;
      }
    }
    #endregion
    #region Chiclet events

    private void HandleChicletTapped(CategoryChiclet chiclet) {
      if (UpgradeCategoryTapped != null) {
        UpgradeCategoryTapped(this, chiclet.Category);
      }
    }
    #endregion
    /// <summary>
    /// Reads the cell's own _Vehicle rather than the argument. Unavailable hides the battery and
    /// charger indicators. Other states are checked in the order OverDrive, app update, firmware,
    /// locked Corax, and the first match decides the label, target alpha and buttons. For example,
    /// incompatible firmware shows TAP TO UPDATE VEHICLE with full alpha and enabled buttons, so
    /// OnVehicleTapped can raise VehicleTapped.
    /// </summary>
    protected override void HandleConnectionStateEvent(Vehicle obj) {
      if(!ReceivesUpdates){
        return;
      }
      DispatchMain(() => {
        switch (_Vehicle.ConnectionState) {
        case ConnectionState.Unavailable:
          LowBatteryTweener.gameObject.SetActive(false);
          OnChargerTweener.gameObject.SetActive(false);
          StatusLabel.text = Localization.Get("carSelectDetail.statusLabel.notAvailable").ToUpper();
          BackgroundAlphaTween.to = 0.4f;
          UpdateButtonStates(false);
          break;

        default:
          if (_Vehicle.IsOverDriveVehicle()) {
            StatusLabel.text = "OVERDRIVE APP DOWNLOAD REQUIRED";
            BackgroundAlphaTween.to = 0.4f;
            UpdateButtonStates(false);
          } else if (_Vehicle.FirmwareRequiresAppUpdate()) {
            StatusLabel.text = "APP UPDATE REQUIRED";
            BackgroundAlphaTween.to = 0.4f;
            UpdateButtonStates(false);
          } else if (!_Vehicle.IsCompatibleWithCurrentFirmware()) {
            StatusLabel.text = "TAP TO UPDATE VEHICLE";
            BackgroundAlphaTween.to = 1f;
            UpdateButtonStates(true);
          } else if(_Vehicle.ModelId == VehiclePool.MODEL_ID_CORAX
            && !ProfileServiceDataReceiver.GetLocalProfile().CoraxUnlocked){
            this.StatusLabel.text = "DEFEAT CORAX TO UNLOCK";
            this.BackgroundAlphaTween.to = 0.4f;
            this.UpdateButtonStates(false);
          } else {
            StatusLabel.text = string.Empty;
            BackgroundAlphaTween.to = 1f;
            UpdateButtonStates(true);
          }
          break;
        }
        // Start and play run after the switch for every state, so each branch only sets the target
        // alpha.
        BackgroundAlphaTween.SetStartToCurrentValue();
        BackgroundAlphaTween.PlayForward();
      });
    }
  }
  #pragma warning restore 618
}
