/*
 * Fires onPause once the pause button has been held for half a second, and dims the button while
 * it is held. Update adds up the hold time, and release resets both the time and the alpha.
 */
using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------
public class PauseButtonModule : MonoBehaviour 
{	
	public UIEventTrigger PauseButton;
	public UISprite PauseButtonSprite;
	
	private static readonly float PAUSE_PRESS_THRESHOLD = 0.5f;
	
	public List<EventDelegate> onPause = new List<EventDelegate>();
	
	private bool isPressed = false;
	private bool delegateCalled = false;
	private float PressedTime = 0.0f;
	
	private void Start()
	{
		PauseButton.onPress.Add(new EventDelegate(this, "OnButtonPress"));
		PauseButton.onRelease.Add(new EventDelegate(this, "OnButtonRelease"));
	}
	
	private void Update()
	{
		if(isPressed)
		{
			// At 60 frames per second, the 0.5 threshold is passed after about 30 frames.
			PressedTime += Time.deltaTime;
			CheckPressedTime();
			PauseButtonSprite.alpha = 0.75f;
		}
		else
		{
			// Resetting only while released lets the next press fire onPause again, so one press
			// fires it at most once.
			delegateCalled = false;
		}
	}
	
	private void CheckPressedTime()
	{
		if(this.PressedTime >= PAUSE_PRESS_THRESHOLD && !this.delegateCalled)
		{
			EventDelegate.Execute(this.onPause);
			this.delegateCalled = true;
		}
	}
	
	private void OnButtonPress()
	{
		this.isPressed = true;
	}
	
	private void OnButtonRelease()
	{
		this.isPressed = false;
		this.PressedTime = 0.0f;
		this.PauseButtonSprite.alpha = 1.0f;
	}
}
