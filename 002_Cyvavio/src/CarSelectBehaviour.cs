/*
 * Drives the vehicle picker before a game. It shows discovered cars and sets the start button's
 * label and enabled state for the selected car. On tap it opens an app store link, runs a firmware
 * update, or pushes the next scene with a connect request. LastSelectedVehicle is observed while
 * the scene is shown, and each state change or scroll reruns UpdateUI. A lobby failure
 * unsubscribes the lobby handlers, removes all lobbies and pops to the home or start scene,
 * depending on the failure reason.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Cyvavio;
using Cyvavio.Bridge;
using Cyvavio.UI;
using Cyvavio.Models;


public class CarSelectBehaviour : BaseVehicleSelectBehaviour
{
	public UIButton StartButton;
	public UIButton BackButton;
	public UILabel PageTitle;
	public UILabel StartButtonLabel;

	protected Vehicle ConnectionRequestedVehicle;

	#region Scene Transition Delegates

	protected override void WillTransitionIn()
	{
		base.WillTransitionIn();
		// The button stays disabled until UpdateUI runs, which is dispatched from DidTransitionIn.
		StartButton.isEnabled = false;

		StartObservingVehicle(LastSelectedVehicle);
	}

	protected override void DidTransitionIn()
	{
		base.DidTransitionIn();
		// NGUI EventDelegate resolves these methods by name on this object, so renaming PopScene
		// or OnStartTapped breaks the button hookups.
		BackButton.onClick.Add(new EventDelegate(this, "PopScene"));
		StartButton.onClick.Add(new EventDelegate(this, "OnStartTapped"));

		PageTitle.text = "SELECT [FF0000]VEHICLE[-]";
		BackButtonLabel.text = "BACK";

		GameServiceDataReceiver.OnLobbyFailedEvent += ReceiveLobbyFailedEvent;

		DispatchMain(() => { UpdateUI(); });
	}

	protected override void WillTransitionOut()
	{
		base.WillTransitionOut();

		GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;

		StopObservingVehicle(LastSelectedVehicle);
	}
	
	protected override void PopScene(string sceneName = null, Bundle bundle = null) {
		DAS.Event("NavigationStack.Button", "CarSelect.Back");
		// Before popping, the host is told to go back to the game-selection state.
		GameServiceDataSender.SetHostState(HostPreGameLobbyState.HostPreGameLobbyStateGameSelection);
		base.PopScene(sceneName);
	}
	#endregion

	/// <summary>
	/// The item index maps straight into DiscoveredVehicles. The cast requires every cell in this
	/// scroll view to be a CarSelectVehicleCell.
	/// </summary>
	protected override void HandleCellNeedsSetupEvent(ScrollView vehicleScrollView, int itemIndex, ReusableScrollViewItem item) {
		((CarSelectVehicleCell)item).Vehicle = DiscoveredVehicles[itemIndex];
	}
	
	protected override void HandleDidScrollToCellEvent(ScrollView scrollView, int itemIndex, ReusableScrollViewItem item) {
	    base.HandleDidScrollToCellEvent(scrollView, itemIndex, item);
        UpdateUI();
	}

	protected override void OnVehicleStateChanged(Vehicle vehicle)
	{
		DispatchMain(() => { UpdateUI(); });
	}

	/// <summary>
	/// Returns early when nothing is selected. A Corax model needs unlocking unless the local
	/// profile has it unlocked. The checks then run in order: an OverDrive car gives DOWNLOAD,
	/// firmware that needs a newer app gives UPDATE, and incompatible firmware gives UPDATE for a
	/// firmware flash. Anything else gives LOCKED or SELECT. Each branch clears the other need
	/// flags before calling DrawUpdate.
	/// </summary>
	void UpdateUI()
	{
		if (LastSelectedVehicle == null) { return; }

		DAS.Debug("CarSelect.UpdateUI.LastSelectedVehicle.ModelId", "ModelId = " + LastSelectedVehicle.ModelId);
		if (LastSelectedVehicle.ModelId == VehiclePool.MODEL_ID_CORAX)
		{
			var profile = ProfileServiceDataReceiver.GetLocalProfile();

			if (profile.CoraxUnlocked)
			{
				BaseVehicleCell.NeedsCoraxUnlock = false;
			}
			else
			{
				BaseVehicleCell.NeedsCoraxUnlock = true;
			}
		}
		else
		{
			BaseVehicleCell.NeedsCoraxUnlock = false;
		}

		if (LastSelectedVehicle.IsOverDriveVehicle()) {
			StartButtonLabel.text = "DOWNLOAD";
			BaseVehicleCell.NeedsOverDriveApp = true;
			BaseVehicleCell.NeedsAppUpdate = false;
			BaseVehicleCell.NeedsFirmwareUpdate = false;
			BaseVehicleCell.DrawUpdate();
		} else if (LastSelectedVehicle.FirmwareRequiresAppUpdate()) {
			StartButtonLabel.text = "UPDATE";
			BaseVehicleCell.NeedsOverDriveApp = false;
			BaseVehicleCell.NeedsAppUpdate = true;
			BaseVehicleCell.NeedsFirmwareUpdate = false;
			BaseVehicleCell.DrawUpdate();
		} else if (!LastSelectedVehicle.IsCompatibleWithCurrentFirmware()) {
			StartButtonLabel.text = "UPDATE";
			BaseVehicleCell.NeedsOverDriveApp = false;
			BaseVehicleCell.NeedsFirmwareUpdate = true;
			BaseVehicleCell.NeedsAppUpdate = false;
			BaseVehicleCell.DrawUpdate();
		} else {
			if (BaseVehicleCell.NeedsCoraxUnlock)
			{
				StartButtonLabel.text = "LOCKED";
			}
			else
			{
				StartButtonLabel.text = "SELECT";
			}
			
			BaseVehicleCell.NeedsOverDriveApp = false;
			BaseVehicleCell.NeedsFirmwareUpdate = false;
			BaseVehicleCell.NeedsAppUpdate = false;
			BaseVehicleCell.DrawUpdate();
		}

		// The button is disabled when the car is not Disconnected, has the Low battery bit set,
		// needs an app update, or is a locked Corax with no firmware update pending. For example,
		// a locked Corax with incompatible firmware keeps the button enabled so it can be updated.
		// The same car on current firmware shows LOCKED and is disabled.
		if (LastSelectedVehicle.ConnectionState != ConnectionState.Disconnected ||
		    ((LastSelectedVehicle.BatteryState & BatteryState.Low) == BatteryState.Low) ||
		    (LastSelectedVehicle.FirmwareRequiresAppUpdate()) ||
		    (BaseVehicleCell.NeedsCoraxUnlock && !BaseVehicleCell.NeedsFirmwareUpdate))
		{
			StartButton.isEnabled = false;
		}
		else {
            StartButton.isEnabled = true;
		}

		DAS.Debug("CarSelect.StartButton.isEnabled", StartButton.isEnabled + "| LastSelectedVehicle.connState: " + LastSelectedVehicle.ConnectionState);
	}

	/// <summary>
	/// Uses the same order of checks as UpdateUI, so the action matches the label shown. {1:X} logs
	/// the firmware version in hex.
	/// </summary>
	public void OnStartTapped()
	{
		DAS.Event("NavigationStack.Button", "CarSelect.Connect");
		if (LastSelectedVehicle.IsOverDriveVehicle()) {
			DAS.Event("CarSelect.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", ApplicationServices.GetAppVersion(), LastSelectedVehicle.FirmwareVersion));
			ApplicationServices.OpenOverDriveAppStoreLink();
		} else if (LastSelectedVehicle.FirmwareRequiresAppUpdate()) {	// If Firmware requires an app update
			DAS.Event("CarSelect.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", ApplicationServices.GetAppVersion(), LastSelectedVehicle.FirmwareVersion));
			ApplicationServices.OpenAppStoreLink();
		} else if (!LastSelectedVehicle.IsCompatibleWithCurrentFirmware()) {
			// Whatever status the update ends with, the popup is hidden two seconds later. The UI
			// is then refreshed and the back button, disabled by UpdateFirmware, is enabled again.
			UpdateFirmware((FirmwareUpdateStatus status) => {
				StartCoroutine(DelayAlertDialog());
			});
		} else {
			StartGame();	
		}
	}

	IEnumerator DelayAlertDialog()
	{
		yield return new WaitForSeconds(2.0f);

		OTAPopup.SetActive(false);
		UpdateUI();
		BackButton.isEnabled = true;
		DeviceBackButtonIgnore = false;
	}

	public void StartGame()
	{
		// Back is disabled before the checks. A null lobby sends the player to the home scene
		// instead.
		BackButton.isEnabled = false;

		GameLobbyData lobby = GameServiceDataReceiver.CurrentLobbyData;
		if (null == lobby) {
			DAS.Info("CarSelectBehaviour", "Lobby is null, only happens if host disconnected the player at the exact time that the player selects the vehicle");
			PopScene(Navigator.GetCurrent().Home());
			return;
		}

		if (LastSelectedVehicle == null) {
			return;
		}
		DAS.Info("CarSelectBehaviour.StartGame", string.Format("VehicleConnectRequest: {0:X}", LastSelectedVehicle.UuId));
		if (0 == LastSelectedVehicle.UuId) {
			return;
		}

		// The request is stored on the navigator for the next scene, which is pushed right after.
		VehicleConnectRequest request = new VehicleConnectRequest(lobby.GameId, LastSelectedVehicle.UuId);
		Navigator.GetCurrent().ConnectRequest = request;

		PushScene(Navigator.GetCurrent().Next());
	}

	/// <summary>
	/// Acts only once the local player is Connected. It then pushes the lobby scene and
	/// unsubscribes itself on the main thread. CurrentLobbyData must not be null here.
	/// </summary>
	void ReceiveLobbyUpdate() {
		DAS.Info("CarSelectBehaviour", GameServiceDataReceiver.CurrentLobbyData.ToString());
		GameLobbyData lobby = GameServiceDataReceiver.CurrentLobbyData;
		if (lobby.LocalPlayer.ConnectionState == ConnectionState.Connected) {
			DispatchMain(() => {
				PushScene("PreGameLobbyScene");
				GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
			});
		}
	}

	void ReceiveLobbyFailedEvent() {
		DAS.Info("CarSelectBehaviour", "Received Lobby Failed Event");
		GameLobbyData lobby = GameServiceDataReceiver.CurrentLobbyData;
		// GameFailed is the default when no lobby data exists. GameFailed returns to the home
		// scene, and any other reason returns to the start scene.
		GameLobbyFailedReason failureType = GameLobbyFailedReason.GameLobbyFailedReasonGameFailed;
		if (null != lobby) {
			failureType = lobby.FailedReason;
		}
		
		// Both lobby handlers are removed first, so no further lobby event reaches this scene
		// during the pop.
		GameServiceDataReceiver.OnGameLobbyDataUpdated -= ReceiveLobbyUpdate;
		GameServiceDataReceiver.OnLobbyFailedEvent -= ReceiveLobbyFailedEvent;

		DispatchMain(() => {
			GameServiceDataReceiver.RemoveAllLobbies();
			if (failureType == GameLobbyFailedReason.GameLobbyFailedReasonGameFailed) {
				PopScene(Navigator.GetCurrent().Home());
			} else {
				PopScene(Navigator.GetCurrent().Start());
			}
		});
	}

	/// <summary>
	/// Both buttons are disabled for the update. DelayAlertDialog enables the back button again,
	/// and UpdateUI decides the start button.
	/// </summary>
	protected override void UpdateFirmware(Action<FirmwareUpdateStatus> completion) {
		BackButton.isEnabled = false;
		StartButton.isEnabled = false;
		base.UpdateFirmware(completion);
	}
}
