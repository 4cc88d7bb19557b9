/*
 * One row in a vehicle list, with setters that format its name, version, identifier, signal
 * strength and background colour.
 */
using UnityEngine;

public class vehicle_cell : MonoBehaviour {

  public UISprite _carImage;
  public UILabel _identifierLabel;
  public UILabel _nameLabel;
  public UILabel _statusLabel;
  public UILabel _rssiLabel;
  
  public UISprite _bgSprite;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

  public void setName(string name) {
    _nameLabel.text = name.ToUpper();
  }

  public void setStatus(ushort version, string status) {
    // Version is shown as four hex digits; for example, 258 becomes v0102.
    _statusLabel.text = string.Format("v{0:X4} {1}", version, status);
  }

  public void setIdentifier(ulong identifier, string vehicleType ) {
    // Only the low 16 bits of the identifier are shown, as four hex digits.
    _identifierLabel.text = string.Format("{0:X4} {1}", identifier & 0xFFFF, vehicleType);
  }

  public void setRSSI(int rssi) {
    _rssiLabel.text = rssi.ToString();
  }

  public void setBackgroundColor(Color color) {
    _bgSprite.color = color;
  }
}
