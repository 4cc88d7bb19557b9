/*
 * Fills a medal popup with the medal's title, description and reward, and passes the medal and
 * count to the ProfileMedal view. It hides itself on close.
 */
using UnityEngine;

public class MedalPopup : MonoBehaviour
{
	public UILabel MedalTitle;
	public UILabel MedalDescription;
	public ProfileMedal ProfileMedal;
	public UILabel BountyAmount;
	public UIButton CloseButton;
	
	private void Start()
	{
		CloseButton.onClick.Add(new EventDelegate(this,"OnClosePressed"));
	}
	
	public void Setup(MedalType medal, int count)
	{
		MedalTitle.text = medal.Name.ToUpper();
		// NGUI color markup turns the description red, and [-] ends the color.
		MedalDescription.text = "[FF0000]"+medal.Description+"[-]";
        BountyAmount.text = medal.Reward.ToString();
		ProfileMedal.Setup(medal, count);
	}
	
	private void OnClosePressed()
	{
		gameObject.SetActive(false);
	}
}
