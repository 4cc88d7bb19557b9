using UnityEngine;
using System.Collections.Generic;
using Cyvavio.UI;
using Cyvavio.Models;
using Cyvavio;


/// <summary>
/// Lists every commander not already picked by a lobby player. Modules shrink with their distance
/// from the centre, and only unlocked commanders open the detail screen.
/// </summary>
public class CommanderSelectBehaviour : BaseBehaviour {
	// Commander Select Screen
	public static readonly string COMMANDER_SELECT_PREVIOUSLY_SELECTED_COMMANDER_ID_KEY = "PreviouslySelectedCommanderIdKey";
	// Constants to determine the speed of scaling change.
	private static readonly float SCALE_DISTANCE_CONSTANT = 0.15f;
	private static readonly float SCALE_CONSTANT = 1.3f;

	// List of commander modules shown in the grid
	private List<CommanderModule> CommandersList;

	public UIScrollView CommanderScrollView;
	public CommanderModule CommanderModulePrefab;
	public UIGrid CommanderGrid;
	public UICenterOnChild GridCenterOnChild;
	private float GridCellWidth;
	private int CurrentIndex;
	public UIButton BackButton;

	// Dialog components for when the selected challenger is locked
	public GameObject CommanderLockedAlertViewModule;
	public UIButton CommanderLockedAlertViewModuleOkButton;

	private uint StartingCommander;

	protected override void WillTransitionIn() {
		// Cached so grid indices and content offsets can be converted by multiplying or dividing
		// by the cell width.
		GridCellWidth = this.CommanderGrid.cellWidth;
		this.CommandersList = new List<CommanderModule>();

		/// Always get lobby data their might have been an OpponentsLeft event setting the game def back to sparring
		/// Always get commander data since we mutate it in the list to have locked & unlocked
		GameServiceDataReceiver.UpdateCommanderGameData(GameServiceDataReceiver.CurrentLobbyData.GameDefinitionId);

		List<CommanderGameData> commanderData = GameServiceDataReceiver.CurrentCommanderData;

		// Get all commanders unlocked ids that are currently not the lobby for this user
		// This is a display only piece of logic, the back end server  will always enforce whether you can chose a challenger that the other player has chosen
		List<uint> currentCommanderIds = new List<uint>();
		foreach (var playerEntry in GameServiceDataReceiver.CurrentLobbyData.GamePlayers) {
			uint? playerCommanderId = PlayerServiceUtils.getCommanderId((byte)playerEntry.Key);

			// Keep in mind the Key will be playerId, the Value will be the selections for that player
			if (playerCommanderId.HasValue) {
				currentCommanderIds.Add(playerCommanderId.Value);
			}
		}

		foreach (CommanderGameData datum in commanderData) {
			// This is a different version of A/B/C filtering because unlocks also apply here
			if (currentCommanderIds.Contains(datum.Id)) {
				continue;
			}

			// Skipped commanders get no module, so CommandersList indices match the grid's child
			// indices used by GetCurrentIndex.
			GameObject newChallenger = NGUITools.AddChild(CommanderGrid.gameObject, CommanderModulePrefab.gameObject);
			CommanderModule module = newChallenger.GetComponent<CommanderModule>();
			module.Setup(datum);

			module.OnCommanderClickedEvent += this.HandleOnCommanderClicked;

			CommandersList.Add(module);
		}
		CommanderGrid.Reposition();
		GridCenterOnChild.Recenter();

		// Both handlers are removed in WillTransitionOut.
		CommanderScrollView.OnDraggingEvent += HandleOnDraggingEvent;
		CommanderScrollView.onDragFinished += HandleDragFinished;
	}

	private void OnBackPressed() {
		DAS.Event("NavigationStack.Button", "CommanderSelect.Back");
		PopScene(null, null);
	}

	protected override void DidTransitionIn() {
		this.BackButton.onClick.Add(new EventDelegate(this, "OnBackPressed"));
		this.CommanderLockedAlertViewModuleOkButton.onClick.Add(new EventDelegate(this, "DismissCommanderLockedPopup"));

		int previousCommanderIndex = CommandersList.FindIndex((CommanderModule c) => {
			return c.Commander.Id == StartingCommander;
		});
		if (CommandersList.Count > 0) {
			// A not-found result (-1) and index 0 both centre the first module.
			if (previousCommanderIndex > 0 && previousCommanderIndex < CommandersList.Count) {
				GridCenterOnChild.CenterOn(CommandersList[previousCommanderIndex].transform);
			} else {
				GridCenterOnChild.CenterOn(CommandersList[0].transform);
			}

			//Make sure to have updated the modules to the initial states
			CurrentIndex = GetCurrentIndex();
			// Index × cell width is the centred cell's coordinate, e.g. index 2 with width 300
			// gives 600.
			UpdateUI(CurrentIndex * GridCellWidth);
			// Set the first module to be the focused module, as the UpdateUI method does not call this method
			CommandersList[CurrentIndex].SetFocused(true);
		}
	}

	protected override void WillTransitionOut() {
		CommanderScrollView.OnDraggingEvent -= HandleOnDraggingEvent;
		CommanderScrollView.onDragFinished -= HandleDragFinished;
		foreach (var v in CommandersList) {
			v.OnCommanderClickedEvent -= this.HandleOnCommanderClicked;
		}
	}

	protected override void OnBundleAvailable(Bundle b) {
		// A null bundle leaves StartingCommander unchanged, which is 0 if it was never set.
		if (b == null) {
			return;
		}

		uint? previousCommanderId = b.GetUnsignedInt(COMMANDER_SELECT_PREVIOUSLY_SELECTED_COMMANDER_ID_KEY);
		if (previousCommanderId.HasValue) {
			StartingCommander = previousCommanderId.Value;
		}
	}
		
	private void HandleOnDraggingEvent(UIScrollView scrollview, Vector3 contentOffset, UIScrollView.DragDirection dragDirection) {
		// The drag offset is used as the centre so modules rescale continuously while dragging.
		UpdateUI(contentOffset.x);
	}

	private void HandleDragFinished() {
		// After the drag, scales snap to the centred cell and that module alone regains focus.
		CurrentIndex = GetCurrentIndex();
		UpdateUI(CurrentIndex * GridCellWidth);
		CommandersList[CurrentIndex].SetFocused(true);
	}
	private CommanderModule GetCurrentCommanderModule() {
		GameObject centeredObject = GridCenterOnChild.centeredObject;
		return centeredObject.GetComponent<CommanderModule>();
	}

	private int GetCurrentIndex() {
		GameObject centeredObject = GridCenterOnChild.centeredObject;
		if (centeredObject == null) {
			return -1;
		}
		return CommanderGrid.GetIndex(centeredObject.transform);
	}

	private void HandleOnCommanderClicked(CommanderGameData commander) {
		CommanderType commType = CommanderType.GetCommanderType(commander.Id);
		DAS.Event("NavigationStack.Button", string.Format("CommanderSelect.Selected.{0}", commType.Name));
		if (commander.Unlocked) {

			AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterSelected, commander.Id);

			Bundle b = new Bundle();
			// CommanderDetailBehaviour reads the commander from this key in OnBundleAvailable.
			b.PutObject(CommanderDetailBehaviour.COMMANDER_OBJECT_KEY, commander);
			this.PushScene(Navigator.GetCurrent().Next(), b);
		} else {
			DAS.Event("NavigationStack.AlertView", "CommanderSelect.CommanderLockedPopup.Show");
			// Locked commanders only show the alert. Nothing is pushed.
			this.CommanderLockedAlertViewModule.SetActive(true);
		}
	}

	private void UpdateUI(float currentCenter) {
		int moduleCount = CommandersList.Count;
		for (int i = 0; i < moduleCount; i++) {
			CommanderModule module = CommandersList[i];
			float cellLocation = i * GridCellWidth; // the center coordinate of a given module
			float distanceFromCenter = Mathf.Abs(cellLocation - currentCenter);
			// Calculate the scale of the current cell, which is a proportion of the distance between the current center and the module's distance
			float scale = 1 - (distanceFromCenter / GridCellWidth) * SCALE_DISTANCE_CONSTANT;
			scale *= SCALE_CONSTANT;
			// Set the scale to a minimum of 0
			scale = Mathf.Max(0, scale);
			Vector3 newScale = new Vector3(scale, scale);
			module.SetScale(newScale);
			module.SetFocused(false);
		}

	}

	void DismissCommanderLockedPopup() {
		DAS.Event("NavigationStack.AlertView", "CommanderSelect.CommanderLockedPopup.Hide");
		this.CommanderLockedAlertViewModule.SetActive(false);
	}

}
