/*
 * Lets the user sort discovered cars into a pool list and an available list, then saves the pool
 * as the vehicle filter. WillTransitionIn reads the saved filter into InitialPoolVehicleIds, turns
 * filtering off and resets the pool and the lookup tables. DidTransitionIn adds the saved cars,
 * subscribes to pool changes and starts discovery. Each car gets at most one cell: in the pool
 * grid if its id was saved, otherwise in the available grid. Tapping a cell moves its car between
 * the lists and grids. WillTransitionOut stops discovery and observation, then writes the pool
 * list back as the enabled filter.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Cyvavio;
using Cyvavio.Bridge;
using Cyvavio.Models;
using UnityEngine;

public class CarPoolBehaviour : BaseBehaviour
{
	public GameObject _vehicleCell;
	public UIGrid     _availableGrid;
	public UIScrollView _availableScrollView;
	public UIGrid     _poolGrid;
	public UIScrollView _poolScrollView;
	public UIPanel    _panel;

	/// <summary>
	/// Ids from the saved filter, read on entry. AddVehicle checks them to choose the grid a newly
	/// added car starts in.
	/// </summary>
	List<ulong> InitialPoolVehicleIds = new List<ulong>();

	List<Vehicle> PoolVehicles;
	List<Vehicle> AvailableVehicles;

	/// <summary>
	/// Holds every car seen, including cars that were never Close and so have no cell.
	/// WillTransitionOut walks it to stop observing.
	/// </summary>
	Dictionary<ulong, Vehicle> VehiclesById;
	Dictionary<ulong, GameObject> CellsByVehicleId;
	/// <summary>
	/// Keyed by the cell GameObject's instance id, so a tapped cell can be traced back to its car.
	/// </summary>
	Dictionary<int, ulong> VehicleIdsByCell;

	/// <summary>
	/// Fills the available grid with four placeholder cells. They are not entered in the lookup
	/// tables and get no click handler, so tapping one does nothing here.
	/// </summary>
	private void setupForUnityEditor() {
		for (int i = 0, imax = 4; i < imax; ++i) {
			GameObject element = NGUITools.AddChild(_availableGrid.gameObject, _vehicleCell);
			element.transform.parent = _availableGrid.gameObject.transform;

			vehicle_cell cell = element.GetComponent<vehicle_cell>();
			cell.setName("Vehicle - " + i);
			cell.setRSSI(-100);
			cell.setIdentifier(13758215393799503872 + (ulong)i, "<car type>");
			cell.setStatus((ushort)8521, "<status>");
		}
		_availableGrid.Reposition();
	}

	#region Scene Transition Delegates

	protected override void WillTransitionIn() {
		base.WillTransitionIn();

		// Save off the current filter list and set the car filter to false.
		InitialPoolVehicleIds = VehicleServices.GetFilter();
		VehicleServices.SetFilterEnabled(false);

		// Both the pool's id filter and its contents are emptied here. SaveCarPool sets both again
		// when the scene is left.
		VehiclePool.FilterIds.Clear();
		VehiclePool.Clear();

		// The tables are created anew on every entry, so no car or cell mapping carries over from
		// an earlier visit.
		VehiclesById = new Dictionary<ulong, Vehicle>();
		CellsByVehicleId = new Dictionary<ulong, GameObject>();
		VehicleIdsByCell = new Dictionary<int, ulong>();
		PoolVehicles = new List<Vehicle>();
		AvailableVehicles = new List<Vehicle>();

		DeviceBackButtonIgnore = false;
	}

	protected override void DidTransitionIn() {
		base.DidTransitionIn();

		VehiclePool.ContentsChangedEvent += HandlePoolContentsChanged;
		// Saved cars are added directly, without the Close check in HandlePoolContentsChanged.
		// Their ids are in InitialPoolVehicleIds, so each one gets a cell in the pool grid.
		foreach (ulong vehicleId in InitialPoolVehicleIds) {
			VehiclePool.AddVehicleWithId(vehicleId);

			Vehicle vehicle = Vehicle.VehicleForUuId(vehicleId);
			AddVehicle(vehicle);
			UpdateCellForVehicle(vehicle);
			StartObservingVehicle(vehicle);
		}
		VehiclePool.StartDiscoveringVehicles();

		DAS.Info("CarPoolBehaviour", "DidTransitionIn");
	}

	protected override void WillTransitionOut() {
		base.WillTransitionOut();

		VehiclePool.ContentsChangedEvent -= HandlePoolContentsChanged;
		VehiclePool.StopDiscoveringVehicles();

		// This covers far cars without cells too, because HandlePoolContentsChanged puts every
		// appeared car in VehiclesById.
		foreach (Vehicle vehicle in VehiclesById.Values) {
			StopObservingVehicle(vehicle);
		}

		SaveCarPool();
	}
	#endregion

	#region Event Handlers

	/// <summary>
	/// Only Appeared is acted on; any other update type is only logged. The cell work is posted
	/// with DispatchMain.
	/// </summary>
	protected virtual void HandlePoolContentsChanged(Cyvavio.UpdateType updateType, Vehicle vehicle) {
		DAS.Info("CarPoolBehaviour", "Pool Contents Changed: " + vehicle.UuId);
		if (updateType == UpdateType.Appeared) {
			DispatchMain(() =>
			{
				// Only close cars get a cell on discovery. Every added car is still observed, so a
				// later change to Close adds its cell through HandleVehicleChangedEvent, and kept in
				// VehiclesById, so WillTransitionOut stops observing it too.
				if (vehicle.Proximity == Proximity.Close) {
					AddVehicle(vehicle);
					UpdateCellForVehicle(vehicle);
				}
				VehiclesById[vehicle.UuId] = vehicle;
				StartObservingVehicle(vehicle);
			});
		}
	}

	/// <summary>
	/// Every observed property change arrives here. AddVehicle does nothing for an id that already
	/// has a cell, so repeated events add at most one cell. A car that stops being Close keeps its
	/// cell, and the cell is only refreshed.
	/// </summary>
	void HandleVehicleChangedEvent(Vehicle vehicle) {
		DispatchMain(() =>
		{
			if (vehicle.Proximity == Proximity.Close) {
				AddVehicle(vehicle);
			}
			UpdateCellForVehicle(vehicle);
		});
	}

	/// <summary>
	/// Removing a handler that was never attached does nothing for a C# event, so
	/// StartObservingVehicle can call this on a car it has never seen.
	/// </summary>
	void StopObservingVehicle(Vehicle vehicle) {
		vehicle.NameEvent -= HandleVehicleChangedEvent;
		vehicle.FirmwareVersionEvent -= HandleVehicleChangedEvent;
		vehicle.ConnectionStateEvent -= HandleVehicleChangedEvent;
		vehicle.BatteryStateEvent -= HandleVehicleChangedEvent;
		vehicle.RSSIEvent -= HandleVehicleChangedEvent;
		vehicle.ProximityEvent -= HandleVehicleChangedEvent;
	}

	void StartObservingVehicle(Vehicle vehicle) {
		// A car is reported again on each sighting, so its handlers are removed before they are added.
		StopObservingVehicle(vehicle);
		vehicle.NameEvent += HandleVehicleChangedEvent;
		vehicle.FirmwareVersionEvent += HandleVehicleChangedEvent;
		vehicle.ConnectionStateEvent += HandleVehicleChangedEvent;
		vehicle.BatteryStateEvent += HandleVehicleChangedEvent;
		vehicle.RSSIEvent += HandleVehicleChangedEvent;
		vehicle.ProximityEvent += HandleVehicleChangedEvent;
	}
	#endregion

	#region UI Handlers

	/// <summary>
	/// Does nothing for a car without a cell. The bool test on element is Unity's check, which is
	/// false once the GameObject has been destroyed. The background is green only when Connected
	/// and black for every other state.
	/// </summary>
	void UpdateCellForVehicle(Vehicle vehicle) {
		ulong vehicleId = vehicle.UuId;
		GameObject element = null;
		if (CellsByVehicleId.ContainsKey(vehicleId)) {
			element = CellsByVehicleId[vehicleId];
			if (element) {
				vehicle_cell cell = element.GetComponent<vehicle_cell>();
				cell.setIdentifier(vehicleId, vehicle.Model);
				cell.setRSSI(vehicle.RSSI);
				cell.setName(vehicle.Name);
				cell.setStatus(vehicle.FirmwareVersion, string.Empty);
				if (vehicle.ConnectionState == ConnectionState.Connected) {
					cell.setBackgroundColor(Color.green);
				} else {
					cell.setBackgroundColor(Color.black);
				}
			}
		}
	}

	/// <summary>
	/// The instance-id key is written in AddCellForVehicle. A cell that was not registered there
	/// throws KeyNotFoundException on this lookup.
	/// </summary>
	public void HandleCellTapped(GameObject cellElement) {
		ulong vehicleUuid = VehicleIdsByCell[cellElement.GetInstanceID()];

		DAS.Info("CarPoolBehaviour", "Cell Tapped! vehicleId = " + vehicleUuid.ToString());
		swapVehicleCell(cellElement);
	}

	/// <summary>
	/// A car that is Connecting is left alone. Otherwise the opposite state is requested, and the
	/// cell is refreshed on the main thread when the request completes, whatever its status.
	/// </summary>
	void ToggleConnectionState(Vehicle vehicle) {
		switch (vehicle.ConnectionState) {
		case ConnectionState.Connecting:
			break;
		case ConnectionState.Disconnected:
			vehicle.SetDesiredConnectionState(DesiredConnectionState.Connected, (OperationStatus status) => {
				DispatchMain(() => UpdateCellForVehicle(vehicle));
			});
			break;
		case ConnectionState.Connected:
			vehicle.SetDesiredConnectionState(DesiredConnectionState.Disconnected, (OperationStatus status) => {
				DispatchMain(() => UpdateCellForVehicle(vehicle));
			});
			break;
		}
	}

	/// <summary>
	/// Which list holds the car decides the direction of the move. For example, a car in
	/// PoolVehicles moves to AvailableVehicles, and its cell moves from _poolGrid to
	/// _availableGrid. A car in neither list is left where it is.
	/// </summary>
	private void swapVehicleCell(GameObject cellElement) {
		ulong vehicleUuid = VehicleIdsByCell[cellElement.GetInstanceID()];
		Vehicle vehicle = VehiclesById[vehicleUuid];
		if (PoolVehicles.Contains(vehicle)) {
			AvailableVehicles.Add(vehicle);
			PoolVehicles.Remove(vehicle);

			SwapParentGridForVehicle(vehicle, _poolGrid, _availableGrid);
		} else if (AvailableVehicles.Contains(vehicle)) {
			PoolVehicles.Add(vehicle);
			AvailableVehicles.Remove(vehicle);

			SwapParentGridForVehicle(vehicle, _availableGrid, _poolGrid);
		}
	}

	void SwapParentGridForVehicle(Vehicle vehicle, UIGrid oldParent, UIGrid newParent) {
		ulong vehicleUuid = vehicle.UuId;
		GameObject element = CellsByVehicleId[vehicleUuid];
		// Only the transform parent changes, so the cell keeps its entries in both maps.
		// MarkParentAsChanged tells NGUI widgets under the cell that their parent changed. Both
		// grids then reposition: the old one closes the gap and the new one places the cell.
		element.transform.parent = newParent.gameObject.transform;
		NGUITools.MarkParentAsChanged(element.gameObject);

		oldParent.Reposition();
		newParent.Reposition();
	}

	/// <summary>
	/// The CellsByVehicleId guard makes this run once per id. The grid is chosen by whether the id
	/// was in the saved filter.
	/// </summary>
	void AddVehicle(Vehicle vehicle) {
		ulong vehicleId = vehicle.UuId;
		if (!CellsByVehicleId.ContainsKey(vehicleId)) {
			DAS.Info("CarPoolBehaviour", "Add new vehicle cell");

			VehiclesById[vehicleId] = vehicle;

			if (InitialPoolVehicleIds.Contains(vehicleId)) {
				PoolVehicles.Add(vehicle);
				AddCellForVehicle(vehicle, _poolGrid);
			} else {
				AvailableVehicles.Add(vehicle);
				AddCellForVehicle(vehicle, _availableGrid);
			}

			UpdateCellForVehicle(vehicle);

			_availableGrid.Reposition();
			_poolGrid.Reposition();
		}
	}

	void AddCellForVehicle(Vehicle vehicle, UIGrid grid) {
		ulong vehicleId = vehicle.UuId;

		GameObject element = NGUITools.AddChild(grid.gameObject, _vehicleCell);
		// The map entries and the tap handler are only created when AddChild returns an object.
		if (null != element) {
			DAS.Info("CarPoolBehaviour", "Added cell: " + element);
			element.transform.parent = grid.gameObject.transform;

			CellsByVehicleId[vehicleId] = element;
			VehicleIdsByCell[element.GetInstanceID()] = vehicleId;
			UIEventListener.Get(element).onClick += HandleCellTapped;
		}
	}
	#endregion

	/// <summary>
	/// The pool ids become the filter list, the filter is switched on, and the same ids become
	/// VehiclePool.FilterIds before the pool is cleared. selected is a lazy query, so both uses
	/// enumerate PoolVehicles, which does not change between them.
	/// </summary>
	void SaveCarPool() {
		DAS.Info("CarPoolBehaviour", "SaveCarPool");
		IEnumerable<ulong> selected = PoolVehicles.Select(vehicle => vehicle.UuId);
		VehicleServices.SetFilter(selected.ToList());
		VehicleServices.SetFilterEnabled(true);

		VehiclePool.FilterIds = new HashSet<ulong>(selected);
		VehiclePool.Clear();
	}

	public virtual void OnBackButtonPressed() {
		PopScene();
	}
}
