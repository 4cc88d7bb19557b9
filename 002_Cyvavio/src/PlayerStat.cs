/*
 * Fills a stat's value and name labels, and can pin the value label's right edge to another object
 * with a spacing offset.
 */
using UnityEngine;

public class PlayerStat : MonoBehaviour
{
	public UILabel mValue;
	public UILabel mName;
	public UIWidget mValueWidget;

	public void Setup(string value, string name)
	{
		mValue.text = value;
		mName.text = name;
	}
	
	public void SetRightAnchor(GameObject anchorGameObject, float spacing)
	{
		UIWidget widget = mValue.GetComponent<UIWidget>();
		widget.rightAnchor.target = anchorGameObject.transform;
		widget.rightAnchor.SetHorizontal(anchorGameObject.transform, spacing);
		// Applies the anchor change just made.
		widget.ResetAnchors();
	}
}
