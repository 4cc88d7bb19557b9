/*
 * Shows an unsigned amount as plain digits beside a caption label.
 */
using UnityEngine;

public class Wallet : MonoBehaviour {

  public UILabel CashAmount;
  public UILabel Label;

  public void Setup (uint amount, string label) {

    CashAmount.text = amount.ToString ();
    Label.text = label;

  }
}
