using System;
using UnityEngine;

public class CommanderModule : MonoBehaviour
{
	public CommanderGameData Commander;

	public UI2DSprite CommanderSprite;

	public UI2DSprite LockedSprite;

	public UI2DSprite NameBackground;

	public UILabel NameLabel;

	public UI2DSprite UnfocusedBackSprite;

	public UI2DSprite UnfocusedFrontSprite;

	public UI2DSprite FocusedFrontSprite;

	public UILabel CommanderLevelLabel;

	public CommanderStarsModule StarsModule;

	public UIButton CommanderButton;

	public string Name;

	public event Action<CommanderGameData> OnCommanderClickedEvent;

	/// <summary>
	/// Commander is stored before SetLocked runs because SetFocused later reads Commander.Unlocked
	/// to decide what it may show. Each call adds one more click delegate to the button.
	/// </summary>
	public void Setup(CommanderGameData data)
	{
		// EventDelegate finds the handler by its method name, so renaming OnCommanderClicked
		// breaks the click binding.
		var callback = new EventDelegate(this, "OnCommanderClicked");
		CommanderButton.onClick.Add(callback);
		var commanderType = CommanderType.GetCommanderType(data.Id);
		CommanderLevelLabel.text = "LEVEL " + commanderType.VehicleLevel;
		Commander = data;
		SetName(commanderType.Name);
		SetSprite(commanderType.GetImageFullBody());
		SetLocked(data.Unlocked);
		SetStars(data.StarType, commanderType);
	}

	private void SetName(string name)
	{
		Name = Localization.Get(name);
		NameLabel.text = Name;
	}

	private void SetSprite(string name)
	{
		// Every sprite in the folder is loaded and matched by name. If no name matches, IndexOf
		// returns -1 and indexing sprites throws.
		var sprites = Resources.LoadAll<Sprite>("Textures/CommanderFullBody");
		var spriteNames = new string[sprites.Length];
		for (var i = 0; i < spriteNames.Length; i++)
		{
			DAS.Info("CommanderModule", "texture " + i + " " + sprites[i]);
			spriteNames[i] = sprites[i].name;
		}

		CommanderSprite.sprite2D = sprites[Array.IndexOf(spriteNames, name)];
		CommanderSprite.MakePixelPerfect();
	}

	private void SetLocked(bool unlocked)
	{
		// A locked commander hides the focus art, name, level and stars. The portrait and every
		// button colour state are tinted black, so hovering or pressing does not change it.
		if (!unlocked)
		{
			LockedSprite.gameObject.SetActive(true);
			FocusedFrontSprite.gameObject.SetActive(false);
			NameBackground.gameObject.SetActive(false);
			CommanderLevelLabel.gameObject.SetActive(false);
			StarsModule.gameObject.SetActive(false);
			CommanderSprite.color = Color.black;
			CommanderButton.hover = Color.black;
			CommanderButton.pressed = Color.black;
			CommanderButton.defaultColor = Color.black;
		}
		else
		{
			// The unlocked branch only restores the portrait tint. Which focus elements are
			// visible is left to SetFocused.
			LockedSprite.gameObject.SetActive(false);
			CommanderSprite.color = Color.white;
		}
	}

	public void SetFocused(bool isFocused)
	{
		// Locked commanders keep all focus elements hidden, even when focused.
		if (Commander.Unlocked)
		{
			FocusedFrontSprite.gameObject.SetActive(isFocused);
			NameBackground.gameObject.SetActive(isFocused);
			StarsModule.gameObject.SetActive(isFocused);
			CommanderLevelLabel.gameObject.SetActive(isFocused);
		}
		else
		{
			FocusedFrontSprite.gameObject.SetActive(false);
			NameBackground.gameObject.SetActive(false);
			StarsModule.gameObject.SetActive(false);
			CommanderLevelLabel.gameObject.SetActive(false);
		}
	}

	public void SetScale(Vector3 scale)
	{
		base.transform.localScale = scale;
	}

	private void SetStars(ECommanderStarType starType, CommanderType commanderType)
	{
		StarsModule.Setup(starType, commanderType.NumStarChallenges);
	}

	private void OnCommanderClicked()
	{
		// The event is null when nothing has subscribed, so a click then does nothing.
		if (OnCommanderClickedEvent != null)
		{
			OnCommanderClickedEvent(Commander);
		}
	}
}
