/*
 * Score button showing place and a score or lap target. Setup picks the caption from the game
 * type, and UpdateRank turns a zero-based rank into a place with an English ordinal.
 */
using UnityEngine;

public class ScoreButton : MonoBehaviour {

  public UILabel PlaceValueLabel;
  public UILabel PlaceOrdinalLabel;
  public UILabel ScoreValueLabel;
  public UILabel ScoreMaxLabel;
  public UIEventTrigger EventTrigger;
  public UILabel StaticScoreText;
  public UISprite ScoreButtonSprite;
  public UIWidget PlaceWidget;
  public UIWidget ScoreWidget;

  public bool isPressed;

  /// <summary>
  /// Practice and tutorial hide the place and score widgets and leave the static text unchanged.
  /// Race shows laps. Every other game type shows score.
  /// </summary>
  public void Setup(string threshold, uint gameTypeId) {
    ScoreMaxLabel.text = threshold;
    switch (gameTypeId) {
    case GameType.GAME_DEFINITION_ID_RACE:
      StaticScoreText.text = "LAPS";
      break;
    case GameType.GAME_DEFINITION_ID_BATTLE:
      StaticScoreText.text = "SCORE";
      break;
    case GameType.GAME_DEFINITION_ID_PRACTICE:
    case GameType.GAME_DEFINITION_ID_TUTORIAL:
      PlaceWidget.alpha = 0;
      ScoreWidget.alpha = 0;
      break;
    default:
      StaticScoreText.text = "SCORE";
      break;
    }
  }

  public void UpdateRank(uint rank) {
    // Rank arrives zero-based, so 0 shows as 1 ST and 3 as 4 TH. Only 1 to 3 get their own suffix,
    // so a rank of 20 shows as 21 TH.
    rank += 1;
    PlaceValueLabel.text = rank.ToString();
    switch (rank) {
    case 1:
      PlaceOrdinalLabel.text = "ST";
      break;
    case 2:
      PlaceOrdinalLabel.text = "ND";
      break;
    case 3:
      PlaceOrdinalLabel.text = "RD";
      break;
    default:
      PlaceOrdinalLabel.text = "TH";
      break;
    }
  }
}
