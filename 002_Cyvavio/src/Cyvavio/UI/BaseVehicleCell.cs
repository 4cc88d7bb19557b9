/*
 * A base scroll-list cell that draws one Vehicle. Assigning Vehicle fills the model and name
 * labels and loads the sprite. UpdateWithVehicle then runs the item bay, battery, connection and
 * upgrade category handlers, in that order. Several handlers are empty here and are filled in by
 * subclasses such as AISelectVehicleCell, which also reads the Needs* flags in DrawUpdate. UI
 * changes in the handlers are queued through DispatchMain.
 */
using System;
using System.Linq;
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio.UI {
  public class BaseVehicleCell : ReusableScrollViewItem {

    public TweenAlpha BackgroundAlphaTween;
    public UILabel ModelLabel;
    public UILabel LevelLabel;
    public UI2DSprite VehicleImage;
    public UISprite LowBatteryBackground;
    public TweenAlpha LowBatteryTweener;
    public TweenAlpha OnChargerTweener;
    public UILabel StatusLabel;
    public CategoryChiclet[] CategoriesChiclets;
    public UILabel VehicleNameLabel;
    public GameObject Spinner;
    /// <summary>
    /// These flags are set from outside and are not read anywhere in this class.
    /// </summary>
    public bool NeedsFirmwareUpdate;
    public bool NeedsAppUpdate;
    public bool NeedsOverDriveApp;
    public bool NeedsCoraxUnlock;
    public bool ShowCarFront;
    public bool ShouldSetScale = true;
    protected Vehicle _Vehicle;

    /// <summary>
    /// Applied to localScale after MakePixelPerfect.
    /// </summary>
    private static readonly float DEFAULT_SCALE_CONSTANT = 1.25f;

    protected virtual void Awake() {
      LowBatteryBackground.gameObject.SetActive(false);
      LowBatteryTweener.gameObject.SetActive(false);
      OnChargerTweener.gameObject.SetActive(false);
    }

    public Vehicle Vehicle {
      get {
        return _Vehicle;
      }
      set {
        // Null and the same vehicle are ignored, so reassigning the current vehicle refreshes
        // nothing; call UpdateWithVehicle to redraw.
        if (_Vehicle != value && value != null) {
          DAS.Debug("BaseVehicleCell", value.ToString());
          _Vehicle = value;
          if (ModelLabel != null) {
            ModelLabel.text = _Vehicle.Model.ToUpper();
          }
          if (ShowCarFront) {
            // Example: an Image of "x" gives "x_front" here or "x-side" below. The name must match
            // a sprite in the folder SetSprite picks with the same flag.
            SetSprite(string.Format("{0}_front", _Vehicle.Image));
          }
          else {
            SetSprite(string.Format("{0}-side", _Vehicle.Image));
          }
          if (VehicleNameLabel != null) {
            VehicleNameLabel.text = _Vehicle.Name.ToUpper();
          }
          UpdateWithVehicle(_Vehicle);
        }
      }
    }

    protected bool ShouldDisplayData(Vehicle vehicle)
    {
      bool disable = false;

      // The result is false only for a non-null vehicle that is incompatible with the current
      // firmware; null yields true.
      if (vehicle != null && !vehicle.IsCompatibleWithCurrentFirmware()){
        disable = true;
      }

      return !disable;
    }

    protected void ShowConnectingState(Vehicle vehicle, GameLobbyData lobby)
    {
      string status = "CONNECTING";

      bool showSpinner = true;
      // With no lobby or no local player, the cell shows "CONNECTING" with a spinner. Another
      // player's vehicle shows not-available with no spinner.
      if (lobby != null) {
        GamePlayerData player = lobby.LocalPlayer;
        if ((player != null) && !player.IsVehicleOwner(vehicle)) {
          status = Localization.Get("carSelectDetail.statusLabel.notAvailable").ToUpper();
          showSpinner = false;
        }
      }
      StatusLabel.text = status;
      BackgroundAlphaTween.SetStartToCurrentValue();
      BackgroundAlphaTween.to = 0.4f;
      BackgroundAlphaTween.PlayForward();
      UpdateButtonStates(false);
      Spinner.SetActive(showSpinner);
    }

    public virtual void UpdateWithVehicle(Vehicle vehicle) {
      HandleItemBaysEvent(vehicle);
      HandleBatteryStateEvent(vehicle);
      HandleConnectionStateEvent(vehicle);
      HandleUpgradesCategoriesEvent(vehicle);
    }

    protected virtual void HandleUpgradesCategoriesEvent(Vehicle vehicle)
    {
      // Computed now from the argument, while the queued action reads _Vehicle.
      bool isCategoryEnabled = ShouldDisplayData(vehicle);
      if (CategoriesChiclets != null && CategoriesChiclets.Length > 0) {
        DispatchMain(() => {
            // Slots 0 to 3 are fixed to Combat, Chassis, Engine and Energy, so four chiclets are
            // needed. First throws if the vehicle lacks a category of a given type.
            var chiclet = CategoriesChiclets[0];
            var newCategory = _Vehicle.UpgradeCategories.First(c => c.Type == UpgradeCategory.SymbolicType.Combat);
            // A new category is assigned, while an unchanged one is only refreshed.
            if (chiclet.Category != newCategory) {
              chiclet.Category = newCategory;
            }
            else {
              chiclet.Refresh();
            }

            chiclet.gameObject.SetActive(isCategoryEnabled);

            chiclet = CategoriesChiclets[1];
            newCategory = _Vehicle.UpgradeCategories.First(c => c.Type == UpgradeCategory.SymbolicType.Chassis);
            if (chiclet.Category != newCategory) {
              chiclet.Category = newCategory;
            }
            else {
              chiclet.Refresh();
            }

            chiclet.gameObject.SetActive(isCategoryEnabled);

            chiclet = CategoriesChiclets[2];
            newCategory = _Vehicle.UpgradeCategories.First(c => c.Type == UpgradeCategory.SymbolicType.Engine);
            if (chiclet.Category != newCategory) {
              chiclet.Category = newCategory;
            }
            else {
              chiclet.Refresh();
            }

            chiclet.gameObject.SetActive(isCategoryEnabled);

            chiclet = CategoriesChiclets[3];
            newCategory = _Vehicle.UpgradeCategories.First(c => c.Type == UpgradeCategory.SymbolicType.Energy);
            if (chiclet.Category != newCategory) {
              chiclet.Category = newCategory;
            }
            else {
              chiclet.Refresh();
            }

            chiclet.gameObject.SetActive(isCategoryEnabled);

            // Labels are refreshed only when chiclets exist.
            UpdateLabels();
          }
                 );
      }
    }

    protected virtual void HandleItemBaysEvent(Vehicle obj)
    {
    }

    protected virtual void UpdateLabels() {
      LevelLabel.enabled = ShouldDisplayData(_Vehicle);
      // Example: a Name and Model that differ only in case show just the skill text; otherwise the
      // model is appended.
      if (_Vehicle.Name.ToUpper().Equals(_Vehicle.Model.ToUpper())) {
        LevelLabel.text = string.Format(Localization.Get("garageVehicleDetail.label.skill"), _Vehicle.Level).ToUpper();
      }
      else {
        LevelLabel.text = string.Format(Localization.Get("garageVehicleDetail.label.skill"), _Vehicle.Level).ToUpper() + " " + _Vehicle.Model.ToUpper();
      }
    }

    protected virtual void UpdateButtonStates(bool state) {
    }

    protected virtual void HandleConnectionStateEvent(Vehicle obj)
    {
    }

    protected virtual void HandleBatteryStateEvent(Vehicle obj) {
      DispatchMain(() => {
          // The low-battery visuals follow the Low flag and the charger tween follows OnCharger.
          // The status text is set on low battery but never cleared here.
          LowBatteryBackground.gameObject.SetActive(EnumFlags.HasFlag(_Vehicle.BatteryState, BatteryState.Low));
          LowBatteryTweener.gameObject.SetActive(EnumFlags.HasFlag(_Vehicle.BatteryState, BatteryState.Low));
          OnChargerTweener.gameObject.SetActive(EnumFlags.HasFlag(_Vehicle.BatteryState, BatteryState.OnCharger));
          if (EnumFlags.HasFlag(_Vehicle.BatteryState, BatteryState.Low)) {
            StatusLabel.text = "LOW BATTERY";
          }
        });
    }

    protected virtual void SetSprite(string name) {
      Sprite[] list;

      if (ShowCarFront) {
        // Every sprite in the chosen Resources folder is loaded on each call.
        list = Resources.LoadAll<Sprite>("Textures/CarFronts");
      }
      else {
        list = Resources.LoadAll<Sprite>("Textures/CarSides");
      }

      DAS.Info("BaseVehicleCell", "Texture Array Length: " + list.Length);

      string[] names = new string[list.Length];
      for (int i = 0; i < names.Length; i++) {
        DAS.Info("BaseVehicleCell", "texture " + i + " " + list[i]);
        names[i] = list[i].name;
      }

      DAS.Info("BaseVehicleCell", "Names Array Length: " + names.Length + " image name: " + name);

      // IndexOf returns -1 for a missing name, and indexing list with -1 then throws.
      int index = Array.IndexOf(names, name);

      DAS.Info("BaseVehicleCell", "Names Array Index: " + index);

      VehicleImage.sprite2D = list[index];
      if (ShouldSetScale) {
        VehicleImage.MakePixelPerfect();
        VehicleImage.transform.localScale = UniformScale(DEFAULT_SCALE_CONSTANT);
      }
    }

    public virtual void DrawUpdate() {
    }

    private Vector3 UniformScale(float scale) {
      float boundedScale = Mathf.Max(0, scale);
      // Negative scales clamp to 0, and the two-argument Vector3 leaves z at 0.
      return new Vector3(boundedScale, boundedScale);
    }
  }

}
