using UnityEngine;
using System.Collections.Generic;
using Cyvavio.UI;
using Cyvavio;
using Cyvavio.Models;

/// <summary>
/// Developer screen with one button per commander type and per emotion. Clicking either plays the
/// current emotion for the current commander.
/// </summary>
public class DevCommanderAudioBehaviour : BaseBehaviour {
	public GameObject _logButtonBar;
	public UIGrid CommanderGrid;
	public UIGrid EmotionsGrid;

	public UIButton _deleteButton;
	public UILabel _deleteLabel;

	public DevButton Button;

	private ECharacterEmotionEvent CharacterEmotion;
	private CommanderType Commander;

	protected override void WillTransitionIn() {
		DAS.Info("DevCommanderAudioBehaviour", "dev commander audio screen started");

		base.WillTransitionIn();
		Commander = null;
		// CEE_Max means no emotion has been chosen yet. Playback waits for both choices.
		CharacterEmotion = ECharacterEmotionEvent.CEE_Max;


		Dictionary<uint, CommanderType> commanderTypes = CommanderType.GetCommanderTypes();
		foreach (KeyValuePair<uint, CommanderType> pair in commanderTypes ) {
			DAS.Info("DevCommanderAudioBehaviour", "commander " + pair.Key + " " + pair.Value.Name);

			GameObject buttonObject = NGUITools.AddChild(CommanderGrid.gameObject, Button.gameObject);
			buttonObject.transform.parent = CommanderGrid.gameObject.transform;
			DevButton b = buttonObject.GetComponent<DevButton>();
			b.SetUp(pair.Value, pair.Value.Name);
			b.OnClickedEvent += (obj) => { this.HandleOnCommanderClickedEvent(obj); };
		}

		foreach (ECharacterEmotionEvent emotion in System.Enum.GetValues (typeof(ECharacterEmotionEvent)) )
		{
			// Only emotions with a value below CEE_Max get a button.
			if (emotion < ECharacterEmotionEvent.CEE_Max){
				DAS.Info("DevCommanderAudioBehaviour", "event " + emotion.ToString());

				GameObject buttonObject = NGUITools.AddChild(EmotionsGrid.gameObject, Button.gameObject);
				buttonObject.transform.parent = EmotionsGrid.gameObject.transform;
				DevButton b = buttonObject.GetComponent<DevButton>();
				b.SetUp(emotion, emotion.ToString());
				b.OnClickedEvent += (obj) => { this.HandleOnEmotionClickedEvent(obj); };
			}
		}

		// Clearing first keeps repeated entries from stacking handlers. This button acts as the
		// play button.
		_deleteButton.onClick.Clear();
		_deleteButton.onClick.Add(new EventDelegate(this, "OnPlayButtonPressed"));

		this.DeviceBackButtonIgnore = false;

		DAS.Info("GameLogBehaviour", "dev commander audio screen finished initializing");
	}

	/// <summary>
	///  delegate event handler for clicks on the light orange buttons for the commanders
	/// </summary>
	private void HandleOnCommanderClickedEvent(object obj) {
		if (obj == null) { return; }

		this.Commander = (CommanderType)obj;
		
		DAS.Info("GameLogBehaviour", "got a click on commander " + Commander.Name);
		
		OnPlayButtonPressed();
	}

	private void HandleOnEmotionClickedEvent(object obj) {
		if (obj == null) { return; }
		
		// The boxed emotion is unboxed as int, which relies on the enum's underlying type being
		// int.
		this.CharacterEmotion = (ECharacterEmotionEvent)((int)obj);
		
		DAS.Info("GameLogBehaviour", "got a click on commander " + CharacterEmotion.ToString());
		
		OnPlayButtonPressed();
	}

	/// <summary>
	/// plays the selected emotion for the selected commander
	/// </summary>
	public void OnPlayButtonPressed() {
		// A click alone only stores its choice. Nothing plays until a commander and an emotion have
		// been picked.
		if (Commander != null && CharacterEmotion != ECharacterEmotionEvent.CEE_Max) {
			DAS.Info("GameLogBehaviour", "playing " + CharacterEmotion.ToString() + " " + Commander.Name);
			AudioController.PlayCommanderEmotionEvent(CharacterEmotion, Commander.CommanderId);
		}
	}

	/// <summary>
	/// leaves this screen
	/// </summary>
	public virtual void OnBackButtonPressed() {
		PopScene();
	}
}
