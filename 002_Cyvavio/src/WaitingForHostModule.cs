/*
 * Dialog with a title, description and quit button. SetText upper-cases the title but leaves the
 * description as given.
 */
using UnityEngine;

public class WaitingForHostModule : MonoBehaviour {
  public UILabel TitleLabel;
  public UILabel DescriptionLabel;
  public UIButton QuitButton;
  public UILabel QuitButtonLabel;

  public void SetText(string title, string description) {
    TitleLabel.text = title.ToUpper();
    DescriptionLabel.text = description;
  }
}
