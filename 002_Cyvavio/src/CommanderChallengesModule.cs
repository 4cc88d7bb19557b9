/*
 * Shows one commander's portrait, three star challenges with their reward values, and how many
 * stars have been earned. Both Setup methods look up the commander by id and run the same steps:
 * wire or hide the close button, load the head sprite, then fill the challenge labels and the star
 * display. Closing just deactivates this object.
 */
using UnityEngine;

public class CommanderChallengesModule : MonoBehaviour {
	
	public UI2DSprite HeadshotSprite;
	public UILabel Challenge1Label;
	public UILabel ValueLabel1;
	public UILabel Challenge2Label;
	public UILabel ValueLabel2;
	
	public UILabel Challenge3Label;
	public UILabel ValueLabel3;
	public UIButton CloseButton;
	public CommanderStarsModule StarsModule;
	public BoxCollider BackgroundCollider;
	
	public bool hideCloseButton = false;
	
	public void Setup(CommanderStarData data)
	{
		CommanderType commander = CommanderType.GetCommanderType(data.CommanderId);	
		
		// Repeated Setup calls keep one close handler, since EventDelegate.Add skips an equal one.
		SetCloseButton();
		SetSprite(commander.GetImageHead());
		SetStarData(data.StarType, commander);
	}
	
	public void SetupDetail(CommanderGameData data)
	{
		CommanderType commander = CommanderType.GetCommanderType(data.Id);
		
		SetCloseButton();
		SetSprite(commander.GetImageHead());
		SetStarData(data.StarType, commander);
	}
	
	public void SetScrollable(bool scrollable)
	{
		// The collider is on only when the module is not scrollable.
		BackgroundCollider.enabled = !scrollable;	
	}
	
	private void CloseButtonPressed()
	{
		gameObject.SetActive(false);
	}
	
	private void SetSprite(string name)
	{
		// Loads every sprite under Textures/CommanderHeads on each call and picks the one whose
		// name matches. A name not found makes IndexOf return -1, which throws an
		// IndexOutOfRangeException.
		Sprite[] headshotSprites = Resources.LoadAll<Sprite>("Textures/CommanderHeads");
		//Create a string array that holds all of the names of the sprites in the above headshotSprites - so we can make use of the IndexOf method.
		string[] spriteNamesArray = new string[headshotSprites.Length]; 
		for(int i = 0; i < spriteNamesArray.Length; i++)
		{
		    spriteNamesArray[i] = headshotSprites[i].name;
		}
		
		HeadshotSprite.sprite2D = headshotSprites[System.Array.IndexOf(spriteNamesArray,name)];
		// Resizes the widget to the chosen sprite's native pixel size.
		HeadshotSprite.MakePixelPerfect();
	}
	
	private void SetStarData(ECommanderStarType starType, CommanderType commanderType)
	{
		Challenge1Label.text = GetLocalizedDescription(ECommanderStarType.eCST_1, commanderType);
		ValueLabel1.text = commanderType.GetRewardValue(ECommanderStarType.eCST_1).ToString();
		
		Challenge2Label.text = GetLocalizedDescription(ECommanderStarType.eCST_2, commanderType);
		ValueLabel2.text = commanderType.GetRewardValue(ECommanderStarType.eCST_2).ToString();
		
		Challenge3Label.text = GetLocalizedDescription(ECommanderStarType.eCST_3, commanderType);
		ValueLabel3.text = commanderType.GetRewardValue(ECommanderStarType.eCST_3).ToString();
		
		// eCST_1 deactivates Stars[1] and Stars[2], eCST_2 deactivates only Stars[2], and eCST_3
		// deactivates neither. StarsModule then gets the type and the commander's challenge count.
		// Any other value leaves the stars as they are.
		switch(starType)
		{
			case ECommanderStarType.eCST_1:
				StarsModule.Stars[1].gameObject.SetActive(false);
				StarsModule.Stars[2].gameObject.SetActive(false);
				StarsModule.Setup(ECommanderStarType.eCST_1, commanderType.NumStarChallenges);
				break;
			case ECommanderStarType.eCST_2:
				StarsModule.Stars[2].gameObject.SetActive(false);
				StarsModule.Setup(ECommanderStarType.eCST_2, commanderType.NumStarChallenges);
				break;
			case ECommanderStarType.eCST_3:
				StarsModule.Setup(ECommanderStarType.eCST_3, commanderType.NumStarChallenges);
				break;
			default:
				break;
		}
		
	}
	
	private void SetCloseButton()
	{
		// With hideCloseButton set, the button is deactivated and gets no handler; the field is
		// read on every Setup.
		if(hideCloseButton)
		{
			CloseButton.gameObject.SetActive(false);
		}
		else
		{
			EventDelegate.Add(CloseButton.onClick, new EventDelegate(this, "CloseButtonPressed"));
		}
	}
	
	private string GetLocalizedDescription(ECommanderStarType starType, CommanderType commander)
	{	
		string loc = commander.GetStarDescription(starType);
		return Localization.Get(loc);
	}
	
}
