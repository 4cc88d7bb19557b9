/*
 * Shows the commander against the AI-chosen car, then moves on to the pre-game lobby.
 * OnBundleAvailable reads the commander id, the car id and the preferred-car flag from the bundle.
 * DidTransitionIn uses them to play the commander's emotion event, pick the torso and car-side
 * sprites by name and fill in the labels. A coroutine then pushes PreGameLobbyScene after
 * TRANSITION_DELAY seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvavio.Models;

public class CommanderCarSelectAnimationBehaviour : Cyvavio.BaseBehaviour
{
/// <summary>
/// Seconds waited before the lobby scene is pushed.
/// </summary>
private static readonly float TRANSITION_DELAY = 4.5f;

	public UILabel CommanderNameLabel;
	public UI2DSprite CommanderSprite;
	public UILabel VehicleNameLabel;
	public UI2DSprite VehicleSprite;
	
	uint CommanderId;
	ulong AiSelectedVehicle;
	bool PreferredVehicleUsed;

	/// <summary>
	/// The override is empty, so the base WillTransitionIn does not run.
	/// </summary>
	protected override void WillTransitionIn()
	{
	}

	protected override void OnBundleAvailable(Bundle b)
	{
		if(b == null){
			return;
		}

		// Casting a null nullable throws InvalidOperationException, so the bundle must carry all
		// three keys.
		uint? commanderIdResult = b.GetUnsignedInt(CommanderDetailBehaviour.COMMANDER_ID_KEY);

		this.CommanderId = (uint)commanderIdResult;

		ulong? aiSelectedVehicleResult = b.GetUnsignedInt64(AiConnectingBehaviour.VEHICLE_UUID_KEY);

		this.AiSelectedVehicle = (ulong)aiSelectedVehicleResult;


		bool? preferredCarUsedResult = b.GetBool(AiConnectingBehaviour.PREFERRED_VEHICLE_FOUND_KEY);

		this.PreferredVehicleUsed = (bool)preferredCarUsedResult;

	}

	protected override void DidTransitionIn()
	{

		// update Commander's emotion state
		if(PreferredVehicleUsed) {
			AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterJoinsWithPreferredCar, CommanderId);
		} else {
			AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterJoinsWithOtherCar, CommanderId);
		}

		CommanderType commanderType = CommanderType.GetCommanderType(CommanderId);
		Vehicle vehicle = Vehicle.VehicleForUuId(AiSelectedVehicle);

		// set correct outfit for commander
		Sprite[] commanderTorsos = Resources.LoadAll<Sprite>("Textures/CommanderTorsos");

		// Sprite names are copied out so Array.IndexOf can find the torso. A name with no match
		// gives -1, and indexing with -1 throws IndexOutOfRangeException.
		string[] commanderTorsoNames = new string[commanderTorsos.Length];
		for(int i = 0; i < commanderTorsoNames.Length; i++) {
			commanderTorsoNames[i] = commanderTorsos[i].name;
		}
		CommanderSprite.sprite2D = commanderTorsos[System.Array.IndexOf(commanderTorsoNames, commanderType.GetImageTorso())];

		CommanderSprite.MakePixelPerfect();
		CommanderSprite.transform.localScale = new Vector3(2.25f, 2.25f);


		// set correct vehicle in side-profile
		SetVehicleSprite(vehicle.Image + "-side");

		// set info on VS Slides
		CommanderNameLabel.text = Localization.Get(commanderType.Name);
		VehicleNameLabel.text = vehicle.Name.ToUpper();

		// The coroutine is started by name, so it can also be stopped by name.
		StartCoroutine("WaitAndTransition");
	}

	private IEnumerator WaitAndTransition()
	{
		yield return new WaitForSeconds(TRANSITION_DELAY);
		PushScene("PreGameLobbyScene");
	}

	public void SetVehicleSprite(string name){

		// The same name lookup as the torso: a car name missing from Textures/CarSides makes
		// IndexOf return -1, and the indexing throws.
		Sprite[] carImages = Resources.LoadAll<Sprite>("Textures/CarSides");
		
		string[] carNames = new string[carImages.Length];
		for(int i = 0; i < carNames.Length; i++) {
			carNames[i] = carImages[i].name;
		}
		VehicleSprite.alpha = 1f;
		VehicleSprite.sprite2D = carImages[System.Array.IndexOf(carNames, name)];
	}

}
