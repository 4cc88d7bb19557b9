using UnityEngine;

public class AvailablePlayerModule : MonoBehaviour {
	
	public UILabel PlayerName;
	public byte GamePlayerId;
	public GameObject Spinner;
	public UISprite Checkbox;
	
	public void Setup(PlayerData player)
	{
		GamePlayerId = player.GamePlayerId;
		// GetPlayerName returns null for an AI whose commander type is unknown; its row shows no
		// name.
		PlayerName.text = (PlayerServiceUtils.GetPlayerName(GamePlayerId) ?? string.Empty).ToUpper();
		// The spinner shows only while connecting; the checkbox is ticked only when connected.
		Spinner.gameObject.SetActive(player.ConnectionState == PlayerConnectionState.PlayerConnectionStateConnecting);
		Checkbox.spriteName = player.ConnectionState == PlayerConnectionState.PlayerConnectionStateConnected ?
								"UI_checkbox-button-selected" : "UI_checkbox-button-unselected";
	}
	
	public void SetSpinner(bool value)
	{
		Spinner.gameObject.SetActive(value);
	}
}
