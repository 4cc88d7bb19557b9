    /*
     * Runs a vehicle-selection screen. On entering, it hooks scroll-view and vehicle-pool events,
     * fills the list from the pool, and scrolls to a remembered vehicle. On leaving, it unhooks
     * those same events and records the centred vehicle for the current scene. The scroll view
     * reads its item count and cell contents from DiscoveredVehicles, so every index it reports
     * points into that list. Scrolling to a cell moves vehicle observation from the previous car
     * to the new one, and those vehicle events refresh the stored cell. Firmware updates run on
     * the selected vehicle, and progress and completion are passed back through DispatchMain
     * before they touch UI.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Cyvavio;
    using Cyvavio.Models;
    using Cyvavio.UI;

    public class BaseVehicleSelectBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Maps a scene name to the UuId of the vehicle last centred there. Because it is static,
        /// it outlives the behaviour: DidTransitionOut writes it and WillTransitionIn reads it, and
        /// an id of 0 counts as no selection.
        /// </summary>
        public static Dictionary<string, ulong> SelectedVehiclesByScene = new Dictionary<string, ulong>();

        #region Inspector Bound Variables

        public UnityEngine.GameObject OTAPopup;
        public UIProgressBar OTAProgressBar;
        public UILabel OTALabel;
        public UnityEngine.GameObject TurnOnCarAlert;
        public ScrollView ScrollView;
        public UILabel BackButtonLabel;
        public UIButton ScrollViewButtonRight;
        public UIButton ScrollViewButtonLeft;
        public Interstitial Interstitial;

        #endregion

        /// <summary>
        /// Cell most recently scrolled to, which HandleVehicleUpdateEvent refreshes. It stays null
        /// until the first DidScrollToItemEvent.
        /// </summary>
        protected BaseVehicleCell BaseVehicleCell;
        /// <summary>
        /// Backing list for the scroll view. It is loaded from the pool on entry and appended to
        /// when the pool reports an Appeared vehicle.
        /// </summary>
        protected List<Vehicle> DiscoveredVehicles;
        /// <summary>
        /// Centred vehicle, the only one whose events are observed. It is saved per scene on exit
        /// and is the target of UpdateFirmware.
        /// </summary>
        protected Vehicle LastSelectedVehicle;

        public UIButton StoreLinkButton;

        protected override void WillTransitionIn()
        {
            var camera = UnityEngine.Camera.main;
            camera.GetComponent<UICamera>().MultiTouchProcessing = UICamera.MultiTouchProcessingMode.ProcessFirst;

            BackButtonLabel.text = Localization.Get("carSelect.topBar.leftButton").ToUpper();

            StoreLinkButton.onClick.Add(new EventDelegate(LinkToCyvavioStoreTapped));
            if (ScrollViewButtonLeft != null)
            {
                ScrollViewButtonLeft.onClick.Add(new EventDelegate(ScrollViewButtonLeftTapped));
            }

            if (ScrollViewButtonRight != null)
            {
                ScrollViewButtonRight.onClick.Add(new EventDelegate(ScrollViewButtonRightTapped));
            }

            ScrollView.ItemNeedsSetupEvent += HandleCellNeedsSetupEvent;
            ScrollView.DidScrollToItemEvent += HandleDidScrollToCellEvent;
            ScrollView.NumberOfItemsEvent += HandleNumberOfItemsEvent;
            VehiclePool.ContentsChangedEvent += HandlePoolContentsChanged;
            // The snapshot is taken after subscribing to ContentsChangedEvent, so a vehicle
            // appearing in between is still reported. The Contains check in
            // HandlePoolContentsChanged keeps it from being listed twice.
            DiscoveredVehicles = VehiclePool.VehicleList();
            var selectedVehicleIndex = -1;
            ulong lastSelectedVehicleId = 0;
            var lobbyData = GameServiceDataReceiver.CurrentLobbyData;
            if (lobbyData != null && lobbyData.LastAIVehicleUUID != 0)
            {
                // this is this case only after coming from ai overlay, we want to show the carselect with the current car selected:
                // careful! we clear the lastAITargetID here, because since it is set and the carselect fires the didTransitionOut event,
                // we don't want to revert to this car for this scene.                
                lastSelectedVehicleId = lobbyData.LastAIVehicleUUID;
                // FindIndex yields -1 when that car is not yet in the pool, which leaves the list
                // unscrolled. For example, with cars [A, B, C] and a stored id matching B, the
                // index is 1.
                selectedVehicleIndex = DiscoveredVehicles.FindIndex(vehicle => vehicle.UuId == lastSelectedVehicleId);
                lobbyData.LastAIVehicleUUID = 0;
            }
            else if (SelectedVehiclesByScene.TryGetValue(UnityEngine.Application.loadedLevelName, out lastSelectedVehicleId) &&
                     lastSelectedVehicleId > 0)
            {
                // The `> 0` test above skips a stored id of 0, so a scene without a remembered car
                // falls through with index -1.
                selectedVehicleIndex = DiscoveredVehicles.FindIndex(vehicle => vehicle.UuId == lastSelectedVehicleId);
            }

            if (selectedVehicleIndex >= 0)
            {
                // The scroll runs in the reload callback, after the cells exist, so the target
                // index is valid for the reloaded data.
                ScrollView.ReloadData(_ => { ScrollView.ScrollToItemAtIndex(selectedVehicleIndex, false); });
            }
            else
            {
                ScrollView.ReloadData(null);
            }

            UpdateScrollViewButtonsState();
            VehiclePool.StartDiscoveringVehicles();
            // Started by name, so the coroutine can also be stopped by that same name.
            StartCoroutine("TurnOnCarsDialogCheck");
        }

        private IEnumerator TurnOnCarsDialogCheck()
        {
            yield return new UnityEngine.WaitForSeconds(1f);
            // Checked one second after entry so discovery has time to report cars.
            // HandlePoolContentsChanged hides the alert again once any vehicle appears.
            if (DiscoveredVehicles.Count == 0)
            {
                TurnOnCarAlert.SetActive(true);
            }
        }

        protected override void WillTransitionOut()
        {
            // Mirrors the subscriptions made in WillTransitionIn and those on the centred car, so
            // no handler fires after leaving and none doubles up on the next entry.
            VehiclePool.StopDiscoveringVehicles();
            ScrollView.ItemNeedsSetupEvent -= HandleCellNeedsSetupEvent;
            ScrollView.DidScrollToItemEvent -= HandleDidScrollToCellEvent;
            ScrollView.NumberOfItemsEvent -= HandleNumberOfItemsEvent;
            VehiclePool.ContentsChangedEvent -= HandlePoolContentsChanged;
            // The centred car's handlers were added in StartObservingVehicle. StopObservingVehicle
            // does nothing when no car was ever centred.
            StopObservingVehicle(LastSelectedVehicle);
        }

        protected override void DidTransitionOut()
        {
            // clear out physical controller state if we are exiting carselect
            DAS.SetGlobal("$phys", null);

            // If this scene is still on the navigation stack, the user can come back to it, so the
            // choice is kept. For example, pushing a race scene keeps car B for carselect, while
            // popping carselect itself forgets it.
            if (NavigationStack.SharedInstance.Contains(UnityEngine.Application.loadedLevelName))
            {
                // save the vehicle of this scene
                if (LastSelectedVehicle == null)
                {
                    SelectedVehiclesByScene.Remove(UnityEngine.Application.loadedLevelName);
                }
                else
                {
                    SelectedVehiclesByScene[UnityEngine.Application.loadedLevelName] = LastSelectedVehicle.UuId;
                }
            }
            else
            {
                // left carselect context, reset stored vehicle to nothing
                SelectedVehiclesByScene.Remove(UnityEngine.Application.loadedLevelName);
            }
        }

        /// <summary>
        /// Only Appeared updates are acted on. The list change, reload and button refresh are
        /// queued through DispatchMain rather than done in the event callback.
        /// </summary>
        protected virtual void HandlePoolContentsChanged(UpdateType updateType, Vehicle vehicle)
        {
            if (updateType == UpdateType.Appeared && !DiscoveredVehicles.Contains(vehicle))
            {
                DispatchMain(() =>
                {
                    DiscoveredVehicles.Add(vehicle);
                    ScrollView.ReloadData(null);
                    UpdateScrollViewButtonsState();
                    TurnOnCarAlert.SetActive(false);

                });
            }
        }

        protected virtual uint HandleNumberOfItemsEvent(ScrollView scrollView)
        {
            // Read by the scroll view on each reload, so it must match DiscoveredVehicles.Count at
            // that moment.
            return (uint)DiscoveredVehicles.Count;
        }

        protected virtual void HandleCellNeedsSetupEvent(ScrollView vehicleScrollView, int itemIndex, ReusableScrollViewItem item)
        {
            var cell = (BaseVehicleCell)item;
            // Assumes itemIndex is within DiscoveredVehicles, which holds because the item count
            // comes from that same list.
            cell.Vehicle = DiscoveredVehicles[itemIndex];
        }

        protected virtual void HandleDidScrollToCellEvent(ScrollView scrollView, int cellIndex, ReusableScrollViewItem item)
        {
            // Buttons depend on SelectedItemIndex, so they are updated on every scroll, not only
            // on button taps.
            UpdateScrollViewButtonsState();
            // The old car is unhooked before the new one is hooked, so its battery or connection
            // events cannot refresh the newly centred cell.
            StopObservingVehicle(LastSelectedVehicle);
            LastSelectedVehicle = DiscoveredVehicles[cellIndex];
            StartObservingVehicle(LastSelectedVehicle);
            // Stored so that later vehicle events refresh the cell showing the observed car.
            BaseVehicleCell = (BaseVehicleCell)item;
        }

        public virtual void OnBackButtonPressed()
        {
            AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);
            PopScene(null, null);
        }

        protected virtual void ScrollViewButtonLeftTapped()
        {
            // No bounds check is made here. The left button is hidden at index 0 by
            // UpdateScrollViewButtonsState, and the right button is likewise hidden at the last
            // index.
            ScrollView.ScrollToItemAtIndex(ScrollView.SelectedItemIndex - 1, true);
        }

        protected virtual void ScrollViewButtonRightTapped()
        {
            ScrollView.ScrollToItemAtIndex(ScrollView.SelectedItemIndex + 1, true);
        }

        private void LinkToCyvavioStoreTapped()
        {
            UnityEngine.Application.OpenURL("http://store.example/drive-starter-kit");
        }

        private void UpdateScrollViewButtonsState()
        {
            if (ScrollViewButtonLeft != null)
            {
                ScrollViewButtonLeft.gameObject.SetActive(ScrollView.SelectedItemIndex > 0);
            }
            if (ScrollViewButtonRight != null)
            {
                // With 3 cars, index 0 shows only right, 1 shows both and 2 shows only left. With
                // an empty list, Count - 1 is -1, so right is hidden.
                ScrollViewButtonRight.gameObject.SetActive(ScrollView.SelectedItemIndex < DiscoveredVehicles.Count - 1);
            }
        }



        /// <summary>
        /// Requires LastSelectedVehicle to be non-null. It opens the OTA popup at 0 progress and
        /// sets DeviceBackButtonIgnore before starting the update.
        /// </summary>
        protected virtual void UpdateFirmware(Action<FirmwareUpdateStatus> completion = null)
        {
            // set up progress bar
            OTALabel.text = "UPDATING...";
            OTAProgressBar.value = 0f;
            OTAPopup.SetActive(true);
            DeviceBackButtonIgnore = true;
            LastSelectedVehicle.UpdateFirmware(0, progress =>
            {
                DAS.Debug("CarSelect.UpdateFirmware.Progress", "" + progress);
                // Progress arrives through the vehicle callback, and the bar is written only
                // inside DispatchMain, the same way the completion is handled.
                DispatchMain(() => { OTAProgressBar.value = progress; });
            },
                status => DispatchMain(() => OnUpdateFirmwareCompleted(status, completion))
            );
        }

        /// <summary>
        /// Maps the final status to label text. A status not listed in the switch leaves the label
        /// at "UPDATING...". The caller's completion runs afterwards for every status.
        /// </summary>
        private void OnUpdateFirmwareCompleted(FirmwareUpdateStatus status, Action<FirmwareUpdateStatus> completion = null)
        {
            DAS.Info("CarSelectBehaviour.UpdateFirmware.Complete", "" + status);
            switch (status)
            {
                case FirmwareUpdateStatus.Success:
                    OTALabel.text = "UPDATE SUCCESS";
                    break;
                case FirmwareUpdateStatus.ErrorTimeout:
                case FirmwareUpdateStatus.ErrorDisconnect:
                    OTALabel.text = "UPDATE ERROR, TRY AGAIN";
                    break;
                case FirmwareUpdateStatus.ErrorBootloaderVersion:
                    OTALabel.text = "UPDATE ERROR, CONTACT SUPPORT";
                    break;
            }

            if (completion != null)
            {
                completion(status);
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling this twice for the same car does
        /// not attach it twice. ConnectionStateEvent drives both the OTA hook and the cell refresh.
        /// </summary>
        protected virtual void StartObservingVehicle(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                //observe the vehicle for OTA
                vehicle.ConnectionStateEvent -= OnVehicleStateChanged;
                vehicle.FirmwareVersionEvent -= OnVehicleStateChanged;

                //observe for refresh
                vehicle.ItemBaysEvent -= HandleVehicleUpdateEvent;
                vehicle.BatteryStateEvent -= HandleVehicleUpdateEvent;
                vehicle.ConnectionStateEvent -= HandleVehicleUpdateEvent;
                vehicle.UpgradesCategoriesEvent -= HandleVehicleUpdateEvent;

                //observe the vehicle for OTA
                vehicle.ConnectionStateEvent += OnVehicleStateChanged;
                vehicle.FirmwareVersionEvent += OnVehicleStateChanged;

                //observe for refresh
                vehicle.ItemBaysEvent += HandleVehicleUpdateEvent;
                vehicle.BatteryStateEvent += HandleVehicleUpdateEvent;
                vehicle.ConnectionStateEvent += HandleVehicleUpdateEvent;
                vehicle.UpgradesCategoriesEvent += HandleVehicleUpdateEvent;
            }
        }

        protected virtual void StopObservingVehicle(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                //stop observing the vehicle for OTA
                vehicle.ConnectionStateEvent -= OnVehicleStateChanged;
                vehicle.FirmwareVersionEvent -= OnVehicleStateChanged;

                //stop observing vor refresh
                vehicle.ItemBaysEvent -= HandleVehicleUpdateEvent;
                vehicle.BatteryStateEvent -= HandleVehicleUpdateEvent;
                vehicle.ConnectionStateEvent -= HandleVehicleUpdateEvent;
                vehicle.UpgradesCategoriesEvent -= HandleVehicleUpdateEvent;
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called on connection or firmware-version changes of the
        /// centred car.
        /// </summary>
        protected virtual void OnVehicleStateChanged(Vehicle vehicle)
        {
        }

        protected virtual void HandleVehicleUpdateEvent(Vehicle vehicle)
        {
            // Refreshes the cell stored by HandleDidScrollToCellEvent, using the vehicle that
            // raised the event.
            BaseVehicleCell.UpdateWithVehicle(vehicle);
        }
    }
