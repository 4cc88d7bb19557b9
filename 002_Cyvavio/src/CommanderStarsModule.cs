/*
 * Sets each star sprite to full, empty or none. The star type gives how many are full, and a
 * commander with no star challenges shows no stars at all.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommanderStarsModule : MonoBehaviour
{
  public List<UI2DSprite> Stars;
  public Sprite StarFullSprite;
  public Sprite StarEmptySprite;

  public void Setup(ECommanderStarType starsUnlocked, uint numTotalStars)
  {
    if ((int)starsUnlocked < 0 || (int)starsUnlocked > Stars.Count)
    {
      return;
    }

    uint numStars = 0;
    switch (starsUnlocked)
    {
      case ECommanderStarType.eCST_1:
        numStars = 1;
      break;
      case ECommanderStarType.eCST_2:
        numStars = 2;
      break;
      case ECommanderStarType.eCST_3:
        numStars = 3;
      break;
    }

    // Example: eCST_2 with three sprites and a nonzero total gives full, full, empty.
    for (int i = 0; i < Stars.Count; i++)
    {
      if (numTotalStars == 0)
      {
        Stars[i].sprite2D = null;
      }
      else if (i < numStars)
      {
        Stars[i].sprite2D = StarFullSprite;
      }
      else
      {
        Stars[i].sprite2D = StarEmptySprite;
      }
    }
  }
}
