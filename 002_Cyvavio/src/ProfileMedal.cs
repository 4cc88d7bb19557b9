using UnityEngine;

/// <summary>
/// One medal tile. Keeps its medal and count so a press handler can read them back.
/// </summary>
public class ProfileMedal : MonoBehaviour {

  public UISprite Sprite;

  public UIAtlas Atlas;

  public UILabel CountLabel;

  /// <summary>
  /// Stores the medal data for this medal
  /// </summary>
  public MedalType Medal;

  /// <summary>
  /// Stores the number earned of this medal
  /// </summary>
  public int Count;

  /// <summary>
  /// Configure this medal
  /// </summary>
  public void Setup(MedalType medal, int count) {
    Medal = medal;
    Count = count;

    // make unearned medals appear grey
    if (count <= 0) {
      Color greyed = new Color(0.5f, 0.5f, 0.5f, 1f);
      Sprite.color = greyed;
    }
    else {
      Color colored = new Color(1f, 1f, 1f, 1f);
      Sprite.color = colored;
    }
    // The atlas sprite name is "UI_" plus the image file name without ".png", so "gold.png" looks
    // up "UI_gold".
    Sprite.SetAtlasSprite(Atlas.GetSprite("UI_" + medal.Image.Replace(".png", string.Empty)));
  
    if (count > 0) {
      CountLabel.text = "X " + count;
    }
    else {
      CountLabel.text = string.Empty;
    }
  }

}
