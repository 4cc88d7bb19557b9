using Cyvavio.Bridge;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Cyvavio.Models
{
  /// <summary>
  /// One car, kept once per 64-bit id. Its state comes from advertisements, lobby updates and the
  /// native vehicle service; item bays and upgrade categories are read from the catalogue on first
  /// use and refreshed after each transaction. Events and callbacks run on the thread that
  /// delivered the change: subscribers dispatch to the main thread themselves.
  /// </summary>
  public class Vehicle
  {
    [Flags]
    public enum VehicleOperatingModeFlags : byte
    {
      IsOnChargerContacts = (byte)Cyvavio.BatteryState.OnCharger
    }

    /// <summary>
    /// Firmware of the other app's line has this bit set in its version.
    /// </summary>
    private const ushort OVERDRIVE_FIRMWARE_FLAG = 0x8000;

    private static Dictionary<ulong, Vehicle> Vehicles = new Dictionary<ulong, Vehicle>();

    /// <summary>
    /// The bridge keeps no reference to the handlers it passes to native code, so each one is held
    /// here until its callback has run.
    /// </summary>
    private static HashSet<Delegate> LiveHandlers = new HashSet<Delegate>();

    public event Action<Vehicle> ConnectionStateEvent;
    public event Action<Vehicle> FirmwareVersionEvent;
    public event Action<Vehicle> BatteryStateEvent;
    public event Action<Vehicle> ItemBaysEvent;
    public event Action<Vehicle> UpgradesCategoriesEvent;
    public event Action<Vehicle> NameEvent;
    public event Action<Vehicle> RSSIEvent;
    public event Action<Vehicle> ProximityEvent;

    public ulong UuId { get; private set; }
    public byte ModelId { get; private set; }
    public string Model { get; private set; }
    public string Image { get; private set; }
    public string Name { get; private set; }
    public ushort Bounty { get; private set; }
    public int RSSI { get; private set; }
    public ushort FirmwareVersion { get; private set; }
    public ConnectionState ConnectionState { get; private set; }
    public Proximity Proximity { get; private set; }
    public bool IsFake { get; private set; }

    private BatteryState _BatteryState;
    private byte _CacheId;
    private ReadOnlyCollection<ItemBay> _ItemBays;
    private ReadOnlyCollection<UpgradeCategory> _UpgradeCategories;

    /// <summary>
    /// The model id is carried in the top byte of the car's id.
    /// </summary>
    private Vehicle(ulong uuId, byte modelId)
    {
      UuId = uuId;
      ModelId = modelId;
      string model, image;
      MetaGameServices.GetVehicleType(modelId, out model, out image);
      Model = model;
      Image = image;
      Name = model;
      ConnectionState = ConnectionState.Unavailable;
    }

    public static Vehicle VehicleForUuId(ulong uuId)
    {
      Vehicle vehicle;
      if (!Vehicles.TryGetValue(uuId, out vehicle)) {
        vehicle = new Vehicle(uuId, (byte)(uuId >> 56));
        Vehicles[uuId] = vehicle;
      }
      return vehicle;
    }

    /// <summary>
    /// A stand-in car of the given model for display only: never registered, never connectable.
    /// </summary>
    public static Vehicle CreateFakeVehicleForType(uint vehicleTypeId)
    {
      Vehicle vehicle = new Vehicle(0, (byte)vehicleTypeId);
      vehicle.IsFake = true;
      vehicle.FirmwareVersion = VehicleServices.GetCurrentFirmware();
      return vehicle;
    }

    public BatteryState BatteryState
    {
      get { return _BatteryState; }
      set {
        if (_BatteryState != value) {
          _BatteryState = value;
          Raise(BatteryStateEvent);
        }
      }
    }

    /// <summary>
    /// The skill level: the upgrades the car holds over all its categories.
    /// </summary>
    public int Level
    {
      get { return UpgradeCategories.Sum(category => category.ActiveCount); }
    }

    /// <summary>
    /// Ordered by bay type, so the attack bay comes first.
    /// </summary>
    public ReadOnlyCollection<ItemBay> ItemBays
    {
      get {
        if (_ItemBays == null) {
          byte[] bayIds = MetaGameServices.GetVehicleItemBayIds(ModelId) ?? new byte[0];
          _ItemBays = bayIds.Select(bayId => new ItemBay(this, bayId)).OrderBy(bay => bay.Type).ToList().AsReadOnly();
        }
        return _ItemBays;
      }
    }

    public ReadOnlyCollection<UpgradeCategory> UpgradeCategories
    {
      get {
        if (_UpgradeCategories == null) {
          ushort[] categoryIds = MetaGameServices.GetVehicleUpgradeCategoryIds(ModelId) ?? new ushort[0];
          _UpgradeCategories = categoryIds.Select(categoryId => new UpgradeCategory(this, categoryId)).ToList().AsReadOnly();
        }
        return _UpgradeCategories;
      }
    }

    public bool IsOverDriveVehicle()
    {
      return (FirmwareVersion & OVERDRIVE_FIRMWARE_FLAG) != 0;
    }

    public bool FirmwareRequiresAppUpdate()
    {
      return !IsOverDriveVehicle() && FirmwareVersion > VehicleServices.GetCurrentFirmware();
    }

    public bool IsCompatibleWithCurrentFirmware()
    {
      return FirmwareVersion == VehicleServices.GetCurrentFirmware();
    }

    public void SetConnectionState(ConnectionState connectionState)
    {
      if (ConnectionState != connectionState) {
        ConnectionState = connectionState;
        Raise(ConnectionStateEvent);
      }
    }

    public void UpdateWithAdvertisementData(AdvertisementData advertisementData)
    {
      SetConnectionState(advertisementData.ConnectionState);
      BatteryState = advertisementData.BatteryState;
      Bounty = advertisementData.Bounty;
      if (Proximity != advertisementData.Proximity) {
        Proximity = advertisementData.Proximity;
        Raise(ProximityEvent);
      }
      if (RSSI != advertisementData.RSSI) {
        RSSI = advertisementData.RSSI;
        Raise(RSSIEvent);
      }
      if (FirmwareVersion != advertisementData.FirmwareVersion) {
        FirmwareVersion = advertisementData.FirmwareVersion;
        Raise(FirmwareVersionEvent);
      }
      // The name field is 12 bytes, not NUL-terminated when full; an empty name keeps the current one.
      byte[] nameBytes = advertisementData.UTF8Name ?? new byte[0];
      int nameLength = Array.IndexOf(nameBytes, (byte)0);
      string name = Encoding.UTF8.GetString(nameBytes, 0, nameLength < 0 ? nameBytes.Length : nameLength);
      if (name.Length > 0 && name != Name) {
        Name = name;
        Raise(NameEvent);
      }
      // A new cache id means the car's items or upgrades changed elsewhere.
      if (_CacheId != advertisementData.CacheId) {
        _CacheId = advertisementData.CacheId;
        RefreshItemBays();
        RefreshUpgradeCategories();
      }
    }

    public void SetDesiredConnectionState(DesiredConnectionState connectionState, Action<OperationStatus> completion = null)
    {
      bool answered = false;
      VehicleServices.ConnectionStateHandler handler = null;
      handler = Hold<VehicleServices.ConnectionStateHandler>((uuId, status) => {
        answered = true;
        Release(handler);
        DAS.Info("Vehicle", string.Format("SetDesiredConnectionState [{0:X}] {1}: {2}", UuId, connectionState, status));
        if (status == OperationStatus.Success) {
          SetConnectionState((ConnectionState)connectionState);
        }
        if (completion != null) {
          completion(status);
        }
      });
      // A request refused at once gets no callback from native code, so it is answered here.
      if (VehicleServices.SetDesiredConnectionState(UuId, connectionState, handler) != OperationStatus.Success && !answered) {
        handler(UuId, OperationStatus.Failure);
      }
    }

    public void UpdateFirmware(ushort version, Action<float> progress, Action<FirmwareUpdateStatus> completion)
    {
      bool answered = false;
      VehicleServices.FirmwareUpdateProgressHandler progressHandler = Hold<VehicleServices.FirmwareUpdateProgressHandler>((uuId, value) => {
        if (progress != null) {
          progress(value);
        }
      });
      VehicleServices.FirmwareUpdateCompletionHandler completionHandler = null;
      completionHandler = Hold<VehicleServices.FirmwareUpdateCompletionHandler>((uuId, status) => {
        answered = true;
        Release(progressHandler);
        Release(completionHandler);
        DAS.Info("Vehicle", string.Format("UpdateFirmware [{0:X}]: {1}", UuId, status));
        if (status == FirmwareUpdateStatus.Success) {
          // Version 0 asks for the firmware this app carries.
          FirmwareVersion = version != 0 ? version : VehicleServices.GetCurrentFirmware();
          Raise(FirmwareVersionEvent);
        }
        if (completion != null) {
          completion(status);
        }
      });
      if (VehicleServices.UpdateFirmware(UuId, version, progressHandler, completionHandler) != OperationStatus.Success && !answered) {
        completionHandler(UuId, FirmwareUpdateStatus.ErrorDisconnect);
      }
    }

    public void SaveState(Action<OperationStatus> completion)
    {
      VehicleServices.SaveStateHandler handler = null;
      handler = Hold<VehicleServices.SaveStateHandler>((vehicleId, status) => {
        Release(handler);
        if (completion != null) {
          completion(status);
        }
      });
      VehicleServices.SaveState(UuId, handler);
    }

    public void SetName(string name, Action<OperationStatus> completion)
    {
      bool answered = false;
      VehicleServices.NameUpdateHandler handler = null;
      handler = Hold<VehicleServices.NameUpdateHandler>((uuId, status) => {
        answered = true;
        Release(handler);
        if (status == OperationStatus.Success && name != Name) {
          Name = name;
          Raise(NameEvent);
        }
        if (completion != null) {
          completion(status);
        }
      });
      if (VehicleServices.SetName(UuId, name, handler) != OperationStatus.Success && !answered) {
        handler(UuId, OperationStatus.Failure);
      }
    }

    public void PurchaseItem(BayItem item, Action<OperationStatus> completion)
    {
      VehicleServices.BayItemTransactionHandler handler = null;
      handler = Hold<VehicleServices.BayItemTransactionHandler>((vehicleId, itemBayId, itemId, status) => {
        Release(handler);
        DAS.Info("Vehicle", string.Format("PurchaseItem [{0:X}] bay {1} item {2}: {3}", UuId, itemBayId, itemId, status));
        if (status == OperationStatus.Success) {
          RefreshItemBays();
        }
        if (completion != null) {
          completion(status);
        }
      });
      VehicleServices.PurchaseItem(UuId, (byte)item.Bay.Type, item.Id, handler);
    }

    /// <summary>
    /// Equips the item into the given slot of the bay it is listed in.
    /// </summary>
    public OperationStatus EquipItem(uint slot, BayItem item)
    {
      OperationStatus status = VehicleServices.EquipItem(UuId, (byte)item.Bay.Type, item.Id, slot);
      if (status == OperationStatus.Success) {
        RefreshItemBays();
      }
      return status;
    }

    /// <summary>
    /// Frees the slot the item occupies, in the bay it is equipped in.
    /// </summary>
    public OperationStatus UnequipItem(BayItem item)
    {
      OperationStatus status = VehicleServices.UnequipItem(UuId, (byte)item.EquippedBayId, (uint)item.Slot);
      if (status == OperationStatus.Success) {
        RefreshItemBays();
      }
      return status;
    }

    public void PurchaseUpgrade(Upgrade upgrade, Action<OperationStatus, CategoryUpgradeTransactionType> completion)
    {
      VehicleServices.PurchaseCategoryChoice(UuId, upgrade.Category.Id, upgrade.ChoiceId, UpgradeTransactionHandler(completion));
    }

    public void SellUpgrade(Upgrade upgrade, Action<OperationStatus, CategoryUpgradeTransactionType> completion)
    {
      VehicleServices.SellCategoryChoice(UuId, upgrade.Category.Id, upgrade.ChoiceId, UpgradeTransactionHandler(completion));
    }

    public override string ToString()
    {
      return string.Format("[Vehicle: UuId={0:X}, Model={1}, Name={2}, ConnectionState={3}, BatteryState={4}, FirmwareVersion={5:X}]",
        UuId, Model, Name, ConnectionState, BatteryState, FirmwareVersion);
    }

    /// <summary>
    /// A transaction can change the state of every choice (parents, slot counts) and the slots open
    /// in the item bays, so both are read again.
    /// </summary>
    private VehicleServices.CategoryChoiceTransactionHandler UpgradeTransactionHandler(Action<OperationStatus, CategoryUpgradeTransactionType> completion)
    {
      VehicleServices.CategoryChoiceTransactionHandler handler = null;
      handler = Hold<VehicleServices.CategoryChoiceTransactionHandler>((vehicleId, categoryId, choiceId, transactionType, state, status) => {
        Release(handler);
        DAS.Info("Vehicle", string.Format("{0} [{1:X}] category {2} choice {3}: {4} {5}", transactionType, UuId, categoryId, choiceId, state, status));
        if (status == OperationStatus.Success) {
          RefreshUpgradeCategories();
          RefreshItemBays();
        }
        if (completion != null) {
          completion(status, transactionType);
        }
      });
      return handler;
    }

    /// <summary>
    /// Bays and categories not read yet are left alone: they are read fresh on first use.
    /// </summary>
    private void RefreshItemBays()
    {
      if (_ItemBays != null) {
        foreach (ItemBay bay in _ItemBays) {
          bay.Refresh();
        }
        Raise(ItemBaysEvent);
      }
    }

    private void RefreshUpgradeCategories()
    {
      if (_UpgradeCategories != null) {
        foreach (UpgradeCategory category in _UpgradeCategories) {
          category.RefreshStates();
        }
        Raise(UpgradesCategoriesEvent);
      }
    }

    private void Raise(Action<Vehicle> handler)
    {
      if (handler != null) {
        handler(this);
      }
    }

    private static T Hold<T>(T handler) where T : Delegate
    {
      lock (LiveHandlers) {
        LiveHandlers.Add(handler);
      }
      return handler;
    }

    private static void Release(Delegate handler)
    {
      lock (LiveHandlers) {
        LiveHandlers.Remove(handler);
      }
    }
  }
}
