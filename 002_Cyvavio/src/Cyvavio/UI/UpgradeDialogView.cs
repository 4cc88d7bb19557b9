/*
 * Builds a reusable upgrade dialog: callers create it, fill in its labels and handlers, fade it in
 * with Show and later fade it out with Dismiss. Each handler property stores an Action and rebinds
 * its NGUI button to call it, and TintColor recolors the frame, labels and buttons together.
 * Description and error text take turns being visible, switched by label alpha, which TintColor
 * keeps intact.
 */
using System;
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio.UI {
	public class UpgradeDialogView : MonoBehaviour {
		public UISprite UpgradeSprite;
		public UISprite FrameSprite;
		public UI2DSprite ActionButton1IconSprite;
		public UIButton ActionButton1;
		public UIButton ActionButton2;
		public UILabel ActionButton2Label;
		public UILabel ActionButton1Label;
		public UIButton DismissButton;
		public UILabel TitleLabel;
		public UILabel DescriptionLabel;
		public UILabel ErrorLabel;
		public UILabel StateLabel;
		private EventDelegate _DisplayCompletionBlock;
		public UISprite Background;
		public UIButton BackgroundButton;
		
		private Action _ActionButton1Tapped;
		private Action _ActionButton2Tapped;
		private Action _DismissedButtonTapped;
		private Color _TintColor;
		
		public void SetDescriptionText(string text){
			ErrorLabel.alpha = 0.0f;
			DescriptionLabel.alpha = 1.0f;
			DescriptionLabel.text = text;
		}
		
		public void SetErrorText(string text){
			ErrorLabel.alpha = 1.0f;
			DescriptionLabel.alpha = 0.0f;
			ErrorLabel.text = text;
		}

		public Action ActionButton1Tapped {
			get { return _ActionButton1Tapped; }
			set {
				_ActionButton1Tapped = value;

				// Old handlers are cleared first, so only the latest Action fires. The delegate is
				// added as one-shot, so each assignment answers a single tap.
				ActionButton1.onClick.Clear();
				// The wrapper reads the field at tap time, so it calls whichever Action was stored
				// last.
				EventDelegate.Add(ActionButton1.onClick, new EventDelegate(() => {
					_ActionButton1Tapped();
				}), true);
			}
		}

		public Action ActionButton2Tapped {
			get { return _ActionButton2Tapped; }
			set {
				_ActionButton2Tapped = value;
				
				ActionButton2.onClick.Clear();
				EventDelegate.Add(ActionButton2.onClick, new EventDelegate(() => {
					_ActionButton2Tapped();
				}), true);
			}
		}

		public Action DismissedButtonTapped {
			get { return _DismissedButtonTapped; }
			set {
				_DismissedButtonTapped = value;
				
				// The dismiss button and the background button are both cleared and then rebound
				// to the same Action.
				DismissButton.onClick.Clear();
				BackgroundButton.onClick.Clear();

				EventDelegate.Add(DismissButton.onClick, new EventDelegate(() => {
					_DismissedButtonTapped();
				}), true);

				//Add in the background touch
				EventDelegate.Add(BackgroundButton.onClick, new EventDelegate(() => {
					_DismissedButtonTapped();
				}), true);
			}
		}
		
		void Awake(){
			// The prefab starts hidden and fully transparent so Show fades it in from alpha 0. The
			// upgrade image stays off until that fade finishes.
			gameObject.SetActive(false);
			UpgradeSprite.gameObject.SetActive(false);
			GetComponent<UIPanel>().alpha = 0f;
		}
		
		public void Show(float duration = 0f, bool fadeBackground = true, Action completionBlock = null){
			Background.enabled = fadeBackground;
			gameObject.SetActive(true);

			var alpha = TweenAlpha.Begin(gameObject, duration, 1.0f);
			alpha.SetStartToCurrentValue();

			// With a positive duration, the sprite and the completion wait for the tween's
			// onFinished. With 0 they run at once.
			if(duration > 0f){
				EventDelegate.Add(alpha.onFinished, new EventDelegate(() => {
					UpgradeSprite.gameObject.SetActive(true);
					if(completionBlock != null){
						completionBlock();
					}
				}), true);		
			}
			else {
				UpgradeSprite.gameObject.SetActive(true);
				if(completionBlock != null){
					completionBlock();
				}
			}
		}
		
		public void Dismiss(float duration = 0f, Action completionBlock = null){
			// The upgrade image is hidden before the fade-out starts. The object is deactivated
			// only after the fade ends and before the completion runs, so callers can destroy it
			// there.
			UpgradeSprite.gameObject.SetActive(false);

			var alpha = TweenAlpha.Begin(gameObject, duration, 0.0f);
			alpha.SetStartToCurrentValue();

			if(duration > 0f){
				EventDelegate.Add(alpha.onFinished, new EventDelegate(() => {
					gameObject.SetActive(false);
					if(completionBlock != null){
						completionBlock();
					}
				}), true);
			}
			else {
				gameObject.SetActive(false);
				if(completionBlock != null){
					completionBlock();
				}
			}
		}
		
		public Color TintColor {
			get { return _TintColor; }
			set {
				_TintColor = value;
				
				FrameSprite.color = _TintColor;
				TitleLabel.color = _TintColor;

				// Setting a label's color also sets its alpha, so the saved alphas are restored to
				// keep whichever of description or error text was visible.
				var errorAlpha = ErrorLabel.alpha;
				var descAlpha = DescriptionLabel.alpha;
				ErrorLabel.color = _TintColor;
				DescriptionLabel.color = _TintColor;
				ErrorLabel.alpha = errorAlpha;
				DescriptionLabel.alpha = descAlpha;

				StateLabel.color = _TintColor;
				
				SetButtonColors(DismissButton, _TintColor);
				SetButtonColors(ActionButton1, _TintColor);
				SetButtonColors(ActionButton2, _TintColor);
			}
		}
		
		public void SetButtonColors(UIButton button, Color color){
			button.defaultColor = color;
			button.hover = color;
			// The pressed state is the tint darkened to 70% with its alpha kept, so (1, 0.5, 0, 1)
			// becomes (0.7, 0.35, 0, 1).
			button.pressed = new Color(color.r * 0.7f, color.g * 0.7f, color.b * 0.7f, color.a);
		}
	}
}
