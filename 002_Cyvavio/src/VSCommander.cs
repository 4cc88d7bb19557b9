/*
 * One commander panel on a versus screen. Setup sets the name, a torso sprite and a background
 * picked from the player id, then sets entry tweens from the panel's index among all commanders.
 * The last panel hides its VS sprite and divider, since no panel follows it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class VSCommander : MonoBehaviour {
  public UI2DSprite CommanderSprite;
  public UILabel CommanderName;
  public UI2DSprite BackgroundSprite;
  public UI2DSprite VSSprite;
  public UI2DSprite DividerSprite;
  public List<Sprite> BackgroundSpriteTextures;
  public TweenPosition TransitionTween;
  public TweenAlpha AlphaTween;

  // the sections don't look separated if they have the same delay, so they have to be different
  private static readonly float ANIMATION_DELAY = 0.4f;

  public void Setup(PlayerData player, int cellSize, int index, int totalNumCommanders) {
    CommanderName.text = PlayerServiceUtils.GetPlayerName(player.GamePlayerId);
    SetSprite(player);
    SetBackgroundSprite(player);
    CommanderSprite.MakePixelPerfect();
    CommanderSprite.gameObject.transform.localScale = new Vector3(1.8f, 1.8f);
    BackgroundSprite.width = cellSize;
    BackgroundSprite.alpha = 0;
    SetupTween(index, cellSize, totalNumCommanders);
    if (index == totalNumCommanders - 1) {
      VSSprite.gameObject.SetActive(false);
      DividerSprite.gameObject.SetActive(false);
    } else {
      VSSprite.gameObject.SetActive(true);
      DividerSprite.gameObject.SetActive(true);

    }


  }

  private void SetSprite(PlayerData player) {
    if (PlayerServiceUtils.isAI(player.GamePlayerId)) {
      var image = PlayerServiceUtils.getVSImage(player.GamePlayerId);
      if (image == null) {
        return;
      }
      var sprites = Resources.LoadAll<Sprite>("Textures/CommanderTorsos");
      var spriteNames = new string[sprites.Length];

      for (int i = 0; i < spriteNames.Length; i++) {
        spriteNames[i] = sprites[i].name;
      }
      CommanderSprite.sprite2D = sprites[Array.IndexOf(spriteNames, image)];
      CommanderSprite.MakePixelPerfect();

    }
    else {
      var avatarId = player.AvatarId;
      CommanderSprite.sprite2D = AvatarService.GetTorsoSprite(avatarId);
      CommanderSprite.MakePixelPerfect();
    }
  }

  private void SetBackgroundSprite(PlayerData player) {
    // Cycles through four backgrounds by game player id; for example, id 6 uses entry 2. The list
    // needs at least four entries.
    BackgroundSprite.sprite2D = BackgroundSpriteTextures[(int)(player.GamePlayerId % 4)];
  }

  private void SetupTween(int index, int cellWidth, int totalNumCommanders) {
    // Even-indexed panels slide in from below and odd ones from above, ending at y 0.
    float yChangeFrom = index % 2 == 0 ? -1000 : 1000;
    // Centres the row on zero: with cellWidth 200 and three commanders, indexes 0, 1 and 2 land at
    // x -200, 0 and 200. cellWidth / 2 is integer division, so an odd width loses half a unit.
    float xChangeFrom = cellWidth / 2 * (2 * index - totalNumCommanders + 1);

    TransitionTween.@from = new Vector3(xChangeFrom, yChangeFrom);
    TransitionTween.to = new Vector3(xChangeFrom, 0);
    // Each panel starts 0.4 s after the previous one, after a 1 s lead; index 2 starts at 1.8 s.
    // Position and alpha use the same delay.
    TransitionTween.delay = 1 + index * ANIMATION_DELAY;
    TransitionTween.enabled = true;
    AlphaTween.delay = 1 + index * ANIMATION_DELAY;
  }
}
