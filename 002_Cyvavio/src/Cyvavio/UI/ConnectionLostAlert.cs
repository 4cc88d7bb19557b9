/*
 * Alert panel telling the user a vehicle connection was lost. Awake fills the localized title and
 * dismiss label and wires the dismiss button to the DismissButtonTapped event. Show and Dismiss
 * fade the panel in and out over 0.25 seconds. Tapping the button only raises the event; the panel
 * is hidden only through Dismiss.
 */
using UnityEngine;
using System;

namespace Cyvavio.UI {

  public class ConnectionLostAlert : MonoBehaviour {

    public UILabel Title;
    public UILabel Description;
    public UILabel DismissButtonLabel;
    public UIButton DismissButton;

    private void Awake() {
      string rawtitle = Localization.Get("garageVehicleDetail.alertTitle.vehicleConnectionLost").ToUpper();
      // Splitting on a null separator array splits on whitespace. A two-word title gets its first
      // word white and its second red; any other word count makes the whole title red.
      var rawWords = rawtitle.Split ((Char[])null);
      if (rawWords.Length == 2) {
        this.Title.text = string.Format ("[FFFFFF]{0}[-] [FF0000]{1}[-]", rawWords [0], rawWords [1]);
      } else {
        this.Title.text = string.Format ("[FF0000]{0}[-]", rawtitle);
      }

      this.DismissButtonLabel.text = Localization.Get("garageVehicleDetail.alertCancelButton.vehicleConnectionLost").ToUpper();

      this.DismissButton.onClick.Add(new EventDelegate(() => {
        if (this.DismissButtonTapped != null) {
          this.DismissButtonTapped(this);
        }
      }));
    }

    public event Action<ConnectionLostAlert> DismissButtonTapped;

    /// <summary>
    /// Does nothing if the panel is already active, so the name and completion from a second call
    /// are dropped.
    /// </summary>
    public void Show(string VehicleName, System.Action completion = null) {
      if (!this.gameObject.activeSelf) {
        this.gameObject.SetActive(true);
        this.Description.text = string.Format(Localization.Get("garageVehicleDetail.alertMessage.vehicleConnectionLost"), VehicleName);
        // Fades the panel to 1 from its current alpha; completion runs once, when that fade ends.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, 0.25f, 1f);
        tweenAlpha.SetStartToCurrentValue();

        if (completion != null)
          EventDelegate.Add(tweenAlpha.onFinished, new EventDelegate(() => {
            completion();
          }), true);
      }
    }

    public void Dismiss(System.Action completion = null) {
      // Only an active alert fades to 0. It is deactivated after the fade and then completion
      // runs, so an inactive alert never calls completion.
      if (null != this.gameObject && this.gameObject.activeSelf) {
        TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, 0.25f, 0f);
        tweenAlpha.SetStartToCurrentValue();
        EventDelegate.Add(tweenAlpha.onFinished, new EventDelegate(() => {
          this.gameObject.SetActive(false);
          if (completion != null) {
            completion();
          }
        }), true);
      }
    }
  }
}
