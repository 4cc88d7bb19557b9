using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvavio.UI;
using Cyvavio.Models;
using Cyvavio.Bridge;
using Cyvavio;

/// <summary>
/// Shows one commander with its favourite weapon and a vehicle scroller. Index 0 of
/// DiscoveredVehicles is always a fake vehicle of the commander's preferred model, and
/// FavoriteVehicleCells holds one cell per entry in the same order.
/// </summary>
public class CommanderDetailBehaviour : BaseBehaviour {
	// Scene keys
	public static readonly string COMMANDER_ID_KEY = "CommanderId";
	public static readonly string COMMANDER_OBJECT_KEY = "CommanderKey";
	public static readonly string RETURNED_FROM_PREGAME_LOBBY = "ReturnFromPregameLobby";

	// The scale should be uniform for the CommanderModule on this screen.
	// The scales used here should not match anything anywhere else in the game.  So if the module is used in another scene with different requirements
	// scaling should be handled inside the CommanderModule code.

	private bool ReturnedFromPreGameLobby = false;
	/// <summary>
	/// Matches the select screen's size for its centred module: (1 - 0 × 0.15) × 1.3 = 1.3.
	/// </summary>
	private static readonly float SCALE_CONSTANT = 1.3f;

	// Module components
	public CommanderModule CommanderModuleView;
	public UILabel PageTitle;
	public UIButton BackButton;
	public UILabel BackLabel;
	public UILabel Description;
	public UILabel GameModeEarnStarsLabel;
	public UIButton ChallengeButton;
	public UILabel ChallengeButtonLabel;
	public UILabel CommanderInfoLabel;
	public CommandersFavoriteWeaponModule FavoriteWeaponsModule;
	public UIButton StarsButton;
	public UIButton PressedStateButton;
	public GameObject StarsOverlay;
	public UIScrollView FavoriteVehicleScrollView;
	public UIGrid FavoriteVehicleGrid;
	public UICenterOnChild FavoriteVehicleCenterOnChild;
	public CommandersFavoriteVehicleCell FavoriteVehicleCell;
	public UILabel VehicleContainerTitle;
	public UILabel VehicleName;

	// OTA popup
	public GameObject OTAPopup;
	public UIProgressBar OTAProgressBar;
	public UILabel OTALabel;

	// vehicles
	private List<Vehicle> DiscoveredVehicles;
	private List<CommandersFavoriteVehicleCell> FavoriteVehicleCells;

	// Data
	private CommanderGameData Commander;
	private CommanderType CurrentCommanderType;

	// Left and right arrows
	public UIButton LeftArrowButton;
	public UIButton RightArrowButton;

	// Corax unavailable dialog
	public GameObject CoraxUnavailableAlertModule;
	public UIButton CoraxUnavailableAlertModuleOkButton;

	protected override void WillTransitionIn() {
	}

	/// <summary>
	/// Fires whenever the scroller settles on a cell, so the arrows, labels and button follow the
	/// centred vehicle.
	/// </summary>
	private void HandleOnCenteredEvent(Transform t) {
		int currentIndex = GetCurrentIndex();
		UpdateFavoriteVehicleUI(currentIndex);
	}

	protected override void WillTransitionOut() {
		base.WillTransitionOut();
		// Vehicle Scroller updates
		VehiclePool.StopDiscoveringVehicles();
	}

	protected override void OnBundleAvailable(Bundle b) {
		// The bundle must carry a CommanderGameData under this key, or Commander.Id below throws.
		Commander = (CommanderGameData)b.GetObject(COMMANDER_OBJECT_KEY);
		CurrentCommanderType = CommanderType.GetCommanderType(Commander.Id);

		// Setup the commander module
		this.CommanderModuleView.Setup(Commander);
		// Setup the scale
		float scale = Mathf.Max(0, SCALE_CONSTANT);
		Vector3 v = new Vector3(scale, scale);
		this.CommanderModuleView.SetScale(v);

		// Setup label text
		string commanderStyle = Localization.Get(CurrentCommanderType.Style);
		this.CommanderInfoLabel.text = "LEVEL " + CurrentCommanderType.VehicleLevel + " " + commanderStyle.ToUpper();
		this.BackLabel.text = "BACK";

		// Returned from pregame lobby?
		bool? showChallenges = b.GetBool(RETURNED_FROM_PREGAME_LOBBY);
		// Only an explicit true switches the labels to REMOVE and ACCEPT. A missing or false value
		// keeps BACK and the default challenge label.
		if (showChallenges.HasValue) {
			this.ReturnedFromPreGameLobby = showChallenges.Value;
			if (ReturnedFromPreGameLobby) {
				this.BackLabel.text = "REMOVE";
				this.ChallengeButtonLabel.text = "ACCEPT";
			}
		}
	}



	protected override void DidTransitionIn() {
		// Back button
		this.BackButton.onClick.Add(new EventDelegate(this, "PopScene"));

		// Challenge Button
		this.ChallengeButton.onClick.Add(new EventDelegate(this, "OnChallengeButtonPressed"));

		// Stars button
		this.StarsButton.onClick.Add(new EventDelegate(this, "OnStarsButtonPressed"));

		// Corax Unavailable Dialog Ok Button
		this.CoraxUnavailableAlertModuleOkButton.onClick.Add(new EventDelegate(this, "OnCoraxUnavailableOkButtonPressed"));

		// Left Arrow Button
		this.LeftArrowButton.onClick.Add(new EventDelegate(this, "OnLeftArrowButtonPressed"));

		// Right Arrow Button
		this.RightArrowButton.onClick.Add(new EventDelegate(this, "OnRightArrowButtonPressed"));

		this.PageTitle.text = Localization.Get(CurrentCommanderType.Name);
		this.Description.text = Localization.Get(CurrentCommanderType.Description);

		// Update Earn Stars section when viewing a commander from the pregame lobby
		// If you are viewing the commander in its preferred mode or as a free roam, chases or cozmo sparring commander don't show the Earn Stars section
		uint gameModeId = GameServiceDataReceiver.CurrentLobbyData.GameDefinitionId;
		// The tutorial and practice game definitions hide the Stars button and also suppress the Earn
		// Stars label below.
		if( gameModeId == GameType.GAME_DEFINITION_ID_TUTORIAL || gameModeId == GameType.GAME_DEFINITION_ID_PRACTICE ) {
			// Corax and Vector can't unlock stars, so hide the Stars button and allow animation to play
			this.StarsButton.gameObject.SetActive(false);
			this.PressedStateButton.enabled = false;
		}
		// The hint is shown only when the lobby's game definition is neither the commander's
		// preferred one nor tutorial or practice.
		if( gameModeId == CurrentCommanderType.PreferenceGameDefinitionId || gameModeId == GameType.GAME_DEFINITION_ID_TUTORIAL || gameModeId == GameType.GAME_DEFINITION_ID_PRACTICE ) {
			this.GameModeEarnStarsLabel.gameObject.SetActive(false);
		} else {
			this.GameModeEarnStarsLabel.gameObject.SetActive(true);
			this.GameModeEarnStarsLabel.text = "To earn stars, challenge " + Localization.Get(CurrentCommanderType.Name) + " to a " + GameType.GetGameType(CurrentCommanderType.PreferenceGameDefinitionId).Name + ".";
		}
		
		// Setup Preference Item
		this.SetPreferenceItem();

		// Setup Vehicle scroller
		DiscoveredVehicles = VehiclePool.VehicleList();
		FavoriteVehicleCells = new List<CommandersFavoriteVehicleCell>();
		// Must run before the loop so the fake preferred vehicle gets the first cell. This keeps
		// cell indices equal to DiscoveredVehicles indices.
		this.AddPreferredVehicle();
		foreach (var v in DiscoveredVehicles) {
			GameObject newVehicleCell = NGUITools.AddChild(FavoriteVehicleGrid.gameObject, FavoriteVehicleCell.gameObject);
			CommandersFavoriteVehicleCell vehicleCell = newVehicleCell.GetComponent<CommandersFavoriteVehicleCell>();
			vehicleCell.Vehicle = v;
			FavoriteVehicleCells.Add(vehicleCell);
		}
		FavoriteVehicleGrid.Reposition();
		FavoriteVehicleCenterOnChild.Recenter();
		// The insert above makes Count at least 1, so this always runs.
		if (DiscoveredVehicles.Count > 0) {
			UpdateFavoriteVehicleUI(0);
		}

		// Subscribed after the cells exist and removed again in DidTransitionOut. Discovery itself
		// stops in WillTransitionOut.
		FavoriteVehicleCenterOnChild.OnCenteredEvent += HandleOnCenteredEvent;

		// Vehicle Scroller updates
		VehiclePool.ContentsChangedEvent += HandlePoolContentsChanged;
		VehiclePool.StartDiscoveringVehicles();
	}

	protected override void DidTransitionOut() {
		FavoriteVehicleCenterOnChild.OnCenteredEvent -= HandleOnCenteredEvent;
		VehiclePool.ContentsChangedEvent -= HandlePoolContentsChanged;
	}

	//
	// This works in reverse of the normal OnBackPressed() so if the current scene is the specified next scene in the navigator instead of popping the scenes
	// it will just push the spcified previous scene manually.  Kind of an ugly work around hack but allows for custom backwards navigation if we need.
	//
	protected override void PopScene(string sceneName = null, Bundle bundle = null) {
		DAS.Event("NavigationStack.Button", "CommanderDetail.Back");
		// Every back press also fires the deselected emotion for this commander.
		AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterDeselected, Commander.Id);
		Bundle b = new Bundle();
		b.PutUnsignedInt(CommanderSelectBehaviour.COMMANDER_SELECT_PREVIOUSLY_SELECTED_COMMANDER_ID_KEY, Commander.Id);
		// If the previous scene is on the stack, pop back to it. Otherwise push it as a new scene.
		// Both paths pass the commander id so the select screen re-centres on it.
		if (NavigationStack.SharedInstance.Contains(Navigator.GetCurrent().Previous())) {
			base.PopScene(sceneName, b);
		} else {
			this.PushScene(Navigator.GetCurrent().Previous(), b);
		}
	}
		
	private void AddPreferredVehicle() {
		// A helper to add a fake vehicle instance to the Vehicle list so that we add in the first preferred favorite vehicle
		var vehicle = Vehicle.CreateFakeVehicleForType(CurrentCommanderType.PreferenceVehicleId);
		// Inserting at 0 means the first cell always shows the preferred model, labelled "Favorite
		// Vehicle".
		DiscoveredVehicles.Insert(0, vehicle);
	}

	private void OnStarsButtonPressed() {
		DAS.Event("NavigationStack.Button", "CommanderDetail.Stars");
		StarsOverlay.SetActive(true);
		CommanderChallengesModule starsOverlayChallenges = StarsOverlay.GetComponent<CommanderChallengesModule>();
		starsOverlayChallenges.SetupDetail(Commander);
	}

	private void OnChallengeButtonPressed() {
		DAS.Event("NavigationStack.Button", string.Format("CommanderDetail.Challenge.{0}", CurrentCommanderType.Name));
		int currentIndex = GetCurrentIndex();
		Vehicle currentVehicle = DiscoveredVehicles[currentIndex];
		bool preferredVehicleFound = false;
		// Set the current vehicle as the next preferrered vehicle
		// If the current vehicle is the preferredVehicle choose another one to be the preferred for this round - priotize a vehicle of the same model
		if (currentIndex == 0) {
			// Index 0 is a fake vehicle and cannot be connected to, so a real disconnected one
			// from index 1 on is used instead. A vehicle of the same model is preferred; failing
			// that, any non-OverDrive vehicle.
			for (int j = 1; j < DiscoveredVehicles.Count; j++) {
				if (DiscoveredVehicles[j].ModelId == currentVehicle.ModelId
				    && DiscoveredVehicles[j].ConnectionState == ConnectionState.Disconnected) {
					currentVehicle = DiscoveredVehicles[j];
					preferredVehicleFound = true;
					break;
				}
			}

			if (!preferredVehicleFound) {
				for (int jj=1; jj<DiscoveredVehicles.Count; jj++) {
					if (DiscoveredVehicles[jj].ConnectionState == ConnectionState.Disconnected
					    && !DiscoveredVehicles[jj].IsOverDriveVehicle()) {
						currentVehicle = DiscoveredVehicles[jj];
						break;
					}
				}
			}
		}
		// Also true when the player scrolled to a real vehicle of the preferred model by hand.
		if (currentVehicle.ModelId == CurrentCommanderType.PreferenceVehicleId) {
			preferredVehicleFound = true;
		}

		// Only the first matching branch runs. An OverDrive vehicle is only logged, and a Corax
		// with outdated firmware is updated before the level lock is checked.
		if (currentVehicle.IsOverDriveVehicle()) {
			DAS.Event("CommanderDetail.OverDriveApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", ApplicationServices.GetAppVersion(), currentVehicle.FirmwareVersion));
		}
		else if (currentVehicle.FirmwareRequiresAppUpdate()) {
			DAS.Event("CommanderDetail.UpdateApp", string.Format("AppVersion: {0} VehicleVersion: {1:X}", ApplicationServices.GetAppVersion(), currentVehicle.FirmwareVersion));
			ApplicationServices.OpenAppStoreLink();
		}
		else if (!currentVehicle.IsCompatibleWithCurrentFirmware()) {
			// The completion runs for every status, success or error. It only closes the popup, so
			// the player must press again to challenge.
			UpdateFirmware(currentVehicle, delegate(FirmwareUpdateStatus status) {
				StartCoroutine(DelayAlertDialog());
			});
		}
		else if (currentVehicle.ModelId == VehiclePool.MODEL_ID_CORAX && CurrentCommanderType.VehicleLevel < 5) {
			// Corax is currently locked for commanders below level 5
			DAS.Event("NavigationStack.AlertView", "CommanderDetail.CoraxUnavailablePopup.Show");
			this.CoraxUnavailableAlertModule.SetActive(true);
		}
		else {
			SelectVehicle(currentVehicle, preferredVehicleFound);
		}
	}
		
	private void UpdateFirmware(Vehicle currentVehicle, System.Action<FirmwareUpdateStatus> completion) {
		if (currentVehicle.IsOverDriveVehicle()) {
			return;
		}
		// disable the back button while we do firmware update
		this.BackButton.isEnabled = false;
		this.OTALabel.text = "UPDATING...";
		this.OTAProgressBar.value = 0.0f;
		this.OTAPopup.SetActive(true);
		this.DeviceBackButtonIgnore = true;

		// Both callbacks change NGUI state only through DispatchMain.
		currentVehicle.UpdateFirmware(0, delegate(float progress) { // update callback
			DAS.Debug("CarSelect.UpdateFirmware.Progress", "" + progress);
			DispatchMain(() => {
				this.OTAProgressBar.value = progress;
			});
		}, delegate(FirmwareUpdateStatus status) { // complete callback
			DispatchMain(() => {
				OnUpdateFirmwareCompleted(status, completion);
			});
		});
	}

	private void OnUpdateFirmwareCompleted(FirmwareUpdateStatus status, System.Action<FirmwareUpdateStatus> completion = null) {
		DAS.Info("CarSelectBehaviour.UpdateFirmware.Complete", "" + status);
		// Any status not listed leaves the label at "UPDATING...", but the completion still runs.
		switch (status) {
		case FirmwareUpdateStatus.Success:
			this.OTALabel.text = "UPDATE SUCCESS";
			break;
		case FirmwareUpdateStatus.ErrorTimeout:
		case FirmwareUpdateStatus.ErrorDisconnect:
			this.OTALabel.text = "UPDATE ERROR, TRY AGAIN";
			break;
		case FirmwareUpdateStatus.ErrorBootloaderVersion:
			this.OTALabel.text = "UPDATE ERROR, CONTACT SUPPORT";
			break;
		}
		if (completion != null) {
			completion(status);
		}
	}

	private IEnumerator DelayAlertDialog() {
		// Keeps the result message visible for two seconds before the popup closes.
		yield return new WaitForSeconds(2.0f);

		this.OTAPopup.SetActive(false);
		this.BackButton.isEnabled = true;
		this.DeviceBackButtonIgnore = false;

		// The update may have changed the firmware state, so the button label is recomputed, e.g.
		// from UPDATE to CHALLENGE.
		int index = GetCurrentIndex();
		UpdateFavoriteVehicleUI(index);
	}

	private void SelectVehicle(Vehicle currentVehicle, bool preferredVehicleFound) {
		// The connect request is stored on the navigator before the next scene is pushed. The AI
		// difficulty here is always hard.
		VehicleConnectRequest request = new VehicleConnectRequest(currentVehicle.UuId, AIDifficultyLevel.AI_DIFFICULTY_HARD);
		Navigator.GetCurrent().ConnectRequest = request;

		// Build Selected commander and car to pass into the AI Connecting Behaviour
		Bundle b = new Bundle();
		b.PutUnsignedInt64(AiConnectingBehaviour.VEHICLE_UUID_KEY, currentVehicle.UuId);
		b.PutUnsignedInt(COMMANDER_ID_KEY, CurrentCommanderType.CommanderId);
		b.PutBool(AiConnectingBehaviour.PREFERRED_VEHICLE_FOUND_KEY, preferredVehicleFound);
		b.PutObject(COMMANDER_OBJECT_KEY, Commander);
		PushScene(Navigator.GetCurrent().Next(), b);
	}


	private void SetPreferenceItem() {
		BayItem.Descriptor desc = new BayItem.Descriptor();
		// The cast keeps only the low 8 bits of the item id.
		desc.GameItemId = (byte)CurrentCommanderType.PreferenceItemId;
		desc.EquipState = ItemEquipState.IES_EQUIPPED;
		// Marked equipped and purchased so the preview is shown as an owned, equipped weapon.
		desc.OwnershipState = ItemOwnershipState.IOS_PURCHASED;
		BayItem previewItem = new BayItem(desc);
		FavoriteWeaponsModule.Setup(previewItem);
	}

	private void HandleDragFinished() {
		DAS.Event("NavigationStack.Button", "CommanderDetail.Vehicle.ScrollView.Swipe");
		int currentIndex = GetCurrentIndex();
		// Set button label based on vehicle
		UpdateFavoriteVehicleUI(currentIndex);
	}

	private void UpdateFavoriteVehicleUI(int index) {
		// update state of left and right arrows
		// RightArrowButton increments the vehicle shown to the next in the list of vehciles
		RightArrowButton.gameObject.SetActive(index < DiscoveredVehicles.Count - 1);
		// LeftArrowButton decrements the vehicle shown to the previous in the list of vehciles
		LeftArrowButton.gameObject.SetActive(index > 0);

		// update name label and main button
		if (index >=0 && index < DiscoveredVehicles.Count) {
			Vehicle currentVehicle = DiscoveredVehicles[index];
			VehicleName.text = currentVehicle.Name.ToUpper();

			// Vehicle displayed at favorite location is ALWAYS favorite - otherwise "Selected Vehicle"
			VehicleContainerTitle.text = index == 0 ? "Favorite Vehicle" : "Selected Vehicle";

			UpdateChallengeButtonState(index, currentVehicle);

			// If using CORAX and it is not level 5 then update the status
			if (currentVehicle.ModelId == VehiclePool.MODEL_ID_CORAX && CurrentCommanderType.VehicleLevel < 5) {
				// Relies on FavoriteVehicleCells being index-aligned with DiscoveredVehicles.
				CommandersFavoriteVehicleCell cell = FavoriteVehicleCells[index];
				cell.SetStatusText("[FF0000]CAN'T DRIVE[-]");
			}
		}
	}

	private void UpdateChallengeButtonState(int index, Vehicle vehicle) {
		int currentIndex = GetCurrentIndex();
		if (index != currentIndex) {
			// If the module just updated is not the focused module, there is no need to update the state so return
			return;
		}
		// The fake favourite can only be challenged when at least one real vehicle exists, since a
		// real one is substituted on press. Its label never shows UPDATE.
		if (index == 0) {
			ChallengeButtonLabel.text = (ReturnedFromPreGameLobby) ? "ACCEPT" : "CHALLENGE";
			if (DiscoveredVehicles.Count > 1) {
				ChallengeButton.isEnabled = true;
			}
			else {
				ChallengeButton.isEnabled = false;
			}

		}
		else {
			if (vehicle.IsOverDriveVehicle()) {
				this.ChallengeButton.isEnabled = false;
			}
			else if (vehicle.ConnectionState == ConnectionState.Connected || vehicle.ConnectionState == ConnectionState.Connecting || DiscoveredVehicles.Count <= 1) {
				this.ChallengeButton.isEnabled = false;
			}
			else {
				this.ChallengeButton.isEnabled = true;
			}

			// Update button title based on vehicle attributes
			if (vehicle.IsOverDriveVehicle()) {
				this.ChallengeButtonLabel.text = "CHALLENGE";
			}
			else if (vehicle.FirmwareRequiresAppUpdate()) {
				this.ChallengeButtonLabel.text = "UPDATE";
			}
			else if (!vehicle.IsCompatibleWithCurrentFirmware()) {
				this.ChallengeButtonLabel.text = "UPDATE";
			}
			else {
				this.ChallengeButtonLabel.text = (ReturnedFromPreGameLobby) ? "ACCEPT" : "CHALLENGE";
			}
		}

	}

	private void HandlePoolContentsChanged(UpdateType updateType, Vehicle vehicle) {
		DAS.Info("CommanderDetailBehaviour", "HandlePoolContentsChanged-updateType: " + updateType + "connectionState:" + vehicle.ConnectionState);
		// Prevent duplicates
		if (updateType == UpdateType.Appeared && !DiscoveredVehicles.Contains(vehicle)) {
			// Sometimes the HandlePoolContentsChanged is called on the incorrect thread
			// Dispatch to main and make sure we are not adding a duplicate vehicle, since the AddVehicleToScrollView method of CarSelectBehaviour accepts duplicates
			DispatchMain(delegate {
				// Checked again here, as two events for the same vehicle can both pass the check above
				// before either of these runs.
				if (DiscoveredVehicles.Contains(vehicle)) {
					return;
				}
				AddVehicleToScrollView(vehicle);
				// Count - 1 is the index the vehicle was just appended at.
				UpdateChallengeButtonState(DiscoveredVehicles.Count - 1, vehicle);
			});
		}
		else if (DiscoveredVehicles.Contains(vehicle)) {
			// Sometimes the HandlePoolContentsChanged is called on the incorrect thread - needs to be called on the main thread
			DispatchMain(delegate {
				DAS.Info("CommanderDetailBehaviour", "Pool Contents Changed: " + updateType + " vehicle: " + vehicle.ToString());
				// Update displayed cells
				int index = DiscoveredVehicles.IndexOf(vehicle);
				// Guards against DiscoveredVehicles and FavoriteVehicleCells differing in length.
				if (index >= 0 && index < FavoriteVehicleCells.Count) {
					CommandersFavoriteVehicleCell cell = FavoriteVehicleCells[index];
					cell.UpdateWithVehicle(vehicle);
					UpdateChallengeButtonState(index, vehicle);
				}
			});
		}

	}

	private void AddVehicleToScrollView(Vehicle vehicle) {
		// The vehicle and its cell are appended together so both lists keep the same indices.
		// Reposition runs before Recenter so the new cell is laid out first.
		DiscoveredVehicles.Add(vehicle);
		// Create a new FavoriteVehicleCell and add it to the grid
		GameObject newVehicleCell = NGUITools.AddChild(FavoriteVehicleGrid.gameObject, FavoriteVehicleCell.gameObject);
		CommandersFavoriteVehicleCell vehicleCell = newVehicleCell.GetComponent<CommandersFavoriteVehicleCell>();
		vehicleCell.Vehicle = vehicle;
		FavoriteVehicleCells.Add(vehicleCell);
		FavoriteVehicleGrid.Reposition();
		FavoriteVehicleCenterOnChild.Recenter();
	}

	private int GetCurrentIndex() {
		GameObject centeredObject = FavoriteVehicleCenterOnChild.centeredObject;
		if (centeredObject == null) {
			// Callers must range-check, since -1 means no cell is centred.
			return -1;
		}
		return FavoriteVehicleGrid.GetIndex(centeredObject.transform);
	}

	private void OnCoraxUnavailableOkButtonPressed() {
		DAS.Event("NavigationStack.AlertView.Button", "CommanderDetail.CoraxUnavailablePopup.Ok");
		this.CoraxUnavailableAlertModule.SetActive(false);
		DAS.Event("NavigationStack.AlertView", "CommanderDetail.CoraxUnavailablePopup.Hide");

	}

	private void OnLeftArrowButtonPressed() {
		DAS.Event("NavigationStack.Button", "CommanderDetail.Left");
		int index = GetCurrentIndex();
		int newIndex = index - 1;
		// At either end this does nothing. With nothing centred, left gives -2 and is ignored,
		// while right gives 0 and centres the first cell.
		if ( newIndex >= 0 && newIndex < FavoriteVehicleCells.Count ) {
			var center = FavoriteVehicleCells[newIndex].transform;
			FavoriteVehicleCenterOnChild.CenterOn(center);
		}
	}

	private void OnRightArrowButtonPressed() {
		DAS.Event("NavigationStack.Button", "CommanderDetail.Right");
		int index = GetCurrentIndex();
		int newIndex = index + 1;
		if ( newIndex >= 0 && newIndex < FavoriteVehicleCells.Count ) {
			var center = FavoriteVehicleCells[newIndex].transform;
			FavoriteVehicleCenterOnChild.CenterOn(center);
		}
	}
}
