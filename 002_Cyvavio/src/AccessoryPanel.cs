/*
 * Shows a status overlay for one player: either low battery or delocalized. The AI sprite marks an
 * AI player and the RC sprite marks any other type. Each Show method calls Reset first, which
 * hides both modules, both sprites and the outer module, so only the requested module and one
 * sprite stay visible.
 */
using UnityEngine;

public class AccessoryPanel : MonoBehaviour {
	
	
	public GameObject AccessoryModule;
	public GameObject LowBatteryModule;
	public GameObject DelocalizedModule;
	public UISprite AISprite;
	public UISprite RCSprite;
	
	public void ShowLowBattery(GamePlayerType playerType)
	{
		Reset();
		
		AccessoryModule.SetActive(true);
		LowBatteryModule.SetActive(true);
		
		ShowPlayerType(playerType);
	}
	
	public void ShowDelocalized(GamePlayerType playerType)
	{
		Reset();

		DAS.Info("AccessoryPanel", "Showing delocalized for player: " + playerType);

		AccessoryModule.SetActive(true);
		DelocalizedModule.SetActive(true);

		ShowPlayerType(playerType);
	}

	public void Reset()
	{
		DAS.Info("AccessoryPanel", "Reset called: ");
		
		LowBatteryModule.SetActive(false);
		DelocalizedModule.SetActive(false);
		
		AISprite.enabled = false;
		RCSprite.enabled = false;
		
		AccessoryModule.SetActive(false);
	}
	
	private void ShowPlayerType(GamePlayerType playerType)
	{
		if (playerType == GamePlayerType.GamePlayerTypeAi)
		{
			AISprite.enabled = true;
		}
		else
		{
			RCSprite.enabled = true;
		}		
	}

}
