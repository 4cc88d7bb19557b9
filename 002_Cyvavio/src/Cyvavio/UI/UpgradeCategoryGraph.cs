/*
 * Shows one upgrade category as a grid of tappable slots and runs the two-step dialog flow for
 * buying or selling an upgrade. Setting Category rebuilds the slots and calls Refresh, which binds
 * each upgrade to its slot, draws parent-to-child edges and recomputes ActiveLevel. Tapping a slot
 * opens an info dialog. Its action button swaps it for a transaction dialog, whose back button
 * swaps it back and whose confirm button calls the vehicle's purchase or sell and then refreshes.
 * Every dialog shares the profile cached in Start and the BackButtonAction, so Start must have run
 * before a slot can open one.
 */
using System;
using System.IO;
using UnityEngine;
using Cyvavio.Models;

namespace Cyvavio.UI {
	public class UpgradeCategoryGraph : MainThreadBehaviour {
		public UIWidget PointsView;
		public UILabel PointsLabel;
		public UIGrid Grid;
		public UpgradeCategoryChoice ChoicePrefab;
		public UpgradeDialogView UpgradeDialogView;
		public Material EdgeMaterial;
		/// <summary>
		/// Local profile cached in Start. Only its UpgradePoints are read, to fill PointsLabel and
		/// to test whether a purchase can be afforded.
		/// </summary>
		private ProfileData _Profile;
		public BaseBehaviour ParentBehaviour;
		private UpgradeCategory _Category;
		
		/// <summary>
		/// Raised at the end of every Refresh pass, after ActiveLevel has been updated, so
		/// listeners see the new value.
		/// </summary>
		public event Action RefreshEvent;
		
		/// <summary>
		/// Highest grid column that holds an upgrade which is available, purchased or default. It
		/// is 0 when no upgrade qualifies.
		/// </summary>
		public int ActiveLevel { get; private set; }
		
		void Start(){
			_Profile = ProfileServiceDataReceiver.GetLocalProfile();
		}

		public UpgradeCategory Category {
			get { 
				return _Category;
			}
			set {
				// Assigning the same category again does nothing, so slots and edges are rebuilt
				// only when the category really changes. Assigning null just empties the grid and
				// skips Refresh.
				if(_Category != value){
					_Category = value;

					//Clear existing children, if any
					foreach(Transform child in Grid.transform){
						Destroy(child.gameObject);
					}

					if(_Category != null){
						// One slot is made per grid cell, not per upgrade. With maxPerLine 3 and
						// ChoiceCount 4 this creates 12 slots, so empty cells still hold positions
						// and the column/row index math in Refresh lines up.
						for(var i=0; i < Grid.maxPerLine * Category.ChoiceCount; i ++){
							var slot = NGUITools.AddChild(Grid.gameObject, ChoicePrefab.gameObject).GetComponent<UpgradeCategoryChoice>();
							slot.CategoryColor = SystemColors.ColorForCategory(_Category);
							slot.EdgeMaterial = EdgeMaterial; 

							// Every slot shares this handler. The tapped slot passes itself in,
							// and the Upgrade bound to it decides what the dialog shows.
							slot.Tapped = (UpgradeCategoryChoice sender) => {
								AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
								SetupUpgradeDialogForDisplay(sender.Upgrade);
							};
						}

						// Layout is needed here because the slots were just created. The refreshes
						// that follow a finished transaction skip it.
						Refresh(true);
					}
				}
			}
		}

		private void SetupUpgradeDialogForDisplay(Upgrade upgrade){
			// The points counter is refilled and faded in each time the info dialog opens, and it
			// is faded out again when the dialog flow ends.
			PointsLabel.text = _Profile.UpgradePoints.ToString();
			PointsView.alpha = 1.0f;

			// The atlas sprite name comes from the detail image file name, so a DetailImage of
			// Images/Boost.png gives upgrade_Boost.
			var sprite = "upgrade_" + Path.GetFileNameWithoutExtension(upgrade.DetailImage);
			// The info dialog is parented to the UI root, while the transaction dialog is parented
			// to this graph with a raised panel depth.
			var dialog = NGUITools.AddChild(NGUITools.GetRoot(gameObject), UpgradeDialogView.gameObject).GetComponent<UpgradeDialogView>();
			dialog.TintColor = SystemColors.ColorForCategory(_Category);
			dialog.transform.position = Vector3.zero;
			dialog.transform.FindChild("FrameSprite").position = new Vector3(0f, -0.15f, 0f);
			dialog.UpgradeSprite.SetAtlasSprite(dialog.UpgradeSprite.atlas.GetSprite(sprite));

			dialog.ActionButton1Label.fontStyle = FontStyle.Bold;
			dialog.TitleLabel.text = upgrade.LocalizedName.ToUpper();
			dialog.SetDescriptionText(upgrade.LocalizedDescription);
			dialog.ActionButton2.gameObject.SetActive(false);

			//Dismiss upgrade display
			dialog.DismissedButtonTapped = () => {
				// Touch stays off for the 0.25 s fade-out. It comes back only in the completion
				// callback, after the dialog is destroyed and the back button is reset to its
				// default.
				ParentBehaviour.TurnOffTouch();
				AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);

				dialog.Dismiss(0.25f, () => {
					Destroy(dialog.gameObject);
					PointsView.alpha = 0.0f;

					BackButtonAction = DefaultBackButtonAction;
					ParentBehaviour.TurnOnTouch();
				});
			};
			// The back button reuses the dismiss handler, so it closes the dialog the same way as
			// the dismiss button or a background tap.
			BackButtonAction = dialog.DismissedButtonTapped;

			//Transaction for the upgrade shown
			dialog.ActionButton1Tapped = () => {
				// The transaction dialog is built only after this dialog has faded out, and it is
				// created before this one is destroyed.
				ParentBehaviour.TurnOffTouch();
				AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

				dialog.Dismiss(0.25f, () => {
					SetupUpgradeDialogForTransaction(upgrade);
					Destroy(dialog.gameObject);
					ParentBehaviour.TurnOnTouch();
				});
			};

			//Based on the purchase state tint the buttons, set the labels for the price and the buttons etc
			switch(upgrade.State){
				// Unavailable states still show the price, on a black button. Tapping it still
				// opens the transaction dialog, which then shows the matching reason text.
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_MAXED_CATEGORY:
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_UPGRADE_COUNT:
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_REQUIRES_PARENT:
					dialog.StateLabel.text = Localization.Get("subSystemItemDetail.purchaseLabel.notAvailable").ToUpper();
					dialog.ActionButton1Label.text = upgrade.Price.ToString();
					//Force the action button to be black
					dialog.SetButtonColors(dialog.ActionButton1, Color.black);
					break;
				case UpgradeChoiceState.UCS_AVAILABLE:
					dialog.StateLabel.text = Localization.Get("subSystemItemDetail.purchaseLabel.available").ToUpper();
					dialog.ActionButton1Label.text = upgrade.Price.ToString();
					dialog.SetButtonColors(dialog.ActionButton1, SystemColors.ColorForCategory(_Category));
					break;
				// Purchased upgrades show the refund amount with a plus sign on a gray button, so
				// a ResalePrice of 40 shows +40.
				case UpgradeChoiceState.UCS_PURCHASED_SELLABLE:
					dialog.StateLabel.text = Localization.Get("subSystemItemDetail.purchaseLabel.refund").ToUpper();
					dialog.ActionButton1Label.text = string.Format("+{0}", upgrade.ResalePrice);
					dialog.SetButtonColors(dialog.ActionButton1, Color.gray);
					break;
				case UpgradeChoiceState.UCS_PURCHASED_NOT_SELLABLE:
					dialog.StateLabel.text = Localization.Get("subSystemItemDetail.purchaseLabel.equiped").ToUpper();
					dialog.ActionButton1Label.text = string.Format("+{0}", upgrade.ResalePrice);
					dialog.SetButtonColors(dialog.ActionButton1, Color.gray);
					break;
				// Default upgrades hide the action button, so no transaction dialog can be opened
				// from them.
				case UpgradeChoiceState.UCS_DEFAULT_NOT_SELLABLE:
					dialog.StateLabel.text = Localization.Get("subSystemItemDetail.purchaseLabel.fixed").ToUpper();
					dialog.ActionButton1.gameObject.SetActive(false);
					break;
				// These states leave the state label and the action button text as the prefab has
				// them.
				case UpgradeChoiceState.UCS_INVALID:
				case UpgradeChoiceState.UCS_PURCHASED_BUT_NOT_AVAILABLE:
				default:
					break;
			}

			dialog.Show(0.25f, true);
		}

		private void SetupUpgradeDialogForTransaction(Upgrade upgrade){
			// Built under this graph rather than the UI root, with its panel depth raised by one
			// so it draws over the upgrade screen.
			var dialog = NGUITools.AddChild(gameObject, UpgradeDialogView.gameObject).GetComponent<UpgradeDialogView>();
			dialog.TintColor = SystemColors.ColorForCategory(_Category);
			dialog.UpgradeSprite.enabled = false;
			dialog.transform.position = Vector3.zero;
			dialog.transform.FindChild("FrameSprite").position = new Vector3(0f, -0.15f, 0f);

			//Force higher depth so it covers the upgrade menu screen
			var panel = dialog.GetComponent<UIPanel>();
			panel.depth += 1;

			//Disable all the default touches - we want to cart to the "Dismiss dialog" button
			dialog.StateLabel.enabled = false;
			dialog.DismissButton.gameObject.SetActive(false);
			dialog.ActionButton2.gameObject.SetActive(false);

			//Labels and images
			dialog.ActionButton1Label.fontStyle = FontStyle.Normal;
			dialog.ActionButton1Label.text = Localization.Get("subSystem.alertInfoButton.left").ToUpper();
			dialog.ActionButton1IconSprite.enabled = false;
			// The left anchor is cleared so the centered pivot and the zero local position take
			// effect instead of the anchor holding the label in place.
			dialog.ActionButton1Label.leftAnchor.target = null;
			dialog.ActionButton1Label.pivot = UIWidget.Pivot.Center;
			dialog.ActionButton1Label.transform.localPosition = Vector3.zero;
			dialog.ActionButton1.transform.parent.localPosition = new Vector3(0f, dialog.ActionButton1.transform.parent.localPosition.y, 0f);

			//Dismiss transaction type
			dialog.ActionButton1Tapped = () => {
				// Going back builds a fresh info dialog for the same upgrade, so its state label
				// and price reflect the upgrade's current state.
				AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
				ParentBehaviour.TurnOffTouch();
				
				dialog.Dismiss(0.25f, () => { 
					SetupUpgradeDialogForDisplay(upgrade);
					Destroy(dialog.gameObject);
					ParentBehaviour.TurnOnTouch();
				});
			};
			BackButtonAction = dialog.ActionButton1Tapped;

			switch(upgrade.State){
				case UpgradeChoiceState.UCS_AVAILABLE:
					// If points fall short, for example 30 points against a price of 50, the error
					// text replaces the description and only the centered back button stays.
					if(_Profile.UpgradePoints < upgrade.Price){
						dialog.TitleLabel.text = string.Format(Localization.Get("subSystem.alertInfoTitle.itemNotEnoughPoints"), upgrade.LocalizedName).ToUpper();
						dialog.SetErrorText(string.Format(Localization.Get("subSystem.alertInfoMessage.itemNotEnoughPoints"), upgrade.LocalizedName));
						dialog.ActionButton1.transform.localPosition = new Vector3(0f, dialog.ActionButton1.transform.localPosition.y, 0f);
					}
					else {
						dialog.TitleLabel.text = string.Format(Localization.Get("subSystem.alertInfoTitle.purchaseItem"), upgrade.LocalizedName, upgrade.Price).ToUpper();
						dialog.SetDescriptionText(string.Format(Localization.Get("subSystem.alertInfoMessage.purchaseItem"), upgrade.LocalizedName, upgrade.Price));
						dialog.ActionButton2.gameObject.SetActive(true);
						dialog.ActionButton2Label.fontStyle = FontStyle.Normal;
						dialog.ActionButton2Label.text = Localization.Get("subSystem.alertInfoRightButton.purchaseItem").ToUpper();

						dialog.ActionButton2Tapped = () => {
							AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
							ParentBehaviour.TurnOffTouch();

							// The vehicle reports the result through this callback, and the UI
							// work inside it is handed to DispatchMain.
							upgrade.Category.Vehicle.PurchaseUpgrade(upgrade, (OperationStatus status, CategoryUpgradeTransactionType type) => {
								DispatchMain(() => {
									dialog.Dismiss(0.25f, () => {
										Destroy(dialog.gameObject);
										PointsView.alpha = 0.0f;
										
										ParentBehaviour.TurnOnTouch();
										BackButtonAction = DefaultBackButtonAction;
										
										// Only a successful purchase plays the upgrade sound and
										// refreshes the slot states. Refresh(false) skips relayout
										// because the slots already exist.
										if(status == OperationStatus.Success){
											AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiUpgrade);
											Refresh(false);
										}
									});
								});
							});
						};
					}
					break;
				case UpgradeChoiceState.UCS_PURCHASED_SELLABLE:
					dialog.TitleLabel.text = string.Format(Localization.Get("subSystem.alertInfoTitle.sellItem"), upgrade.LocalizedName).ToUpper();
					dialog.SetDescriptionText(string.Format(Localization.Get("subSystem.alertInfoMessage.sellItem"), upgrade.LocalizedName, upgrade.ResalePrice));
					dialog.ActionButton2.gameObject.SetActive(true);
					dialog.ActionButton2Label.fontStyle = FontStyle.Normal;
					dialog.ActionButton2Label.text = Localization.Get("subSystem.alertInfoRightButton.sell").ToUpper();
					dialog.ActionButton2Tapped = () => {
						AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
						ParentBehaviour.TurnOffTouch();
						
						// Selling mirrors the purchase flow, with the removal sound played on
						// success.
						upgrade.Category.Vehicle.SellUpgrade(upgrade, (OperationStatus status, CategoryUpgradeTransactionType type) => {
							DispatchMain(() => {
								dialog.Dismiss(0.25f, () => {
									Destroy(dialog.gameObject);
									PointsView.alpha = 0.0f;
									
									ParentBehaviour.TurnOnTouch();
									BackButtonAction = DefaultBackButtonAction;
									
									if(status == OperationStatus.Success){
										AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiUpgradeRemove);
										Refresh(false);
									}
								});
							});
						});
					};
					break;
				case UpgradeChoiceState.UCS_PURCHASED_NOT_SELLABLE:
					dialog.TitleLabel.text = Localization.Get("subSystem.alertInfoTitle.cannotSellItem").ToUpper();
					dialog.SetDescriptionText(Localization.Get("subSystem.alertInfoMessage.cannotSellItem"));
					// With ActionButton2 hidden, the back button is the only choice, so it is
					// moved to x = 0.
					dialog.ActionButton1.transform.localPosition = new Vector3(0f, dialog.ActionButton1.transform.localPosition.y, 0f);
					break;
				case UpgradeChoiceState.UCS_DEFAULT_NOT_SELLABLE:
					//Default upgrades can not be sold and more optimally should not show this dialog
					break;
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_MAXED_CATEGORY:
					dialog.TitleLabel.text = Localization.Get("subSystem.alertInfoTitle.slotsFull").ToUpper();
					dialog.SetDescriptionText(Localization.Get("subSystem.alertInfoMessage.slotsFull"));
					dialog.ActionButton1.transform.localPosition = new Vector3(0f, dialog.ActionButton1.transform.localPosition.y, 0f);
					break;
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_UPGRADE_COUNT:
					dialog.TitleLabel.text = string.Format(Localization.Get("subSystem.alertInfoTitle.upgradeUnavailable"), upgrade.LocalizedName).ToUpper();
					dialog.SetDescriptionText(string.Format(Localization.Get("subSystem.alertInfoMessage.upgradeUnavailable"), upgrade.LocalizedName));
					dialog.ActionButton1.transform.localPosition = new Vector3(0f, dialog.ActionButton1.transform.localPosition.y, 0f);
					break;
				case UpgradeChoiceState.UCS_NOT_AVAILABLE_REQUIRES_PARENT:
					// The text names only the first entry in Parents, even when several parents
					// are listed.
					dialog.TitleLabel.text = string.Format(Localization.Get("subSystem.alertInfoTitle.parentItemRequired"), upgrade.Parents[0].LocalizedName).ToUpper();
					dialog.SetDescriptionText(string.Format(Localization.Get("subSystem.alertInfoMessage.parentItemRequired"), upgrade.Parents[0].LocalizedName, upgrade.LocalizedName));
					dialog.ActionButton1.transform.localPosition = new Vector3(0f, dialog.ActionButton1.transform.localPosition.y, 0f);
					break;
				case UpgradeChoiceState.UCS_PURCHASED_BUT_NOT_AVAILABLE:
				case UpgradeChoiceState.UCS_INVALID:
				default:
					break;
			}

			dialog.Show(0.25f);
		}

		/// <summary>
		/// Hands its work to DispatchMain. For each upgrade it binds and refreshes the slot at
		/// index maxPerLine * Column + Row, links edges from each parent slot, and tracks the
		/// highest active column.
		/// </summary>
		public void Refresh(bool needsLayout){
			DispatchMain(() => {
				if(needsLayout){
					Grid.Reposition();
				}

				var maxActiveColumn = 0; 

				foreach(var upgrade in Category.Upgrades){
					// With maxPerLine 3, an upgrade at Column 2, Row 1 maps to grid child 7.
					var slot = Grid.GetChild(Grid.maxPerLine * upgrade.Column + upgrade.Row).GetComponent<UpgradeCategoryChoice>();
					// A slot keeps the upgrade it was first bound to. Later passes only redraw it
					// from that upgrade's current state.
					if(slot.Upgrade == null){
						slot.Upgrade = upgrade;
					}

					slot.Refresh();

					// Unavailable, invalid and purchased-but-not-available states don't raise the
					// level. For example, available or purchased upgrades in columns 0 to 2 and a
					// parent-required one in column 3 give ActiveLevel 2.
					if(upgrade.State == UpgradeChoiceState.UCS_PURCHASED_SELLABLE
					   || upgrade.State == UpgradeChoiceState.UCS_PURCHASED_NOT_SELLABLE
					   || upgrade.State == UpgradeChoiceState.UCS_DEFAULT_NOT_SELLABLE
					   || upgrade.State == UpgradeChoiceState.UCS_AVAILABLE)
					{
						if(upgrade.Column > maxActiveColumn){
							maxActiveColumn = upgrade.Column;
						}
					}


					foreach(var parent in upgrade.Parents){
						var parentSlot = Grid.GetChild(Grid.maxPerLine * parent.Column + parent.Row).GetComponent<UpgradeCategoryChoice>();
						// The containment check keeps repeated Refresh passes from adding the same
						// edge twice.
						if(!parentSlot.ContainsEdgeForChild(slot)){
							parentSlot.AddEdgeForChild(slot);
						}

						// The parent slot is refreshed after the edge check so it reflects any
						// edge just added.
						parentSlot.Refresh();
					}

				}

				ActiveLevel = maxActiveColumn;

				if(RefreshEvent != null){
					RefreshEvent();
				}
			});
		}
	}
}
