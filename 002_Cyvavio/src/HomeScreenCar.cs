using UnityEngine;

public class HomeScreenCar : MonoBehaviour
{
	public UI2DSprite CarSprite;
	public TweenPosition Move;
	public TweenPosition Return;
	
	//Set Car to be small and at -250 for animations.
	public void SetMoveSize()
	{
		CarSprite.flip = UIBasicSprite.Flip.Horizontally;
		CarSprite.alpha = 0.5f;
		CarSprite.width = 152;
		CarSprite.height = 152;
		CarSprite.transform.position = new Vector3(-1041.5f, -250.0f, 0.0f);
		Move.ResetToBeginning();
	}
	
	//Set Car to be big and at -250 for animations.
	public void SetReturnSize()
	{
		CarSprite.flip = UIBasicSprite.Flip.Nothing;
		CarSprite.alpha = 1.0f;
		CarSprite.width = 493;
		CarSprite.height = 493;
		CarSprite.transform.position = new Vector3(-1036f, -250.0f, 0.0f);
		Return.ResetToBeginning();
	}
}
