/*
 * Sets a pause dialog's upper-cased title and its description. It shows or hides the resume and
 * quit buttons by activating their GameObjects.
 */
using UnityEngine;

public class PauseDialogModule : MonoBehaviour
{
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	
	public UIButton ResumeButton;
	public UIButton QuitButton;
	
	public UILabel QuitButtonLabel;
	public UILabel ResumeButtonLabel;
	
	public void SetText(string title, string description)
	{
		this.TitleLabel.text = title.ToUpper();
		this.DescriptionLabel.text = description;
	}
	
	public void ShowResume(bool isVisible)
	{
		this.ResumeButton.gameObject.SetActive(isVisible);
	}
	
	public void ShowQuit(bool isVisible)
	{
		this.QuitButton.gameObject.SetActive(isVisible);
	}
}
