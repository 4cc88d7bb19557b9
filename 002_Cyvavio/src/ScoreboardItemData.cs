/*
 * Inspector references and a rank for one scoreboard row; it has no behaviour.
 */
using UnityEngine;

public class ScoreboardItemData : MonoBehaviour {

  public UI2DSprite CommanderSprite;
  public UI2DSprite VehicleSprite;

  public UILabel playerName;
  public UILabel scoreValue;
  public uint rank;
}
