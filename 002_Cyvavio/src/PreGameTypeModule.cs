/*
 * Holds inspector references for the game-type panel, including separate battle and race sprites,
 * and has no behaviour of its own.
 */
using UnityEngine;

public class PreGameTypeModule : MonoBehaviour {
  public UI2DSprite gameTypeSprite;

  public UILabel gameTypeInstructionsLabel;

  public UIButton gameTypeButton;

  public UI2DSprite gameTypeButtonBG;

  public UILabel gameTypeButtonLabel;

  public UI2DSprite gameTypeIcon;

  public Sprite battleSprite;

  public Sprite raceSprite;
}
