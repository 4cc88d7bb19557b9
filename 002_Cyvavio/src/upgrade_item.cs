/*
 * Tints the plus sign and frame of an upgrade item with one colour.
 */
using UnityEngine;

public class upgrade_item : MonoBehaviour {

  public UIWidget mPlus;
  public UIWidget mFrame;

  public void Setup (Color color) {

    

    mPlus.color = color;
    mFrame.color = color;

  }
}
