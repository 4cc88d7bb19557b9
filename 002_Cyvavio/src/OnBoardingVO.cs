/*
 * Fills the message and trademark labels as the scene transitions in.
 */
using UnityEngine;

public class OnBoardingVO : Cyvavio.BaseBehaviour {

  public UILabel mMessage;
  public UILabel mTM;

  protected override void WillTransitionIn() {

    mMessage.text = "ENGINEERED TO THINK. DESIGNED TO WIN.";
    mTM.text = "TM";
  }
}
