/*
 * Sets the rank badge sprite for a zero-based place, with 0 to 3 mapping to 1st to 4th; any other
 * value leaves the current sprite unchanged.
 */
using UnityEngine;

public class place : MonoBehaviour {

  public UISprite mPlace;
  public UIAtlas mAtlas; 

  public void SetPlace (uint Place)
  {
    if (Place == 0) {
      mPlace.SetAtlasSprite (mAtlas.GetSprite ("UI_rank_1stPlace"));
    }
    if (Place == 1) {
      mPlace.SetAtlasSprite (mAtlas.GetSprite ("UI_rank_2ndPlace"));
    }
    if (Place == 2) {
      mPlace.SetAtlasSprite (mAtlas.GetSprite ("UI_rank_3rdPlace"));
    }
    if (Place == 3) {
      mPlace.SetAtlasSprite (mAtlas.GetSprite ("UI_rank_4thPlace"));
    }
  }
}
