using UnityEngine;

/// <summary>
/// One entry in a number picker. It shows the text it is given.
/// </summary>
public class num_element : MonoBehaviour {

  public UILabel mValue;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Setup (string value) {
	
    mValue.text = value;

	}
}
