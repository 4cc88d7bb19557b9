/*
 * Sets the armory screen's title and top-left label on transition in.
 */
using Cyvavio;
using UnityEngine;
public class ArmoryBehaviour : BaseBehaviour {

  public UIButton BackButton;
  public UILabel PageTitle;
  public UILabel TopLeftButtonLabel;

  protected override void WillTransitionIn() {
    PageTitle.text = "THE ARMORY";
    TopLeftButtonLabel.text = "GARAGE";
  }
}
