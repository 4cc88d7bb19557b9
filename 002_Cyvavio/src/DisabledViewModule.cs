using UnityEngine;

/// <summary>
/// The panel shown while the local car is disabled by an opponent's item: who did it, with what,
/// for how long, above the scoreboard. The score button shows the same panel with only the
/// scoreboard.
/// </summary>
public class DisabledViewModule : MonoBehaviour
{
  public UILabel GameTypeLabel;
  public GameObject DisabledItems;
  public UILabel OpponentNameLabel;
  public UISprite ItemSprite;
  public UILabel DurationLabel;
  public UIGrid ScoreboardGrid;

  public bool isDisabled { get; private set; }

  public void SetGameTypeString(string gameType)
  {
    GameTypeLabel.text = gameType;
  }

  public void HideDisabledItems(bool hide)
  {
    DisabledItems.SetActive(!hide);
  }

  public void SetupDisabledView(string playerName, string itemSpriteName, string text, float duration)
  {
    isDisabled = true;
    OpponentNameLabel.text = playerName;
    ItemSprite.spriteName = itemSpriteName;
    GameTypeLabel.text = text;
    DurationLabel.text = string.Format("{0:0.#}s", duration);
  }

  public void ResetDisabledView()
  {
    isDisabled = false;
    OpponentNameLabel.text = string.Empty;
    ItemSprite.spriteName = string.Empty;
    DurationLabel.text = string.Empty;
  }
}
