using UnityEngine;

//----------------------------------------------------------------------
/// <summary>
/// EnergyBarGem is the object displayed in each of the boost gems in the player inventory energy bar.
/// </summary>
public class EnergyBarGem : MonoBehaviour 
{
	/// <summary>
	/// Sprite whose alpha the energy bar sets each frame to show this gem as full, partial or
	/// empty.
	/// </summary>
	public UISprite gemSprite;
}
