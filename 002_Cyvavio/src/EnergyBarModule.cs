using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------
/// <summary>
/// The EnergyBarModule works with the client and the gems to display the
/// correct number of gems.
/// </summary>
public class EnergyBarModule : MonoBehaviour 
{
	/// <summary>
	/// How many gems the UI supports.  If this number is changed, there should also be support to do this in 
	/// the UI as many object positions are hard coded.
	/// </summary>
	private const int MAX_GEMS = 6;
	
	/// <summary>
	/// The prefab that is cloned to create the number of gems needed to display the energy amount.
	/// </summary>
	public GameObject gem;
	/// <summary>
	/// Parent that the gem clones are added under; it must carry the UIGrid that lays them out.
	/// </summary>
	public GameObject gridObject;
	public UIGrid grid;

	/// <summary>
	/// The Energy structure that contains the information.
	/// </summary>
	private Energy EnergyValue;
	
	/// <summary>
	/// The percent that the fractional last gem should show, the remainder of the Percent value is the remainder.
	/// </summary>
	private float Remainder;
	
	/// <summary>
	/// List of the gems that is used to manipulate the look of the gem for display.
	/// </summary>
	private List<EnergyBarGem> GemsList;
	
	/// <summary>
	/// Percent of the total energy that should be displayed.
	/// </summary>
	private float EnergyPercent = 1.0f;
	
	/// <summary>
	/// Sets up the gems to display the max gems until the play is unlocked (between missions).
	/// </summary>
	private void Start()
	{
		// Exactly MAX_GEMS gems are made once here; DrawState indexes the list up to MAX_GEMS and
		// expects every entry to be filled.
		GemsList = new List<EnergyBarGem>();
		grid = gridObject.GetComponent<UIGrid>();
		for(int i = 0; i < MAX_GEMS; ++i)
		{
			
			GameObject g = NGUITools.AddChild(gridObject,gem);
			GemsList.Add(g.GetComponent<EnergyBarGem>());
		}
		
		// The grid is repositioned after all children are added, so that the clones are laid out
		// together.
		grid.Reposition();
		
		// until we are set up, just show everything as we are in pre-game
		EnergyValue = new Energy();
		EnergyValue.Percent = 1.0f;
		EnergyPercent = EnergyValue.Percent;
	}
	
	/// <summary>
	/// Update every frame the gems based on the refresh rate of the energy.
	/// </summary>
	private void FixedUpdate()
	{
		DrawState();
	}
	
	/// <summary>
	/// Setup the energy to be displayed.
	/// </summary>
	/// <param name="value">Energy state that should be displayed.</param>
	public void Setup(Energy value)
	{
		// Setup replaces both the rate and the displayed percent, which resets any drift built up
		// in DrawState.
		DAS.Info("EnergyBarModule","EnergyValue: "+value);
		EnergyValue = value;
		EnergyPercent = EnergyValue.Percent;
	}
	
	/// <summary>
	/// Calculates the percent using the refresh rates and actual time passed.
	/// </summary>
	private void DrawState()
	{
		// this method lets us "run over" when the player is playing, and prioritizes client knowledge over
		// what the server had last sent
		float deltaTime = Time.deltaTime;

		// Energy keeps rising or falling between server updates at the reported rate, so the bar
		// moves smoothly until Setup brings in a new value.
		EnergyPercent += deltaTime * EnergyValue.VelocityRatePercentPerSeconds;

		// Example: a percent of 0.55 with 6 gems gives floor(3.3) = 3 full gems.
		int NumFilled = Mathf.FloorToInt(EnergyPercent*MAX_GEMS);
		// The fraction of the next gem, scaled to 0..1. With 0.55 this is (0.55 - 0.5) * 6 = 0.3
		// alpha on the fourth gem.
		Remainder = (EnergyPercent - ((float)NumFilled/(float)MAX_GEMS)) * (float)MAX_GEMS;

		for(int i = 0; i < MAX_GEMS; ++i)
		{
			// When NumFilled is 6 or more, no index equals it, so every gem is drawn full and none
			// is partial.
			if(i < NumFilled)
			{
				GemsList[i].gemSprite.alpha = 1.0f;
			}
			else if(i == NumFilled)
			{
				GemsList[i].gemSprite.alpha = Remainder;
			}
			else
			{
				GemsList[i].gemSprite.alpha = 0.0f;
			}
		}
	}
}
