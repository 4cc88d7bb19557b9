/*
 * Builds two rows of chiclet sprites, one for each point up to that row's maximum. It then gives
 * the first current points of each row the full chiclet sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class Car_Armory : MonoBehaviour {
	
	public UILabel mTitle;
	public GameObject[] mRows;
	public GameObject mChicletPreFab;
	public UIAtlas mAtlas;
	
	private int mChicletSize = 28;
	private int mStartY = -25;
	
	public void Setup(string title, int maxPointsTop, int currentPointsTop, int maxPointsBottom, int currentPointsBottom)
	{
		mTitle.text = title;
		
		//Top Row
		List<UISprite> chicletsTop = new List<UISprite>();
		for(int i = 0; i < maxPointsTop; i++)
		{
			GameObject child = NGUITools.AddChild(mRows[0], mChicletPreFab);
			// Chiclets sit 28 units apart on a fixed y of -25, so the fourth one (i = 3) lands at
			// x = 84.
			child.transform.localPosition = new Vector3((i * mChicletSize), mStartY ,0);
			UISprite chiclet = child.GetComponent<UISprite>(); 
			chicletsTop.Add(chiclet);
		}
		
		//Bottom Row
		List<UISprite> chicletsBottom = new List<UISprite>();
		for(int i = 0; i < maxPointsBottom; i++)
		{	
			GameObject child = NGUITools.AddChild(mRows[1], mChicletPreFab);
			child.transform.localPosition = new Vector3((i * mChicletSize), mStartY, 0);
			UISprite chiclet = child.GetComponent<UISprite>(); 
			chicletsBottom.Add(chiclet);
		}
		
		// currentPointsTop must not exceed maxPointsTop, or indexing the list throws; the same
		// holds for the bottom row.
		for(int i = 0; i < currentPointsTop; i++)
		{
			chicletsTop[i].SetAtlasSprite(mAtlas.GetSprite("UI_chiclet_full"));
		}	
		
		for(int i = 0; i < currentPointsBottom; i++)
		{
			chicletsBottom[i].SetAtlasSprite(mAtlas.GetSprite("UI_chiclet_full"));
		}
				
	}
}
