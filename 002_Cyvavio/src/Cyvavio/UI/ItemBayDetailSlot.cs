/*
 * Drives an item-bay slot that widens to show an item's name, type, description and action button,
 * and narrows again. SetExpanded chains NGUI tweens through one-shot onFinished delegates, so each
 * step starts when the previous one ends. _Transitioning blocks new calls until the last step
 * runs. Setting Item fills the labels and picks a State, whose setter colors the slot and button
 * and sets the button text. OnTransactionTapped collapses the slot and then raises
 * TappedTransaction.
 */
using System;
using Cyvavio.Models;
using UnityEngine;

namespace Cyvavio.UI
{
  public class ItemBayDetailSlot : ItemBayGenericSlot
  {
    public event System.Action<ItemBayDetailSlot> TappedTransaction;

    public UILabel ItemNameLabel;
    public UILabel ItemTypeLabel;
    public UILabel ItemDescriptionLabel;
    public UIWidget DetailContainer;
    public UISprite InfoSprite;
    public UI2DSprite UpgradeSprite;
    public UIButton ActionButton;
    public UILabel ActionButtonLabel;
    public GameObject AnimContainer;
  
    /// <summary>
    /// True from the start of SetExpanded until its final tween callback runs; while it is set,
    /// further SetExpanded calls are dropped along with their completion blocks.
    /// </summary>
    private bool _Transitioning = false;
    private GameObject _AnimInstance;
    /// <summary>
    /// Started on expand and destroyed on collapse, so the panel stops being pulled toward the
    /// expanded position.
    /// </summary>
    private SpringPanel _SpringPanel;
    private bool _Expanded = false;
    private EquipState _State;

    private static readonly int IMAGE_NGUI_DEPTH = 5;
  
    public void SetExpanded(bool expanded, GameObject anim, System.Action completionBlock)
    {
      // Does nothing when the slot is already in the requested state or a transition is running,
      // and completionBlock is then never called.
      if (_Expanded != expanded && !_Transitioning)
      {
        _Transitioning = true;
        
        _Expanded = expanded;
        if (_Expanded)
        {
          EventDelegate finalTransaction = null;
          
          // show details
          DetailContainer.gameObject.SetActive(true);
          if (anim != null)
          {
            // The animation prefab must hold at least one UISprite, because sprites[0] is read
            // without a check.
            _AnimInstance = NGUITools.AddChild(AnimContainer, anim);
            var sprites = _AnimInstance.GetComponentsInChildren<UISprite>();
            sprites[0].depth = IMAGE_NGUI_DEPTH;
          }
          
          ItemBayScrollView.Table.repositionNow = true;
          
          // move panel to center item
          UIPanel panel = ItemBayScrollView.NGUIScrollView.panel;
          // Negating the slot's position in panel space gives the panel offset that brings the
          // slot to the panel origin. y keeps the current panel value, so only x moves, and 425
          // (350 collapsed width plus 75) is then taken off. For a slot at x = 1000 the target x
          // is -1000 - 425 = -1425.
          Vector3 panelPosition = -panel.cachedTransform.InverseTransformPoint(transform.position);
          Vector3 panelLocalPosition = panel.cachedTransform.localPosition;
          panelPosition.y = panelLocalPosition.y;
          panelPosition.x = panelPosition.x - (350 + 75);
          _SpringPanel = SpringPanel.Begin(panel.cachedGameObject, panelPosition, 6.0f);
          
          // fade out sprite
          TweenAlpha infoSpriteAlphaTween = TweenAlpha.Begin(InfoSprite.gameObject, 0.25f, 0.0f);
          infoSpriteAlphaTween.SetStartToCurrentValue();
          
          // expand width of slot
          TweenWidth slotWidthTween = TweenWidth.Begin(this.GetComponent<UIWidget>(), 0.25f, 850);
          finalTransaction = new EventDelegate(() =>
          {
            TweenAlpha detailAlphaTween = TweenAlpha.Begin(DetailContainer.gameObject, 0.25f, 1.0f);
            detailAlphaTween.SetStartToCurrentValue();
            
            if(completionBlock != null)
              completionBlock();
            
            _Transitioning = false;
          });
          slotWidthTween.SetStartToCurrentValue();
          // oneShot drops the delegate after it fires, and Set replaces whatever onFinished held,
          // so earlier callbacks do not run again.
          finalTransaction.oneShot = true;
          EventDelegate.Set(slotWidthTween.onFinished, finalTransaction);
        }
        else
        {
          Destroy(_SpringPanel);
          EventDelegate shrinkSlotWidthAction = null;
          EventDelegate shrinkFinishedAction = null;
          
          // fade in sprite
          TweenAlpha infoSpriteAlphaTween = TweenAlpha.Begin(InfoSprite.gameObject, 0.25f, 1.0f);
          infoSpriteAlphaTween.SetStartToCurrentValue();

          // fade out details
          TweenAlpha detailAlphaTween = TweenAlpha.Begin(DetailContainer.gameObject, 0.25f, 0.0f);
          detailAlphaTween.SetStartToCurrentValue();

          // Runs only after the details have faded, so the animation and detail container are
          // removed once they are invisible.
          shrinkSlotWidthAction = new EventDelegate(() =>
          {
            // hide details
            if (_AnimInstance != null)
              NGUITools.DestroyImmediate(_AnimInstance);
            DetailContainer.gameObject.SetActive(false);
          
            // shrink width of slot
          
            var slotTween = TweenWidth.Begin(GetComponent<UIWidget>(), 0.25f, 350);
            // Repositioning after the shrink lets neighboring slots close the gap left by the
            // narrower slot.
            shrinkFinishedAction = new EventDelegate((() =>
            {
              // reposition table
              ItemBayScrollView.Table.Reposition();
              // completion block
              if(completionBlock != null)
                completionBlock();
              // transition complete
              _Transitioning = false;
            }));
            slotTween.SetStartToCurrentValue();
            shrinkFinishedAction.oneShot = true;
            EventDelegate.Set(slotTween.onFinished, shrinkFinishedAction);
          });
          shrinkSlotWidthAction.oneShot = true;
          EventDelegate.Set(detailAlphaTween.onFinished, shrinkSlotWidthAction);
        }
      }
    }
  
    public bool IsExpanded()
    {
      return _Expanded;
    }
  
    public override EquipState State
    {
      get { return _State; }
      set
      {
        _State = value;
        switch (_State)
        {
          case EquipState.Equipped:
            UpgradeSprite.enabled = false;
            ItemSprite.alpha = 1.0f;
            // Hard-equipped items show FIXED instead of UNEQUIP.
            ActionButtonLabel.text = Item.EquipState == ItemEquipState.IES_HARD_EQUIPPED ? "FIXED" : "UNEQUIP";
            this.GetComponent<UISprite>().color = SystemColors.EquippedArmorySlot;
            SetButtonColors(ActionButton, SystemColors.UnequippedArmorySlot2);
            break;
          case EquipState.Unequipped:
          case EquipState.Locked:
            // Items still for purchase show the upgrade sprite, a nearly transparent item image
            // (alpha 0.01) and their price on the button. Owned items show EQUIP. Locked is drawn
            // the same way as Unequipped.
            UpgradeSprite.enabled = Item.OwnershipState == ItemOwnershipState.IOS_CAN_BE_PURCHASED;
            ItemSprite.alpha = Item.OwnershipState == ItemOwnershipState.IOS_CAN_BE_PURCHASED ? 0.01f : 1.0f;
            ActionButtonLabel.text = Item.OwnershipState == ItemOwnershipState.IOS_CAN_BE_PURCHASED
              ? Item.Price.ToString()
              : "EQUIP";
            this.GetComponent<UISprite>().color = SystemColors.UnequippedArmorySlot2;
            SetButtonColors(ActionButton, SystemColors.EquippedArmorySlot);
            break;
        }
      }
    }
  
    public override BayItem Item
    {
      get { return base.Item; }
      set
      {
        base.Item = value;
        // value must not be null here, because the labels read its fields. Every equipped variant
        // maps to Equipped and any other equip state maps to Unequipped, so this setter never
        // picks Locked.
        ItemNameLabel.text = base.Item.LocalizedName.ToUpper();
        ItemTypeLabel.text = base.Item.Type.ToUpper();
        ItemDescriptionLabel.text = base.Item.LocalizedDescription;
        switch (base.Item.EquipState)
        {
          case ItemEquipState.IES_LAST_EQUIPPED:
          case ItemEquipState.IES_HARD_EQUIPPED:
          case ItemEquipState.IES_EQUIPPED:
            State = EquipState.Equipped;
            break;
          default:
            State = EquipState.Unequipped;
            break;
        }
      }
    }
  
    private void SetButtonColors(UIButton button, Color color)
    {
      button.defaultColor = color;
      button.hover = color;
      // Pressed is the same color at 70% brightness with alpha kept; for example, (1, 0.5, 0, 1)
      // becomes (0.7, 0.35, 0, 1).
      button.pressed = new Color(color.r * 0.7f, color.g * 0.7f, color.b * 0.7f, color.a);
    }

    public void OnTransactionTapped()
    {
      // If a transition is running, the collapse is ignored, but the event is still raised.
      SetExpanded(false, null, null);
    
      if (TappedTransaction != null)
        TappedTransaction(this);
    }
  }
}
