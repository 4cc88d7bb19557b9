/*
 * Fills an end-of-campaign overlay with the player's avatar head and star totals. On Continue it
 * asks the UI root to start the unlock animation overlay, then hides itself.
 */
using UnityEngine;

public class FinalCommanderOverlay : MonoBehaviour {
	
	public UILabel StarsInfo;
	public UI2DSprite AvatarSprite;
	public UIButton ContinueButton;
	
	private void Start()
	{
		ContinueButton.onClick.Add(new EventDelegate(this,"OnContinueButtonPressed"));
	}
	
	public void Setup(PlayerData player)
	{
		AvatarSprite.sprite2D = AvatarService.GetHeadSprite(player.AvatarId);
		// Shows collected stars over the maximum, for example 12 / 30.
		StarsInfo.text = ProfileServiceDataSender.GetTotalNumStars()+" / "+ProfileServiceDataSender.GetMaxNumStars();
	}
	
	private void OnContinueButtonPressed()
	{
		GameObject uiRoot = NGUITools.GetRoot(gameObject);
		// Add the other animation components to the scene.
		uiRoot.SendMessage("InitUnlockAnimOverlay");
		gameObject.SetActive(false);
	}
}
