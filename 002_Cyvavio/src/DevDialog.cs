/*
 * Dialog holding debug buttons; Start wires only the close button here, which deactivates the
 * dialog's object, and the other references are simply held.
 */
using UnityEngine;

public class DevDialog : MonoBehaviour
{
  public UIButton CloseButton;
  public UIButton AutoDriveButton;
  public UIButton EndGameButton;
  public UIButton EndGameOneStarButton;
  public UIButton EndGameThreeStarsButton;
  public UIButton EndGameFakeDataButton;

  void Start()
  {
    CloseButton.onClick.Add(new EventDelegate(this, "CloseButtonPressed"));
  }

  void CloseButtonPressed()
  {
    gameObject.SetActive(false);
  }
}
