/*
 * Holds a settings button and its label; SetText replaces the label.
 */
using UnityEngine;

public class DevSettingsButton : MonoBehaviour
{
  public UIButton SettingsButton;
  public UILabel ButtonLabel;

  public void SetText(string label)
  {
    ButtonLabel.text = label;
  }
}
