/*
 * Keeps a static registry of vehicles found by native discovery and tells subscribers when they
 * appear, change or vanish. StartDiscoveringVehicles first reloads the id filter from
 * VehicleServices and then registers OnNativeUpdate. For each report, OnNativeUpdate drops
 * vehicles that fail any filter. It then either marks the vehicle unavailable or updates it from
 * the marshalled advertisement, recording first sightings in Vehicles and DiscoveredVehicleIds.
 * VehicleList walks those ids in sighting order and applies the filters again, so a filter added
 * later also hides vehicles that are already known.
 */
using Cyvavio.Bridge;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace Cyvavio.Models
{
  internal static class VehiclePool
  {
    public delegate bool FilterDelegate(Vehicle vehicle);
    public delegate void UpdateDelegate(UpdateType changeType, Vehicle vehicle);

    public static readonly byte MODEL_ID_KOURAI  = 1;
    public static readonly byte MODEL_ID_BOSON   = 2;
    public static readonly byte MODEL_ID_RHO     = 3;
    public static readonly byte MODEL_ID_KATAL   = 4;
    public static readonly byte MODEL_ID_CORAX   = 5;
    public static readonly byte MODEL_ID_HADION  = 6;
    public static readonly byte MODEL_ID_SPEKTRIX = 7;

    /// <summary>
    /// Vehicles is keyed by UuId. DiscoveredVehicleIds keeps the order of first sighting, and Clear
    /// empties both together.
    /// </summary>
    private static Dictionary<UInt64, Vehicle> Vehicles = new Dictionary<UInt64, Vehicle>();
    private static List<UInt64> DiscoveredVehicleIds = new List<UInt64>();

    public static event UpdateDelegate ContentsChangedEvent;

    /// <summary>
    /// A vehicle passes only if every delegate here returns true. The static constructor seeds
    /// CarPoolFilter, and ClearAllFiltersButCarPool restores just that one.
    /// </summary>
    public static List<FilterDelegate> FilterDelegateList = new List<FilterDelegate>();

    /// <summary>
    /// An empty set means no restriction by id. UpdateFilter replaces the set each time discovery
    /// starts.
    /// </summary>
    public static HashSet<UInt64> FilterIds { get; set; }

    static VehiclePool()
    {
      FilterIds = new HashSet<UInt64>();
      FilterDelegateList.Add(CarPoolFilter);
    }

    // NOT THREAD SAFE
    // Returns a new list on every call
    public static List<Vehicle> VehicleList()
    {
      List<Vehicle> returnList = new List<Vehicle>();
      // Walking the id list rather than the dictionary keeps the result in discovery order.
      foreach(var id in DiscoveredVehicleIds)
      {
        Vehicle listVehicle = null;
        if (Vehicles.TryGetValue(id, out listVehicle)) {
          if ((listVehicle != null) && (PassFilters(listVehicle))) {
            returnList.Add(listVehicle);            
          }
        }
      }

      return returnList;
    }

    public static void Clear() {
      // Every stored vehicle gets a Disappeared notification before both collections are emptied.
      if (ContentsChangedEvent != null) {
        foreach(var pair in Vehicles) {
          ContentsChangedEvent(UpdateType.Disappeared, pair.Value);
        }
      }

      Vehicles.Clear();
      DiscoveredVehicleIds.Clear();
    }

    public static void AddVehicleWithId(UInt64 vehicleId) {
      Vehicle vehicle = Vehicle.VehicleForUuId(vehicleId);     
      // This overwrites any entry with the same id. It does not add to DiscoveredVehicleIds, which
      // is the list VehicleList walks.
      Vehicles[vehicleId] = vehicle;
      if (ContentsChangedEvent != null) {
        ContentsChangedEvent(UpdateType.Appeared, vehicle);
      }
    }


    public static void StartDiscoveringVehicles() {
      // The filter is loaded before registering the callback, so the first reports are already
      // filtered by id.
      UpdateFilter();

      VehicleServices.StartDiscovery(OnNativeUpdate);
    }

    public static void StopDiscoveringVehicles() {
      VehicleServices.StopDiscovery(OnNativeUpdate);
    }

    private static void UpdateFilter() {
      List<ulong> filter = VehicleServices.GetFilter();
      FilterIds = new HashSet<ulong>(filter);
    }

    private static bool PassFilters(Vehicle vehicle) {
      // Returns at the first rejection, and an empty list lets every vehicle through.
      foreach (var filter in FilterDelegateList) {
        if (!filter(vehicle)) {
          return false;
        }
      }
      return true;
    }        


    /// <summary>
    /// Marks the static method so native code can call it back on AOT platforms.
    /// </summary>
    [MonoPInvokeCallback(typeof(VehicleServices.DiscoveryHandler))]
    private static void OnNativeUpdate(UInt64 uuId, UpdateType updateType, IntPtr advertisementDataPtr) {
      Vehicle vehicle = Vehicle.VehicleForUuId(uuId);
      // Filtered vehicles are neither stored nor announced.
      if (!PassFilters(vehicle)) {
        return;
      }
      // A disappearance only marks the vehicle Unavailable; it stays in Vehicles and in
      // VehicleList.
      if (updateType == UpdateType.Disappeared) {
        vehicle.SetConnectionState(ConnectionState.Unavailable);
      } else {
        var advertisementData = (AdvertisementData) Marshal.PtrToStructure(advertisementDataPtr, typeof(AdvertisementData));

        vehicle.UpdateWithAdvertisementData(advertisementData);

        // Only the first sighting appends the id, so this path adds no duplicate ids.
        if (!Vehicles.ContainsKey(uuId)) {
          Vehicles[uuId] = vehicle;
          DiscoveredVehicleIds.Add(uuId);
        }
      }
      
      if (ContentsChangedEvent != null) {
        ContentsChangedEvent(updateType, vehicle);
      }
    }

    private static bool CarPoolFilter(Vehicle vehicle)
    {
        // Example: with FilterIds {5}, vehicle 5 passes and vehicle 7 fails; with an empty set,
        // both pass.
        if (FilterIds.Count > 0 && !FilterIds.Contains(vehicle.UuId)) {
              return false;
        }
        return true;
    }

    /// <summary>
    /// This and KouraiFilter are not in FilterDelegateList by default; add one there to limit
    /// results to that model.
    /// </summary>
    public static bool BosonFilter(Vehicle vehicle)
    {
      if (vehicle.ModelId == MODEL_ID_BOSON) {
        return true;
      }
      return false;
    }

    public static bool KouraiFilter(Vehicle vehicle)
    {
      if (vehicle.ModelId == MODEL_ID_KOURAI) {
        return true;
      }
      return false;
    }

    public static void ClearAllFiltersButCarPool()
    {
      FilterDelegateList.Clear();
      FilterDelegateList.Add(CarPoolFilter);
    }

    public static void RefreshExpiredVehicles() {
      VehicleServices.RefreshExpiredVehicles();
    }
  }
}
