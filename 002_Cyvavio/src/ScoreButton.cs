using UnityEngine;

/// <summary>
/// Place and score display for one player.
/// </summary>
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
  /// Game type ids 2 and 4 hide the place and score widgets and leave the static text unchanged. Id
  /// 6 shows laps. Every other id shows score.
  /// </summary>
  public void Setup(string threshold, uint gameTypeId) {
    ScoreMaxLabel.text = threshold;
    switch (gameTypeId) {
    case 6:
      StaticScoreText.text = "LAPS";
      break;
    case 1:
      StaticScoreText.text = "SCORE";
      break;
    case 2:
    case 4:
      PlaceWidget.alpha = 0;
      ScoreWidget.alpha = 0;
      break;
    default:
      StaticScoreText.text = "SCORE";
      break;
    }
  }

  /// <summary>
  /// Rank is zero-based on input and shown one-based. For example, 0 shows "1ST" and 10 shows
  /// "11TH".
  /// </summary>
  public void UpdateRank(uint rank) {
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
