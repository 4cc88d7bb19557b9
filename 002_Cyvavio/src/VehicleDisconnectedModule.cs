/*
 * Dialog with a title, description and OK button. SetText upper-cases the title but leaves the
 * description as given.
 */
using UnityEngine;

public class VehicleDisconnectedModule : MonoBehaviour {
  public UILabel TitleLabel;
  public UILabel DescriptionLabel;
  public UIButton OkButton;
  public UILabel OkButtonLabel;

  public void SetText(string title, string description) {
    TitleLabel.text = title.ToUpper();
    DescriptionLabel.text = description;
  }
}
