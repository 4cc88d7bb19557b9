/*
 * Exposes the rushhour library's vehicle operations as static methods: discovery, advertisement
 * and proximity updates, connection state, saving, upgrade and item transactions, item equipping,
 * naming, firmware updates and a vehicle id filter. Most methods pass their arguments through
 * unchanged and return the native OperationStatus. Results that arrive later come back through
 * delegates passed in as callbacks. The methods that do more convert between managed and native
 * forms: choice and bay item states are read into parallel arrays and rebuilt as a dictionary or a
 * list of descriptors, names are passed as pinned UTF-8 bytes, and the filter is exchanged as
 * ulong arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Cyvavio.Bridge
{
  internal static class VehicleServices
  {
    /// <summary>
    /// Callback types that the wrappers below pass to the native functions; their parameters carry
    /// each operation's outcome separately from any status returned directly.
    /// </summary>
    public delegate void SaveStateHandler(ulong vehicleId, OperationStatus status);
    /// <summary>
    /// advertisementData arrives as a raw IntPtr and is not unmarshalled into a managed type here.
    /// </summary>
    public delegate void DiscoveryHandler(ulong uuId, UpdateType updateType, IntPtr advertisementData);
    public delegate void AdvertisementUpdateHandler(ulong uuId, IntPtr advertisementData);
    public delegate void ProximityUpdateHandler(ulong uuId, int rssi, Proximity proximity);
    public delegate void ConnectionStateHandler(ulong uuId, OperationStatus status);

    /// <summary>
    /// Start and stop each take a DiscoveryHandler, and both wrappers pass it through untouched.
    /// </summary>
    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesStartDiscovery(DiscoveryHandler handler);

    public static OperationStatus StartDiscovery(DiscoveryHandler handler)
    {
      return VehicleServicesStartDiscovery(handler);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesStopDiscovery(DiscoveryHandler handler);

    public static OperationStatus StopDiscovery(DiscoveryHandler handler)
    {
      return VehicleServicesStopDiscovery(handler);
    }

    /// <summary>
    /// Advertisement data and proximity readings use two separate handlers, both registered per
    /// uuId.
    /// </summary>
    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesStartBroadcastingAdvertisementUpdates(
                                            ulong uuId,
                                            AdvertisementUpdateHandler advHandler,
                                            ProximityUpdateHandler proximityHandler);

    public static OperationStatus StartBroadcastingAdvertisementUpdates(
                                            ulong uuId,
                                            AdvertisementUpdateHandler advHandler,
                                            ProximityUpdateHandler proximityHandler)
    {
      return VehicleServicesStartBroadcastingAdvertisementUpdates(uuId, advHandler, proximityHandler);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesStopBroadcastingAdvertisementUpdates(
                                            ulong uuId,
                                            AdvertisementUpdateHandler advHandler,
                                            ProximityUpdateHandler proximityHandler);

    public static OperationStatus StopBroadcastingAdvertisementUpdates(
                                            ulong uuId,
                                            AdvertisementUpdateHandler advHandler,
                                            ProximityUpdateHandler proximityHandler)
    {
      return VehicleServicesStopBroadcastingAdvertisementUpdates(uuId, advHandler, proximityHandler);
    }

    /// <summary>
    /// ConnectionStateHandler carries its own OperationStatus, separate from the status this call
    /// returns.
    /// </summary>
    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesSetDesiredConnectionState(ulong uuId,
                                                                DesiredConnectionState connectionState,
                                                                ConnectionStateHandler handler);

    public static OperationStatus SetDesiredConnectionState(ulong uuId, 
                                                            DesiredConnectionState connectionState,
                                                            ConnectionStateHandler handler)
    {
      return VehicleServicesSetDesiredConnectionState(uuId, connectionState, handler);
    }

    /// <summary>
    /// Returns nothing directly; the outcome reaches the caller only through SaveStateHandler's
    /// status.
    /// </summary>
    [DllImport("rushhour")]
    private static extern void VehicleServicesSaveState(ulong vehicleId, SaveStateHandler handler);

    public static void SaveState(ulong vehicleId, SaveStateHandler handler)
    {
      VehicleServicesSaveState(vehicleId, handler);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesGetCategoryChoiceStates(ulong vehicleId,
                                         ushort categoryId,
                                         uint choiceCount,
                                         out byte cacheId,
                                         [Out] ushort[] choices,
                                         [Out] uint[] choiceStates);

    /// <summary>
    /// choiceCount comes from the caller, for example the choiceCount out of
    /// MetaGameServices.GetVehicleUpgradeTree, because both arrays are sized to exactly that count
    /// before a single native call. On success each choice id maps to its state. On any other
    /// status choiceStates stays null, and cacheId holds whatever the call wrote.
    /// </summary>
    public static OperationStatus GetCategoryChoiceStates(ulong vehicleId, 
                                                          ushort categoryId, 
                                                          out byte cacheId,
                                                          uint choiceCount,
                                                          out Dictionary<ushort, UpgradeChoiceState> choiceStates)
    {
      choiceStates = null;
      OperationStatus status = OperationStatus.Failure;
      
      ushort[] choices = new ushort[choiceCount];
      uint[] choiceStateValues = new uint[choiceCount];
      status = VehicleServicesGetCategoryChoiceStates(vehicleId, categoryId, choiceCount, out cacheId, choices, choiceStateValues);
      if (status == OperationStatus.Success)
      {
        choiceStates = new Dictionary<ushort, UpgradeChoiceState>();
        for (int i = 0; i < choiceCount; i++)
        {
          // The uint is cast directly to UpgradeChoiceState, so a number outside the named values
          // passes through unchanged; a repeated choice id keeps the last state read.
          choiceStates[choices[i]] = (UpgradeChoiceState)choiceStateValues[i];
        }
      }

      return status;
    }

    /// <summary>
    /// One handler type serves both purchase and sell; transactionType tells the two apart in the
    /// callback.
    /// </summary>
    public delegate void CategoryChoiceTransactionHandler(ulong vehicleId, ushort categoryId, ushort choiceId,
                                                          CategoryUpgradeTransactionType transactionType, 
                                                          UpgradeChoiceState state,
                                                          OperationStatus status);

    [DllImport("rushhour")]
    private static extern void VehicleServicesPurchaseCategoryChoice(ulong vehicleId,
                                          ushort categoryId,
                                          ushort choiceId,
                                          CategoryChoiceTransactionHandler handler);

    /// <summary>
    /// Returns nothing; the outcome arrives only through the handler, like SellCategoryChoice.
    /// </summary>
    public static void PurchaseCategoryChoice(ulong vehicleId, ushort categoryId, ushort choiceId, CategoryChoiceTransactionHandler handler)
    {
      VehicleServicesPurchaseCategoryChoice(vehicleId, categoryId, choiceId, handler);
    }

    [DllImport("rushhour")]
    private static extern void VehicleServicesSellCategoryChoice(ulong vehicleId,
                                          ushort categoryId,
                                          ushort choiceId,
                                          CategoryChoiceTransactionHandler handler);

    public static void SellCategoryChoice(ulong vehicleId, ushort categoryId, ushort choiceId, CategoryChoiceTransactionHandler handler)
    {
      VehicleServicesSellCategoryChoice(vehicleId, categoryId, choiceId, handler);
    }

    /// <summary>
    /// Reports the bay and item a purchase concerned along with its status.
    /// </summary>
    public delegate void BayItemTransactionHandler(ulong vehicleId, byte itemBayId, byte itemId, OperationStatus status);
    
    [DllImport("rushhour")]
    private static extern void VehicleServicesPurchaseItem(ulong vehicleId,
                                                                byte itemBayId,
                                                                byte itemId,
                                                                BayItemTransactionHandler handler);

    public static void PurchaseItem(ulong vehicleId, byte itemBayId, byte itemId, BayItemTransactionHandler handler)
    {
      VehicleServicesPurchaseItem(vehicleId, itemBayId, itemId, handler);
    }

    /// <summary>
    /// Equip and unequip return their status directly and take no callback.
    /// </summary>
    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesEquipItem(ulong vehicleId, byte itemBayId, byte itemId, uint slot);

    public static OperationStatus EquipItem(ulong vehicleId, byte itemBayId, byte itemId, uint slot)
    {
      return VehicleServicesEquipItem(vehicleId, itemBayId, itemId, slot);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesUnequipItem(ulong vehicleId, byte itemBayId, uint slot);

    public static OperationStatus UnequipItem(ulong vehicleId, byte itemBayId, uint slot)
    {
      return VehicleServicesUnequipItem(vehicleId, itemBayId, slot);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesGetVehicleItemBayState(ulong vehicleId,
                                                                                byte itemBayId,
                                                                                out uint slotCount,
                                                                                [Out] byte[] items,
                                                                                [Out] uint[] itemEquipStates,
                                                                                [Out] uint[] itemOwnershipStates,
                                                                                [Out] int[] itemSlotIndices,
                                                                                [Out] byte[] itemEquippedBayIds,
                                                                                out uint itemsCount);

    /// <summary>
    /// Makes two calls: the first passes null for all five arrays to get slotCount and itemsCount,
    /// and the second fills arrays of itemsCount entries. itemDescriptors stays null when the
    /// status is not Success or when no items are reported, so a Success status can come with a
    /// null list.
    /// </summary>
    public static OperationStatus GetVehicleItemBayState(ulong vehicleId, byte itemBayId, out List<Cyvavio.Models.BayItem.Descriptor> itemDescriptors, out uint slotCount)
    {
      itemDescriptors = null;
      uint itemsCount = 0;
      OperationStatus status = VehicleServicesGetVehicleItemBayState(vehicleId, itemBayId, out slotCount,
                                                                     null, null, null, null, null, out itemsCount);
      if (status == OperationStatus.Success && itemsCount > 0)
      {
        byte[] items = new byte[itemsCount];
        uint[] itemEquipStates = new uint[itemsCount];
        uint[] itemOwnershipStates = new uint[itemsCount];
        int[] itemSlotIndices = new int[itemsCount];
        byte[] itemEquippedBayIds = new byte[itemsCount];
        status = VehicleServicesGetVehicleItemBayState(vehicleId, itemBayId, out slotCount,
                                                       items, itemEquipStates, itemOwnershipStates, itemSlotIndices, itemEquippedBayIds, out itemsCount);
        if (status == OperationStatus.Success)
        {
          itemDescriptors = new List<Cyvavio.Models.BayItem.Descriptor>();
          // The arrays are parallel, so index i in each one describes the same item; the loop runs
          // over the itemsCount written by the second call.
          for (int i = 0; i < itemsCount; i++)
          {
            var descriptor = new Cyvavio.Models.BayItem.Descriptor();
            descriptor.GameItemId = items[i];
            // The state values are cast directly to their enums without range checks.
            descriptor.EquipState = (ItemEquipState)itemEquipStates[i];
            descriptor.OwnershipState = (ItemOwnershipState)itemOwnershipStates[i];
            descriptor.EquippedBayId = itemEquippedBayIds[i];
            descriptor.Slot = itemSlotIndices[i];
            itemDescriptors.Add(descriptor);
          }
        }
      }

      return status;
    }

    public delegate void NameUpdateHandler(ulong uuId, OperationStatus status);

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesSetName(ulong uuId,
                                                                 IntPtr name,
                                                                 byte len,
                                                                 NameUpdateHandler handler);

    /// <summary>
    /// Encodes the name as UTF-8 and pins the byte array so its address stays fixed while the
    /// native call reads it; the handle is freed as soon as the call returns. len is the UTF-8 byte
    /// count cast to byte, so "Café" gives 5, not 4.
    /// </summary>
    public static OperationStatus SetName(ulong uuId, string name, NameUpdateHandler handler)
    {
      byte[] nameAsBlob = System.Text.Encoding.UTF8.GetBytes(name);
      byte len = (byte)System.Text.Encoding.UTF8.GetByteCount(name);
      var nameGCHandle = GCHandle.Alloc(nameAsBlob, GCHandleType.Pinned);
      IntPtr nameAsIntPtr = nameGCHandle.AddrOfPinnedObject();
      OperationStatus os = VehicleServicesSetName(uuId, nameAsIntPtr, len, handler);
      nameGCHandle.Free();
      return os;
    }

    /// <summary>
    /// Progress is reported as a float through one handler, and the final FirmwareUpdateStatus
    /// through another.
    /// </summary>
    public delegate void FirmwareUpdateProgressHandler(ulong uuId, float progress);
    public delegate void FirmwareUpdateCompletionHandler(ulong uuId, FirmwareUpdateStatus status);

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesUpdateFirmware(ulong uuId, 
                                                                        ushort version,
                                                                        FirmwareUpdateProgressHandler progressHandler,
                                                                        FirmwareUpdateCompletionHandler completionHandler);

    public static OperationStatus UpdateFirmware(ulong uuId, ushort version, FirmwareUpdateProgressHandler progressHandler, FirmwareUpdateCompletionHandler completionHandler)
    {
      return VehicleServicesUpdateFirmware(uuId, version, progressHandler, completionHandler);
    }

    /// <summary>
    /// Takes no vehicle id and returns a ushort, the same type as UpdateFirmware's version
    /// parameter.
    /// </summary>
    [DllImport("rushhour")]
    private static extern ushort NativeVehicleServiceGetCurrentFirmware();

    public static ushort GetCurrentFirmware()
    {
      return NativeVehicleServiceGetCurrentFirmware();
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesSetVehicleFilterEnabled(bool enabled);

    public static OperationStatus SetFilterEnabled(bool enabled)
    {
      return VehicleServicesSetVehicleFilterEnabled(enabled);
    }

    [DllImport("rushhour")]
    private static extern OperationStatus VehicleServicesSetVehicleFilter(ulong[] vehicleIds, uint len);

    /// <summary>
    /// Copies the list to an array and passes that array's length as len.
    /// </summary>
    public static OperationStatus SetFilter(List<ulong> vehicleIds)
    {
      ulong[] vehicleIdsArray = vehicleIds.ToArray();
      return VehicleServicesSetVehicleFilter(vehicleIdsArray, (uint)vehicleIdsArray.Length);
    }

    [DllImport("rushhour")]
    private static extern uint VehicleServicesGetVehicleFilter(uint len, [Out] ulong[] outVehicleIds);

    /// <summary>
    /// Asks for the length with len 0 and a null buffer, then fills an array of that length;
    /// returns an empty list rather than null when the filter reports no ids.
    /// </summary>
    public static List<ulong> GetFilter()
    {
      ulong[] vehicleIdsArray = null;
      uint resultLength = VehicleServicesGetVehicleFilter(0, vehicleIdsArray);
      if (resultLength == 0)
      {
        return new List<ulong>();
      }

      vehicleIdsArray = new ulong[resultLength];
      VehicleServicesGetVehicleFilter(resultLength, vehicleIdsArray);
      return new List<ulong>(vehicleIdsArray);
    }

    [DllImport("rushhour")]
    private static extern void VehicleServicesRefreshExpiredVehicles();

    public static void RefreshExpiredVehicles()
    {
      VehicleServicesRefreshExpiredVehicles();
    }
  }
}
