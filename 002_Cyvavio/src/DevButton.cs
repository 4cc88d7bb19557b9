/*
 * A labelled button carrying any payload: SetUp stores the payload and hooks the click, which
 * raises OnClickedEvent with that payload when something has subscribed.
 */
using UnityEngine;

public class DevButton : MonoBehaviour
{
  public object UserData = null;
  public event System.Action<object> OnClickedEvent = null;

  public UIButton Button = null;
  public UILabel Label = null;

  public void SetUp(object userData, string label)
  {
    UserData = userData;
    Label.text = label;

    EventDelegate ev = new EventDelegate(this, "OnClicked");
    Button.onClick.Add(ev);
  }

  void OnClicked()
  {
    if (OnClickedEvent != null)
    {
      OnClickedEvent(UserData);
    }
  }
}
