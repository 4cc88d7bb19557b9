/*
 * Fills one bounty row with the bounty value and the upper-cased player name. The difficulty label
 * is shown only for an AI player; for any other player its alpha is set to 0.
 */
using UnityEngine;

public class BountyGridObject : MonoBehaviour 
{
	public UILabel BountyValueLabel;
	public UILabel PlayerName;
	public UILabel AIDifficultyLabel;
	
	public void SetupBountyObject(BountyData data)
	{
		byte player = (byte) data.PlayerId;
		BountyValueLabel.text = data.Value.ToString();
		PlayerName.text = PlayerServiceUtils.GetPlayerName(player).ToUpper();

		if(PlayerServiceUtils.isAI(player))
		{
			AIDifficultyLabel.alpha = 1;
			AIDifficultyLabel.text = GetAILevel(player);
		}
		else
		{	
			AIDifficultyLabel.alpha = 0;
		}		 
	}
	
	
	private string GetAILevel(byte player)
	{
		return string.Empty;
	}
}
