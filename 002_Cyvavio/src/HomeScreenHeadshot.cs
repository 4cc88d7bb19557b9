using UnityEngine;

public class HomeScreenHeadshot : MonoBehaviour 
{
	public UI2DSprite HeadshotSprite;
	public TweenPosition Move;
	public TweenAlpha FadeIn;
	public TweenAlpha FadeOut;

	//Start all Tween animations for the Headshot Sprite.
	public void PlayAnim()
	{
		// Resetting first lets the chain start each headshot again from the start.
		ResetAnim();
		Move.PlayForward();
		FadeIn.PlayForward();
		FadeOut.PlayForward();
	}

	//Reset all Tween animations to their beginning state for the Headshot Sprite.
	public void ResetAnim()
	{
		Move.ResetToBeginning();
		FadeIn.ResetToBeginning();
		FadeOut.ResetToBeginning();
	}
}
