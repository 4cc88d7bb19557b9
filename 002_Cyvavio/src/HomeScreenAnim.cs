using UnityEngine;
using System.Collections.Generic;

//HomeScreenAnim
//Built to manage animations on the home screen.
public class HomeScreenAnim : MonoBehaviour {
	
	public HomeScreenHeadshot LeftSprite;
	public HomeScreenHeadshot LeftMiddleSprite;
	public HomeScreenHeadshot RightMiddleSprite;
	public HomeScreenHeadshot RightSprite;

	public HomeScreenCar Car1;
	public HomeScreenCar Car2;
	public HomeScreenCar Car3;
	
	private uint CarAnimMoveCount = 0;
	private uint CarAnimReturnCount = 0;
	
	private List<HomeScreenCar> Cars;
	private List<HomeScreenHeadshot> Headshots;
	
	private List<Sprite> CarSprites;
	private Sprite[] HeadshotArray;
	private Sprite[] CarArray;

	//Set initial values for building the Lists and Car/Headshot animations once the homescreen is loaded.
	private void Start()
	{
		Headshots = new List<HomeScreenHeadshot>();
		Cars = new List<HomeScreenCar>();
		CarSprites = new List<Sprite>();

		HeadshotArray = Resources.LoadAll<Sprite>("Textures/HomeAnimHeads");
		CarArray = Resources.LoadAll<Sprite>("Textures/HomeAnimCars");
				
		Cars.Add(Car1);
		Cars.Add(Car2);
		Cars.Add(Car3);
	
		// The list order matters only when sprites are assigned: middle-right gets the second
		// sprite and middle-left the third.
		Headshots.Add(LeftSprite);
		Headshots.Add(RightMiddleSprite);
		Headshots.Add(LeftMiddleSprite);
		Headshots.Add(RightSprite);
		
		InitHeadshotList();
		
		// The four finish handlers pass play from one headshot to the next in a loop: left,
		// right-middle, left-middle, right, then left again. Something outside this class must
		// start the first one.
		LeftSprite.Move.onFinished.Add(new EventDelegate(this,"LeftSpriteFinished"));
		RightMiddleSprite.Move.onFinished.Add(new EventDelegate(this,"RightMiddleSpriteFinished"));
		LeftMiddleSprite.Move.onFinished.Add(new EventDelegate(this,"LeftMiddleSpriteFinished"));
		RightSprite.Move.onFinished.Add(new EventDelegate(this,"RightSpriteFinished"));
		
		InitCarAnimations();
	}
	
	//Assign the stored headshot sprites to the headshot animation prefabs.
	private void InitHeadshotList()
	{
		DAS.Info("HomeScene","Setting Headshot Sprites");
		// Sprites are assigned only when there is at least one per headshot; otherwise the prefab
		// sprites stay and an error is logged.
		if(Headshots.Count <= HeadshotArray.Length)
		{
			DAS.Info("HomeScene","HeadShots.Count: "+Headshots.Count+" HeadshotArray.Length: "+HeadshotArray.Length);
			for(int i = 0; i < Headshots.Count; i++)
			{	
				DAS.Info("HomeScene","index = "+ i);
				Headshots[i].HeadshotSprite.sprite2D = HeadshotArray[i];
			}
		}
		else
		{
			DAS.Error("Homescene","Not Enough Homescene Anim Headshot Sprites found!");
		}
	}
	
	//Build List of sprites to be distributed amongst the car animation prefabs.
	private void InitCarsList()
	{
		// The pool is emptied and refilled on every cycle, so what the last cycle left does not pile
		// up. When there are fewer sprites than cars, it stays short and SelectASprite can fail.
		CarSprites.Clear();
		if(Cars.Count <= CarArray.Length)
		{
			DAS.Info("HomeScene","CarArray.Length: "+CarArray.Length);
			foreach(Sprite carsprite in CarArray)
			{
				CarSprites.Add(carsprite);
			}
		}
		else
		{
			DAS.Error("Homescene","Not Enough Homescene Anim Car Sprites found!");
		}
	}
	
	//When the headshot animation finishes, chain start the next animation.
	private void LeftSpriteFinished()
	{
		RightMiddleSprite.PlayAnim();
	}
	
	//When the headshot animation finishes, chain start the next animation.
	private void RightMiddleSpriteFinished()
	{
		LeftMiddleSprite.PlayAnim();
	}
	
	//When the headshot animation finishes, chain start the next animation.
	private void LeftMiddleSpriteFinished()
	{
		RightSprite.PlayAnim();
	}
	
	//When the headshot animation finishes, chain start the next animation.
	private void RightSpriteFinished()
	{
		LeftSprite.PlayAnim();
	}

	//Called only by the Car Return animations. Counts up and once all 3 finish, restarts the Car Move animations.
	private void StartCarAnim()
	{
		// StartCarAnim is called by each car's Return tween; the move cycle restarts only after
		// all three cars have returned.
		CarAnimReturnCount++;
		DAS.Info("HomeScene","StartCarAnim CarAnimMoveCount: "+CarAnimReturnCount);
		if(CarAnimReturnCount >= 3)
		{
			InitCarAnimations();
		}
	}
	
	//Called only by the Car Move animations. Counts up and once all 3 finish, starts the Car Return animations.
	private void StartCarReturnTrip()
	{
		CarAnimMoveCount++;
		DAS.Info("HomeScene","StartCarReturnTrip CarAnimMoveCount: "+CarAnimMoveCount);
		// The threshold of three matches the three cars added in Start.
		if(CarAnimMoveCount >= 3)
		{
			DAS.Info("HomeScene","Front Car Animation Started");
			foreach(HomeScreenCar car in Cars)
			{
				DAS.Info("HomeScene","StartCarReturnTrip: "+car.CarSprite.sprite2D.ToString());
				// Old finish handlers are cleared before new ones are added, so each tween fires
				// only its current-phase callback.
				car.Move.onFinished.Clear();
				car.Return.onFinished.Clear();
				car.SetReturnSize();
				car.Return.delay = GetCarStartDelay();
				car.Return.onFinished.Add(new EventDelegate(this,"StartCarAnim"));
				car.Return.enabled = true;
				car.Return.PlayForward();
			}
			CarAnimReturnCount = 0;
			CarAnimMoveCount = 0;
		}
	}
	
	//Distributes the sprites from the List so they do not repeat and sets them off across the screen.
	private void InitCarAnimations()
	{
		// The pool is refilled and then each car takes and removes one sprite, so no two cars in a
		// cycle share a sprite.
		InitCarsList();
		DAS.Info("HomeScene","Back Car Animation Started");
		foreach(HomeScreenCar car in Cars)
		{
			car.CarSprite.sprite2D = SelectASprite(CarSprites);
			DAS.Info("HomeScene","InitCarAnimations: "+car.CarSprite.sprite2D.ToString());
			car.Return.onFinished.Clear();
			car.Move.onFinished.Clear();
			car.SetMoveSize();
			car.Move.delay = GetCarStartDelay();
			car.Move.onFinished.Add(new EventDelegate(this,"StartCarReturnTrip"));
			car.Move.enabled = true;
			car.Move.PlayForward();
		}
		CarAnimReturnCount = 0;
		CarAnimMoveCount = 0;
		
	}
	
	//Generates a delay that randomly spaces the cars' starting time.
	private float GetCarStartDelay()
	{
		// The delay ranges from 2 to 5 seconds.
		float rangedNum = Random.Range(0.0f, 3.0f);
		return rangedNum + 2.0f;
	}
	
	//Randomly select a Sprite from our List that has not been selected yet and Remove its entry.
	private Sprite SelectASprite(List<Sprite> sprites)
	{
		int index = Random.Range(0, sprites.Count);
		Sprite selectedSprite = sprites[index];
		// The sprite is removed so that later picks in the same cycle cannot repeat it.
		sprites.RemoveAt(index);
		
		return selectedSprite;
	}
}
