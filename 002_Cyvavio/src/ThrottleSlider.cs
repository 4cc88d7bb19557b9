/*
 * Enables or disables the throttle and its thumb together, switching both colliders and swapping
 * the thumb's atlas sprite between enabled and disabled art.
 */
using UnityEngine;

public class ThrottleSlider : MonoBehaviour {
  public GameObject Throttle;

  public UISprite ThumbSprite;
  private GameObject Thumb;

  public void ThrottleEnabledHandler(bool isEnabled) {
    Thumb = ThumbSprite.gameObject;
    Thumb.collider.enabled = isEnabled;
    Throttle.collider.enabled = isEnabled;
    if (isEnabled) {
      ThumbSprite.spriteName = "UI_driving-accel-button-enabled";
    }
    else {
      ThumbSprite.spriteName = "UI_driving-accel-button-disabled";
    }
  }
}
