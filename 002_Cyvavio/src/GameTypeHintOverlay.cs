/*
 * Shows a commander's prompt to switch to their preferred game type or score threshold. Either
 * Setup method fills the labels and the sprite and plays the commander's emotion sound. It also
 * stores the target game type id and the index of the commander's target value among that type's
 * score options. The left button only closes the overlay. The right button saves that pair to
 * PlayerPrefs, sends it to the game service and closes.
 */
using UnityEngine;

public class GameTypeHintOverlay : MonoBehaviour {
	
	public UILabel TitleLabel;
	public UILabel HintLabelTop;
	public UILabel HintLabelBottom;
	public UILabel LeftButtonTopLabel;
	public UILabel LeftButtonBottomLabel;
	public UILabel RightButtonTopLabel;
	public UILabel RightButtonBottomLabel;
	public UILabel ModeSwitchDetailLabel;
	public UIButton LeftButton;
	public UIButton RightButton;
	public UI2DSprite CommanderTorsoSprite;

	private uint newGameTypeId;
	private int newThresholdIndex;
	
	private void OnEnable()
	{
		// OnEnable runs each time the overlay is shown; EventDelegate.Add keeps one handler per button.
		EventDelegate.Add(LeftButton.onClick, new EventDelegate(this,"LeftButtonPressed"));
		EventDelegate.Add(RightButton.onClick, new EventDelegate(this,"RightButtonPressed"));
	}


	/// <summary>
	/// Setups the update threshold.
	/// New Threshold, but keep same game type
	/// </summary>
	/// <param name='commander'>
	/// Commander.
	/// </param>
	/// <param name='currentThreshold'>
	/// Current threshold.
	/// </param>
	public void SetupUpdateThreshold(CommanderType commander, uint currentThreshold, GameType currentType)
	{
		// The target type comes from the commander's preference. currentType and currentThreshold
		// only fill the left button.
		GameType type = GameType.GetGameType(commander.PreferenceGameDefinitionId);
		// The detail label belongs only to the game type switch layout.
		ModeSwitchDetailLabel.enabled = false;
		
		SetSprite(commander.GetImageTorso());
		
		TitleLabel.text = "RAISE THE [FF0000]STAKES!";
		
		HintLabelTop.text = "Want to make things real?";
		// The threshold text is lower-cased in this sentence but kept as is on the button.
		HintLabelBottom.text = string.Format("We'll need to {0} to {1} {2}.", type.Name, commander.PreferenceValueToReach, GetThresholdTypeText(type).ToLower());
		
		RightButtonTopLabel.text = type.Name + " TO";
		RightButtonBottomLabel.text = commander.PreferenceValueToReach + " " + GetThresholdTypeText(type);
		
		LeftButtonTopLabel.text = currentType.Name.ToUpper() + " TO";
		LeftButtonBottomLabel.text = currentThreshold + " " + GetThresholdTypeText(currentType);
		
		this.newGameTypeId = commander.PreferenceGameDefinitionId;
		// The index, not the value, is stored, and RightButtonPressed saves and sends this index.
		this.newThresholdIndex = GetThresholdIndex(type, commander.PreferenceValueToReach);
        // Both layouts play the same emotion event for this commander.
        AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterCantEarnStars, commander.CommanderId);
	}

	/// <summary>
	/// Setups the type of the update game.
	/// New Game Type, score threshold should be defaulted
	/// </summary>
	/// <param name='commander'>
	/// Commander.
	/// </param>
	/// <param name='currentThreshold'>
	/// Current threshold.
	/// </param>
	public void SetupUpdateGameType (CommanderType commander, uint currentThreshold, GameType currentType)
	{
		GameType type = GameType.GetGameType(commander.PreferenceGameDefinitionId);
		
		SetSprite(commander.GetImageTorso());
		
		TitleLabel.text = "LET'S [FF0000]" + type.Name.ToUpper() + "!";
		
		HintLabelTop.text = GetTauntTypeText(currentType) + " is for rookies.";
		HintLabelBottom.text = string.Format("Switch to {0} mode if you think you can earn my stars", type.Name);

        // Shown only in this layout; SetupUpdateThreshold hides it again.
        ModeSwitchDetailLabel.enabled = true;
		ModeSwitchDetailLabel.text = string.Format("First to {0} {1}", commander.PreferenceValueToReach, GetThresholdTypeText(type).ToLower());
		
		RightButtonTopLabel.text = "SWITCH TO";
		RightButtonBottomLabel.text = type.Name.ToUpper();
		
		LeftButtonTopLabel.text = "STAY WITH";
		LeftButtonBottomLabel.text = currentType.Name.ToUpper();
		
		this.newGameTypeId = commander.PreferenceGameDefinitionId;
		this.newThresholdIndex = GetThresholdIndex(type, commander.PreferenceValueToReach);
        AudioController.PlayCommanderEmotionEvent(ECharacterEmotionEvent.CEE_CharacterCantEarnStars, commander.CommanderId);
	}
	
	//Gets the text used to describe the general number when thresholds not available
	private string GetTauntTypeText(GameType type)
	{
		// Types other than race and battle fall through and return an empty string.
		string typeText = string.Empty;
		switch(type.GameTypeId)
		{
		case GameType.GAME_DEFINITION_ID_RACE:
			typeText = "Racing";
			break;
		case GameType.GAME_DEFINITION_ID_BATTLE:
			typeText = "Battling";
			break;
		}
		return typeText;
	}
	
	//Gets the text used to describe the threshold type (ex: Laps or Points)
	private string GetThresholdTypeText(GameType type)
	{
		// The same fall-through applies here: other types give empty text, which the labels use
		// both as is and lower-cased.
		string typeText = string.Empty;
		switch(type.GameTypeId)
		{
		case GameType.GAME_DEFINITION_ID_RACE:
			typeText = "Laps";
			break;
		case GameType.GAME_DEFINITION_ID_BATTLE:
			typeText = "Points";
			break;
		}
		return typeText;
	}
	
	/// <summary>
	/// Handlers for the right and left buttons
	/// </summary>
	private void LeftButtonPressed()
	{
		DAS.Event("NavigationStack.AlertView.Button", "PreGameLobby.GameTypePopup.Cancel");
		// Cancel keeps the current game type; nothing is saved or sent.
		gameObject.SetActive(false);
	}
	
	private void RightButtonPressed()
	{
		DAS.Event("NavigationStack.AlertView.Button", "PreGameLobby.GameTypePopup.Confirm");
		
		GameType type = GameType.GetGameType(newGameTypeId);
		
		if(type != null)
		{
			// Stays 0 when the index is outside the options list. This value is used only for the
			// analytics event.
			uint threshold = 0;
			
			if(type.ScoreOptions != null && newThresholdIndex >= 0 && newThresholdIndex < type.ScoreOptions.Count)
			{
				threshold = type.ScoreOptions[newThresholdIndex];
			}
			
			DAS.Event("NavigationStack.LobbyFlow.GameTypeSelected", string.Format("{0} to {1}", type.Name, threshold));
		}
		
		// The same id and index are kept in PlayerPrefs and sent to the game service.
		PlayerPrefs.SetInt("GameTypeId", (int)this.newGameTypeId);
		PlayerPrefs.SetInt("ScoreValueIndex", this.newThresholdIndex);
		PlayerPrefs.Save();
		
		GameServiceDataSender.SendSelectGameType(this.newGameTypeId, this.newThresholdIndex);
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Returns the index of the last option equal to threshold, or 0 when none matches. Example:
	/// with options 3, 5, 10, a threshold of 5 gives 1, and a threshold of 7 gives 0, the first
	/// option.
	/// </summary>
	private int GetThresholdIndex(GameType type, int threshold)
	{
		System.Collections.Generic.List<uint> options = type.ScoreOptions;
		int thresholdIndex = 0;
		
		for (int i = 0; i < options.Count; i++)
		{
			if (options[i] == threshold)
			{
				thresholdIndex = i;
			}
		}
		
		return thresholdIndex;
	}

	/// <summary>
	/// Sets the sprite.
	/// </summary>
	/// <param name='name'>
	/// Name.
	/// </param>
	public void SetSprite(string name)
	{
		// Loads every torso sprite and assigns the one whose asset name equals name.
		Sprite[] avatarSpriteArray =  Resources.LoadAll<Sprite>("Textures/CommanderTorsos");
		string[] names = new string[avatarSpriteArray.Length];
		
		for(int i =0; i < names.Length; i++)
		{
			names[i] = avatarSpriteArray[i].name;
		}
		CommanderTorsoSprite.sprite2D = avatarSpriteArray[System.Array.IndexOf(names,  name)];
	}
}
