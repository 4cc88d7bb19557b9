/*
 * A tab with a label and a sub-label, tagged with the game player id it stands for;
 * SetBackgroundState shows or hides its background object.
 */
using UnityEngine;

public class Tab : MonoBehaviour {

  public UILabel SubTabText;
  public UILabel TabText;
  public UISprite Background;

  public uint GamePlayerId;

  public void Setup(string subLabel, string label, uint gamePlayerId) {
    SubTabText.text = subLabel;
    TabText.text = label;
    GamePlayerId = gamePlayerId;
  }

  public void SetBackgroundState(bool enabled) {
    Background.gameObject.SetActive(enabled);
  }
}
