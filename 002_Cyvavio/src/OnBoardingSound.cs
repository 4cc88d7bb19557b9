/*
 * Sets the message label's text as the scene transitions in.
 */
using UnityEngine;

public class OnBoardingSound : Cyvavio.BaseBehaviour {

  public UILabel mMessage;

  protected override void WillTransitionIn() {

    mMessage.text = "DRIVE IS BEST WITH SOUND";
  }
}
