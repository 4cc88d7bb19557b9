using UnityEngine;

//MedalPrefab
//Built to be able to create medals for use by the Player.
public class MedalPrefab : MonoBehaviour 
{
	public UISprite Sprite;
	public UIAtlas Atlas;
	public MedalData MedalData;
	
	//Given a MedalData, setup the Sprite and controller for the Medal.
	public void Setup(MedalData medal)
	{
		MedalData = medal;
		// The atlas name is "UI_" plus the image file name without ".png".
		Sprite.SetAtlasSprite(Atlas.GetSprite("UI_"+medal.Type.Image.Replace(".png",string.Empty)));
	}
}
