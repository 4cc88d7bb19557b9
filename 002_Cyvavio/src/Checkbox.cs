/*
 * Tracks an on/off state shown by a checkbox sprite. Setup sets the state and sprite without
 * raising OnToggled. A click runs Toggle, which flips the state, updates the sprite and then
 * notifies listeners.
 */
using UnityEngine;
using System;

public class Checkbox : MonoBehaviour {
	
	public UIButton CheckboxButton;
	public UISprite CheckboxSprite;
	public bool toggled;
	public event Action<bool> OnToggled;
	

	
	void Awake()
	{
		CheckboxButton = gameObject.GetComponent<UIButton>();
		toggled = false;
		// Bound by method name, so Toggle must keep its name.
		CheckboxButton.onClick.Add(new EventDelegate(this, "Toggle"));
	}

	
	public void Setup(bool isOn)
	{
		toggled = isOn;
		
		if(isOn)
		{
			CheckboxSprite.spriteName = "UI_checkbox-button-selected";
		}
		else
		{
			CheckboxSprite.spriteName = "UI_checkbox-button-unselected";	
		}
	}
	
	public void Toggle()
	{
		toggled = !toggled;
		
		DAS.Info("SETTINGS", "Toggled: " + toggled);
		
		if(toggled)
		{
			CheckboxSprite.spriteName = "UI_checkbox-button-selected";
		}
		else
		{
			CheckboxSprite.spriteName = "UI_checkbox-button-unselected";	
		}
		
		if(OnToggled != null)
		{
			OnToggled(toggled);
		}
	}
}
