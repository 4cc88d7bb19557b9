/*
 * Runs the armory screen for the static Vehicle. It binds the vehicle's item bays to
 * ItemBayContainer and turns slot taps into purchase, equip and unequip calls on the vehicle,
 * reporting each outcome in a red dialog built from the DialogView prefab. In overview mode a tap
 * on a bay focuses it and switches to the attack or support edit mode. In an edit mode taps expand
 * or collapse detail slots, using the animation object looked up by item id. Dialogs take over
 * BackButtonAction and put _BackAction back when dismissed, and touch is switched off around
 * animated transitions and back on in their completion callbacks.
 */
using System;
using UnityEngine;
using Cyvavio;
using Cyvavio.UI;
using Cyvavio.Models;
using System.Collections.Generic;

public class GarageItemBayBehaviour : BaseBehaviour
{
    /// <summary>
    /// Static and read in WillTransitionIn without a null check, so it must be assigned before this
    /// scene transitions in.
    /// </summary>
    public static Vehicle Vehicle;
    public ConnectionLostAlert ConnectionLostAlert;
    public ArmoryProTipView ProTipView;
    public UIWidget BaysContainer;
    public UILabel BackButtonLabel;
    public UISprite Background;
    public UILabel TitleLabel;
    public UIWidget PointsView;
    public UILabel PointsLabel;
    public List<ItemAnimPrefab> animationList;
    public ItemBayContainer ItemBayContainer;
    public UpgradeDialogView DialogView;
    /// <summary>
    /// Filled from animationList on each transition-in, keyed by GameItemId cast to byte, so ids
    /// above 255 wrap (256 becomes 0). Expand and collapse look up slot.Item.Id here, and an id
    /// with no entry throws KeyNotFoundException.
    /// </summary>
    Dictionary<byte, GameObject> animDict; 
	
    /// <summary>
    /// Duration in seconds shared by dialog show and dismiss and by the background and pro tip
    /// tweens.
    /// </summary>
    private const float _TweenTime = 0.25f;
    private ProfileData _Profile;
    /// <summary>
    /// The detail slot currently expanded in an edit mode, or null. HandleSlotTapped ignores taps
    /// on other slots while one is expanded, so at most one is expanded at a time.
    /// </summary>
    private ItemBayDetailSlot _ExpandedSlot;
    /// <summary>
    /// Collapses the given slot, then runs the optional completion block only after the collapse
    /// animation has finished.
    /// </summary>
    private Action<ItemBayDetailSlot, Action> _ExpandedSlotCollapseAction;
    /// <summary>
    /// The screen's own back behaviour; every dialog restores BackButtonAction to it when
    /// dismissed.
    /// </summary>
    private Action _BackAction;
    private Action<Vehicle> _connectionLostAction;

    /// <summary>
    /// PlayerPrefs flag that reads 0 until the armory has been entered once.
    /// </summary>
    private static readonly string KEY_DID_VISIT_ARMORY = "key.DidVisitArmory";

    protected override void WillTransitionIn()
    {
        Camera.main.GetComponent<UICamera>().MultiTouchProcessing = UICamera.MultiTouchProcessingMode.ProcessFirst;

        // Read once per transition-in; every points label later in this class reads UpgradePoints
        // from this same object.
        _Profile = ProfileServiceDataReceiver.GetLocalProfile();
        BackButtonLabel.text = Localization.Get("armory.topBarLeftItem.back").ToUpper();
        TitleLabel.text = Localization.Get("armory.title").ToUpper();

        ItemBayContainer.ItemBays = Vehicle.ItemBays;
        ItemBayContainer.Tapped += HandleSlotTapped;
        ItemBayContainer.TappedTransaction += HandleTappedTransaction;
        ItemBayContainer.OperationModeChanged += HandleBayOperationModeChanged;
        ItemBayContainer.OperationModeWillChange += HandleOperationModeWillChange;

        // Adding a duplicate GameItemId throws ArgumentException here, which aborts the rest of
        // WillTransitionIn.
        animDict = new Dictionary<byte, GameObject> ();
        foreach (ItemAnimPrefab item in animationList) 
        {
            animDict.Add((byte)item.GameItemId, item.gameObject);
            DAS.Info("GarageItemBayBehaviour", item.GameItemId.ToString());
        }

        _ExpandedSlotCollapseAction = (slot, completionBlock) =>
        {
            // The completion clears _ExpandedSlot, turns touch back on and removes the drag hook
            // set when the slot expanded. The optional completion block runs last, so a caller can
            // change mode only after the slot is fully collapsed.
            slot.SetExpanded(false, animDict[slot.Item.Id], () => {
                _ExpandedSlot = null;
                TurnOnTouch();
                slot.ItemBayScrollView.NGUIScrollView.ShouldStartDragging = null;

                if (completionBlock != null)
                {
                    completionBlock();
                }
            });
        };

        // In an edit mode, back returns to overview, collapsing any expanded slot first. In
        // overview it saves the vehicle and pops the scene. Touch stays off in both paths:
        // HandleBayOperationModeChanged turns it back on after the switch to overview, and the
        // overview path leaves the scene.
        _BackAction = () => 
        {
            if (ItemBayContainer.OperationMode != ItemBayContainer.Mode.Overview)
            {
                TurnOffTouch();
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);

                if (_ExpandedSlot != null)
                {
                    _ExpandedSlotCollapseAction(_ExpandedSlot, () => {
                        ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
                    });
                }
                else
                {
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
                }
            }
            else
            {
                TurnOffTouch();
                // The scene is popped only from inside the SaveState callback, whatever value that
                // callback receives.
                Vehicle.SaveState(s => {
                    DispatchMain(() => {
                        if (ProTipView != null && ProTipView.gameObject != null)
                        {
                            // The pro tip view is destroyed explicitly before popping.
                            Destroy(ProTipView.gameObject);
                        }

                        PopScene(null, null);
                    });
                });
            }
        };
        // Installs the screen's back behaviour in the base class hook that dialogs swap out
        // temporarily.
        BackButtonAction = _BackAction;

        // Dismissing the connection-lost alert leaves the screen without saving the vehicle state,
        // unlike the overview back path.
        ConnectionLostAlert.DismissButtonTapped += (alert) =>
        {
            ConnectionLostAlert.Dismiss(() =>
            {
                if (ProTipView != null && ProTipView.gameObject != null)
                {
                    Destroy(ProTipView.gameObject);
                }

                PopScene(null, null);
            });
        };
        // Runs on every connection-state change but shows the alert only when the state is not
        // Connected, passing the work through DispatchMain.
        _connectionLostAction = (Vehicle vehicle) => {
            if (vehicle.ConnectionState != Cyvavio.ConnectionState.Connected)
            {
                DispatchMain(() => {
                    ConnectionLostAlert.Show(vehicle.Name);
                });
            }
        };
        // Kept in a field so that WillTransitionOut can remove this same delegate instance.
        Vehicle.ConnectionStateEvent += _connectionLostAction;
    }

    protected override void DidTransitionIn()
    {
        // The flag is set and saved before the pro tip expands, so the expanded tip appears only
        // on the first visit recorded in these prefs.
        if (PlayerPrefs.GetInt(KEY_DID_VISIT_ARMORY, 0) == 0)
        {
            PlayerPrefs.SetInt(KEY_DID_VISIT_ARMORY, 1);
            PlayerPrefs.Save();

            if (ProTipView != null)
            {
                ProTipView.State = ArmoryProTipView.ViewState.Expanded;
            }
        }
    }

    protected override void WillTransitionOut()
    {
        BackButtonAction = DefaultBackButtonAction;
        // Unsubscribes the handler added in WillTransitionIn, so a connection change after leaving
        // no longer shows the alert.
        Vehicle.ConnectionStateEvent -= _connectionLostAction;
    }

    /// <summary>
    /// Handles a tap on an item in an edit mode by testing the item's states in a fixed order:
    /// purchasable, IES_CAN_EQUIP, IES_EQUIPPED, IES_LAST_EQUIPPED, hard-equipped ownership, then
    /// IES_CAN_NOT_EQUIP. The first match wins, and an item that matches none does nothing. Equips
    /// always target ItemBayContainer.FocusSlot.Index, the bay position chosen in overview. Because
    /// ownership is checked first, a purchasable item reaches the equip branches only through the
    /// retry after a successful purchase.
    /// </summary>
    private void HandleTappedTransaction(ItemBayGenericSlot slot)
    {
        // The slot collapsed itself on the tap: it is no longer the expanded one, and a drag no
        // longer collapses it.
        _ExpandedSlot = null;
        slot.ItemBayScrollView.NGUIScrollView.ShouldStartDragging = null;
        // Any bay type other than Attack maps to "Support". The word is spliced into localization
        // keys, for example "armoryBaySlotAlert.message.lastItemInSlotWeaponMessage".
        string symbolicType = (slot.Item.Bay.Type == Cyvavio.Models.ItemBay.SymbolicType.Attack) ? "Weapon" : "Support";
        // Keeps the tapped item so that it can be assigned back to the slot after an asynchronous
        // purchase.
        BayItem transactionItem = slot.Item;

        if (transactionItem.OwnershipState == ItemOwnershipState.IOS_CAN_BE_PURCHASED)
        {
            // A balance equal to the price is enough. With 40 points and a price of 50, only the
            // not-enough-points dialog is shown.
            if (_Profile.UpgradePoints < slot.Item.Price)
            {
                DisplayDialog(
                    Localization.Get("armoryBaySlotAlert.message.purchaseNotEnoughPointsTitle").ToUpper(),
                    string.Format(Localization.Get("armoryBaySlotAlert.message.purchaseNotEnoughPointsMessage"), slot.Item.LocalizedName),
                    Localization.Get("armory.errorAlertButton.back").ToUpper()
                );
            }
            else
            {
                // The second button starts the purchase, and the dialog stays open until the
                // result arrives so that it can be reused for the outcome.
                DisplayDialog(
                    string.Format(Localization.Get("armoryBaySlotAlert.message.PurchaseItemTitle"), slot.Item.LocalizedName).ToUpper(),
                    string.Format(Localization.Get("armoryBaySlotAlert.message.PurchaseItemMessage"), slot.Item.LocalizedName, slot.Item.Price),
                    Localization.Get("armoryBay.button.back").ToUpper(),
                    Localization.Get("armoryBaySlotAlert.otherButton.PurchaseItem").ToUpper(),
                    (d) =>
                {
                    // The purchase completes in a callback; the UI updates for its result go
                    // through DispatchMain.
                    Vehicle.PurchaseItem(slot.Item, (status) =>
                        {
                            DispatchMain(() => 
                                {
                                    if (status == Cyvavio.OperationStatus.Success)
                                    {
                                        // Dismisses the dialog through the same path as its cancel
                                        // button, restoring touch and _BackAction.
                                        d.ActionButton1Tapped();
                                        PointsLabel.text = _Profile.UpgradePoints.ToString();
                                        slot.Item = transactionItem;

                                        // When the focus slot holds a hard-equipped item the retry
                                        // is skipped, and the bought item stays unequipped.
                                        if (ItemBayContainer.FocusSlot.Item == null || ItemBayContainer.FocusSlot.Item.EquipState != ItemEquipState.IES_HARD_EQUIPPED)
                                        {
                                            // Now that the item is purchased, handle the tap again and attempt equip
                                            HandleTappedTransaction(slot);
                                        }
                                    }
                                    else
                                    {
                                        // On failure the open purchase dialog is reused as an
                                        // error: the second button is hidden and the first becomes
                                        // a back button.
                                        d.ActionButton2.gameObject.SetActive(false);
                                        d.TitleLabel.text = Localization.Get("armory.errorAlert.title").ToUpper();
                                        d.SetDescriptionText(Localization.Get("armory.errorAlertMessage.purchase").ToUpper());
                                        d.ActionButton1Label.text = Localization.Get("armory.errorAlertButton.back").ToUpper();
                                    }
                                });
                        });
                });
            }
        }
        else if (transactionItem.EquipState == ItemEquipState.IES_CAN_EQUIP)
        {
            // Equips into the bay position being edited. On failure, a hard-equipped item in the
            // focus slot gets its own explanation; an empty or other focus slot gets the plain error.
            if (Vehicle.EquipItem(ItemBayContainer.FocusSlot.Index, transactionItem) == Cyvavio.OperationStatus.Success)
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiItemMountSecondary);

                // Setting OperationMode to Overview fires the container's mode events, which
                // handle the title, the points view and touch.
                slot.State = Cyvavio.UI.ItemBayGenericSlot.EquipState.Equipped;
                ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
            }
            else if (ItemBayContainer.FocusSlot.Item != null && ItemBayContainer.FocusSlot.Item.EquipState == ItemEquipState.IES_HARD_EQUIPPED)
            {
                DisplayDialog(
                    Localization.Get("armoryBaySlotAlert.title.equipInFixedSlotTitle").ToUpper(),
                    string.Format(Localization.Get("armoryBaySlotAlert.message.equipInFixedSlotMessage"), ItemBayContainer.FocusSlot.Item.LocalizedName, transactionItem.LocalizedName),
                    Localization.Get("armoryBay.button.back").ToUpper()
                );
            }
            else
            {
                DisplayDialog(
                    Localization.Get("armory.errorAlert.title").ToUpper(),
                    string.Format(Localization.Get("armory.errorAlertMessage.equip"), transactionItem.LocalizedName),
                    Localization.Get("armoryBay.button.back").ToUpper()
                );
            }
        }
        else if (transactionItem.EquipState == ItemEquipState.IES_EQUIPPED)
        {
            // For an item equipped on the vehicle, the slot's shown state decides the action. An
            // Equipped slot unequips the item. An Unequipped slot equips it at the focus position,
            // so a failure there reports the "move" error.
            if (slot.State == Cyvavio.UI.ItemBayGenericSlot.EquipState.Equipped)
            {
                if (Vehicle.UnequipItem(transactionItem) == Cyvavio.OperationStatus.Success)
                {
                    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiItemMountSecondaryRemove);

                    slot.State = Cyvavio.UI.ItemBayGenericSlot.EquipState.Unequipped;
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
                }
                else
                {
                    DisplayDialog(
                        Localization.Get("armory.errorAlert.title").ToUpper(),
                        Localization.Get("armory.errorAlertMessage.unequip"),
                        Localization.Get("armoryBay.button.back").ToUpper()
                    );
                }
            }
            else if (slot.State == Cyvavio.UI.ItemBayGenericSlot.EquipState.Unequipped)
            {
                if (Vehicle.EquipItem(ItemBayContainer.FocusSlot.Index, transactionItem) == Cyvavio.OperationStatus.Success)
                {
                    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiItemMountSecondary);

                    slot.State = Cyvavio.UI.ItemBayGenericSlot.EquipState.Equipped;
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
                }
                else
                {
                    DisplayDialog(
                        Localization.Get("armory.errorAlert.title").ToUpper(),
                        string.Format(Localization.Get("armory.errorAlertMessage.move"), transactionItem.LocalizedName),
                        Localization.Get("armoryBay.button.back").ToUpper()
                    );
                }
            }
        }
        else if (transactionItem.EquipState == ItemEquipState.IES_LAST_EQUIPPED)
        {
            // The last equipped item of its kind is never unequipped from here. Shown as equipped,
            // it gets an explanation. If its bay type differs from the edit mode, the move is
            // refused. Only otherwise is an equip attempted. The bay type and mode are compared as
            // ints, so this relies on Attack lining up numerically with EditAttackBay and the
            // support values doing the same.
            if (slot.State == Cyvavio.UI.ItemBayGenericSlot.EquipState.Equipped)
            {
                DisplayDialog(
                    Localization.Get("armoryBaySlotAlert.message.lastItemInSlotTitle").ToUpper(),
                    Localization.Get(string.Format("armoryBaySlotAlert.message.lastItemInSlot{0}Message", symbolicType)),
                    Localization.Get("armoryBay.button.back").ToUpper()
                );
            }
            else if ((int)transactionItem.Bay.Type != (int)ItemBayContainer.OperationMode)
            {
                DisplayDialog(
                    Localization.Get("armory.errorAlert.title").ToUpper(),
                    Localization.Get(string.Format("armoryBaySlotAlert.message.last{0}ItemMovedToDifferentBayMessage", symbolicType)),
                    Localization.Get("armory.errorAlertButton.back").ToUpper()
                );
            }
            else if (slot.State == Cyvavio.UI.ItemBayGenericSlot.EquipState.Unequipped)
            {
                if (Vehicle.EquipItem(ItemBayContainer.FocusSlot.Index, transactionItem) == Cyvavio.OperationStatus.Success)
                {
                    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiItemMountSecondary);

                    slot.State = Cyvavio.UI.ItemBayGenericSlot.EquipState.Equipped;
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.Overview;
                }
                else if (transactionItem.EquipState == ItemEquipState.IES_LAST_EQUIPPED)
                {
                    // The state is read again after the failed equip, and the message type comes
                    // from EquippedBayId rather than from the bay the item is listed under.
                    string transactionItemSymbolicType = (transactionItem.EquippedBayId == Cyvavio.Models.ItemBay.SymbolicType.Attack) ? "Weapon" : "Support";
                    DisplayDialog(
                        Localization.Get("armoryBaySlotAlert.message.lastItemMovedToDifferentBayTitle").ToUpper(),
                        Localization.Get(string.Format("armoryBaySlotAlert.message.last{0}ItemMovedToDifferentBayMessage", transactionItemSymbolicType)),
                        Localization.Get("armory.errorAlertButton.back").ToUpper()
                    );
                }
                else
                {
                    DisplayDialog(
                        Localization.Get("armory.errorAlert.title").ToUpper(),
                        string.Format(Localization.Get("armory.errorAlertMessage.equip"), transactionItem.LocalizedName),
                        Localization.Get("armory.errorAlertButton.back").ToUpper()
                    );
                }
            }
        }
        else if (transactionItem.OwnershipState == ItemOwnershipState.IOS_HARD_EQUIPPED)
        {
            // A hard-equipped item only gets an explanation; nothing is changed on the vehicle.
            DisplayDialog(
                string.Format(Localization.Get("armoryBaySlotAlert.title.hardEquipItemTitle"), transactionItem.LocalizedName).ToUpper(),
                string.Format(Localization.Get("armoryBaySlotAlert.message.equipFixedItemMessage"), transactionItem.LocalizedName),
                Localization.Get("armoryBay.button.back").ToUpper()
            );
        }
        else if (transactionItem.EquipState == ItemEquipState.IES_CAN_NOT_EQUIP
            && ItemBayContainer.FocusSlot.Item != null && ItemBayContainer.FocusSlot.Item.EquipState == ItemEquipState.IES_HARD_EQUIPPED)
        {
            // An item that can't be equipped gets a dialog only when the focus slot holds a
            // hard-equipped item; otherwise the tap does nothing.
            DisplayDialog(
                Localization.Get("armoryBaySlotAlert.title.equipInFixedSlotTitle").ToUpper(),
                string.Format(
                    Localization.Get("armoryBaySlotAlert.message.equipInFixedSlotMessage"),
                    ItemBayContainer.FocusSlot.Item.LocalizedName,
                    transactionItem.LocalizedName
                ),
                Localization.Get("armoryBay.button.back").ToUpper()
            );
        }
    }

    /// <summary>
    /// A tap in overview either explains a locked bay or focuses the bay and enters its edit mode.
    /// A tap in an edit mode expands a detail slot when none is expanded, collapses the expanded
    /// slot when that slot is tapped again, and is ignored on any other slot.
    /// </summary>
    private void HandleSlotTapped(ItemBayGenericSlot slot)
    {
        if (ItemBayContainer.OperationMode == ItemBayContainer.Mode.Overview)
        {
            // In overview the tapped slot must be an ItemBaySlot; any other type throws
            // InvalidCastException.
            if (((ItemBaySlot)slot).State == Cyvavio.UI.ItemBayGenericSlot.EquipState.Locked)
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);
                // Built like the dialogs of DisplayDialog but with a fixed title and message and
                // one centered button. It is a child of this GameObject, and its panel depth is
                // raised by one so it draws above the screen.
                UpgradeDialogView dialog = NGUITools.AddChild(gameObject, DialogView.gameObject).GetComponent<UpgradeDialogView>();
                dialog.TitleLabel.text = Localization.Get("armoryView.alertView.purchaseSlotTitle").ToUpper();
                dialog.SetDescriptionText(string.Format(Localization.Get("armoryView.alertView.purchaseSlotMessage"), slot.ItemBayScrollView.DataSource.LocalizedName));
                dialog.TintColor = Color.red;
                dialog.UpgradeSprite.enabled = false;
                dialog.transform.position = Vector3.zero;
                // Requires the prefab to have a child named "FrameSprite"; otherwise FindChild
                // returns null and this line throws.
                dialog.transform.FindChild("FrameSprite").position = new Vector3(0, -0.15f, 0);
                dialog.GetComponent<UIPanel>().depth += 1;
                dialog.StateLabel.enabled = false;
                dialog.DismissButton.gameObject.SetActive(false);
                dialog.ActionButton2.gameObject.SetActive(false);
                dialog.ActionButton1Label.fontStyle = FontStyle.Normal;
                dialog.ActionButton1Label.text = Localization.Get("subSystem.alertInfoButton.left").ToUpper();
                dialog.ActionButton1IconSprite.enabled = false;
                dialog.ActionButton1Label.leftAnchor.target = null;
                dialog.ActionButton1Label.pivot = UIWidget.Pivot.Center;
                dialog.ActionButton1Label.transform.localPosition = Vector3.zero;
                // Centers the button row horizontally and the button within it, since the second
                // button is hidden.
                dialog.ActionButton1.transform.parent.localPosition = new Vector3(0, dialog.ActionButton1.transform.parent.localPosition.y, 0);
                dialog.ActionButton1.transform.localPosition = Vector3.zero;
                dialog.ActionButton1Tapped = () =>
                {
                    AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);

                    // Touch stays off during the dismiss tween and is turned back on only after
                    // the dialog is destroyed.
                    TurnOffTouch();
                    dialog.Dismiss(_TweenTime, () =>
                    {
                        Destroy(dialog.gameObject);
                        TurnOnTouch();
                        BackButtonAction = _BackAction;
                    });
                };
                // While the dialog is up, the back button dismisses it like its only button.
                BackButtonAction = dialog.ActionButton1Tapped;

                TurnOffTouch();
                dialog.Show(_TweenTime, true, () =>
                {
                    TurnOnTouch();
                });
            }
            else
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

                TurnOffTouch();
                if (ProTipView != null)
                {
                    // Fades the pro tip out from its current alpha, so a fade that is interrupted
                    // doesn't jump. HandleBayOperationModeChanged fades it back in on return to
                    // overview.
                    var tweenAlpha = TweenAlpha.Begin(ProTipView.gameObject, _TweenTime, 0);
                    tweenAlpha.SetStartToCurrentValue();
                }
                
                // Must be set before the mode changes, because HandleBayOperationModeChanged reads
                // FocusSlot for the title and the equip branches read its Index.
                ItemBayContainer.FocusSlot = slot;
                // Every bay type other than Attack opens the support edit mode.
                if (slot.ItemBayScrollView.DataSource.Type == Cyvavio.Models.ItemBay.SymbolicType.Attack)
                {
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.EditAttackBay;
                }
                else
                {
                    ItemBayContainer.OperationMode = ItemBayContainer.Mode.EditSupportBay;
                }
            }
        }
        else
        {
            ItemBayDetailSlot detailSlot = (ItemBayDetailSlot)slot;
            if (_ExpandedSlot == null)
            {
                AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

                TurnOffTouch();
                _ExpandedSlot = detailSlot;
                // Touch comes back on only when the expand animation ends; the lookup throws if
                // the item's id has no animation entry.
                detailSlot.SetExpanded(true, animDict[slot.Item.Id], () =>
                {
                    TurnOnTouch();

                });
                // The first drag attempt on the scroll view collapses the expanded slot instead,
                // and returning false stops that drag. The collapse completion removes this hook.
                detailSlot.ItemBayScrollView.NGUIScrollView.ShouldStartDragging = (s) =>
                {
                    _ExpandedSlotCollapseAction(detailSlot, null);
                    return false;
                };
            }
            else if (_ExpandedSlot == detailSlot)
            {
                // This path does not turn touch off before collapsing, but the collapse completion
                // still turns it on.
                _ExpandedSlotCollapseAction(detailSlot, null);
            }
        }
    }

    /// <summary>
    /// Public entry point that always runs the screen's own back behaviour, even while a dialog has
    /// replaced BackButtonAction.
    /// </summary>
    public void OnBackButtonPressed()
    {
        _BackAction();
    }

    /// <summary>
    /// Shows a red dialog whose first button always cancels. A second button appears only when both
    /// actionLabel and action are given, and it passes the dialog to action without dismissing it,
    /// so the action must dismiss or change it. This method does not turn touch off, but the end of
    /// the show tween turns it on.
    /// </summary>
    private void DisplayDialog(string title, string description, string cancelLabel, string actionLabel = null, Action<UpgradeDialogView> action = null)
    {
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuClick);

        UpgradeDialogView dialog = NGUITools.AddChild(gameObject, DialogView.gameObject).GetComponent<UpgradeDialogView>();
        dialog.TitleLabel.text = title;
        dialog.SetDescriptionText(description);
        dialog.TintColor = Color.red;
        dialog.UpgradeSprite.enabled = false;
        dialog.transform.position = Vector3.zero;
        dialog.transform.FindChild("FrameSprite").position = new Vector3(0, -0.15f, 0);
        dialog.GetComponent<UIPanel>().depth += 1;
        dialog.StateLabel.enabled = false;
        dialog.DismissButton.gameObject.SetActive(false);
        // Centers the button row; when a second button is shown, the first button keeps its prefab
        // position within the row.
        dialog.ActionButton1.transform.parent.localPosition = new Vector3(0, dialog.ActionButton1.transform.parent.localPosition.y, 0);
        dialog.ActionButton1Label.leftAnchor.target = null;
        dialog.ActionButton1Label.pivot = UIWidget.Pivot.Center;
        dialog.ActionButton1Label.transform.localPosition = Vector3.zero;
        dialog.ActionButton1Label.fontStyle = FontStyle.Normal;
        dialog.ActionButton1Label.text = cancelLabel;
        dialog.ActionButton1IconSprite.enabled = false;
        // Cancel dismisses the dialog, destroys it, re-enables touch and restores _BackAction.
        // Calling it is also how the purchase success path closes the dialog.
        dialog.ActionButton1Tapped = () =>
        {
            AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);

            dialog.Dismiss(_TweenTime, () =>
            {
                Destroy(dialog.gameObject);
                TurnOnTouch();
                BackButtonAction = _BackAction;
            });
        };

        if (action != null && actionLabel != null)
        {
            dialog.ActionButton2.gameObject.SetActive(true);
            dialog.ActionButton2Label.text = actionLabel;
            dialog.ActionButton2Label.fontStyle = FontStyle.Normal;
            dialog.ActionButton2Tapped = () =>
            {
                action(dialog);
            };
        }
        else
        {
            dialog.ActionButton2.gameObject.SetActive(false);
            // With no second button, the first is moved to the center of the row.
            dialog.ActionButton1.transform.localPosition = Vector3.zero;
        }

        // While the dialog is up, the back button cancels it.
        BackButtonAction = dialog.ActionButton1Tapped;
        dialog.Show(_TweenTime, true, () =>
        {
            TurnOnTouch();
        });
    }

    private void HandleOperationModeWillChange(ItemBayContainer.Mode mode)
    {
        // Hides the points view as soon as a switch to overview starts, before the change
        // completes.
        if (mode == ItemBayContainer.Mode.Overview)
        {
            PointsView.alpha = 0;
        }
    }

    private void HandleBayOperationModeChanged(ItemBayContainer.Mode mode)
    {
        // Every mode change forgets the expanded slot without animating it; the back action
        // collapses the slot first, so that path never leaves one expanded.
        _ExpandedSlot = null;

        if (mode == ItemBayContainer.Mode.Overview)
        {
            BackButtonLabel.text = Localization.Get("armory.topBarLeftItem.back").ToUpper();
            TitleLabel.text = Localization.Get("armory.title").ToUpper();
            // Tweens the background toward black from its current color.
            var tweenColor = TweenColor.Begin(Background.gameObject, _TweenTime, Color.black);
            tweenColor.SetStartToCurrentValue();

            if (ProTipView != null)
            {
                var tweenAlpha = TweenAlpha.Begin(ProTipView.gameObject, _TweenTime, 1);
                tweenAlpha.SetStartToCurrentValue();
                // Touch is turned back on only when the pro tip finishes fading in; without a pro
                // tip it is turned back on straight away.
                EventDelegate.Add(tweenAlpha.onFinished, new EventDelegate(() => TurnOnTouch()), true);
            }
            else
            {
                TurnOnTouch();
            }
        }
        else
        {
            // Entering an edit mode turns touch back on at once; the title comes from the focus
            // slot's bay, so FocusSlot must already be set.
            TurnOnTouch();
            TitleLabel.text = ItemBayContainer.FocusSlot.ItemBayScrollView.DataSource.LocalizedName.ToUpper();
            BackButtonLabel.text = Localization.Get("armorySlot.button.back").ToUpper();
            var tweenColor = TweenColor.Begin(Background.gameObject, _TweenTime, Color.black);
            tweenColor.SetStartToCurrentValue();

            // Points are shown only in the edit modes, refreshed from the cached profile each time
            // one is entered.
            PointsLabel.text = _Profile.UpgradePoints.ToString();
            PointsView.alpha = 1f;
        }
    }
}
