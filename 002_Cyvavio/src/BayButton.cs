/*
 * Drives a touch button that cycles through a list of game items and fires the current one. NGUI
 * trigger events set press and drag flags. While the button is held and not dragged, Update counts
 * hold time, and once that time passes the item's activation delay it reports a start action; a
 * release reports a stop. A horizontal swipe reports a switch left or right instead. Setup shows
 * the chosen item in the middle slot, with its wrap-around neighbours on either side, and sets the
 * button's look from the item and bay states. AddAction must have supplied the callback before any
 * touch reaches these handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BayButton : MonoBehaviour 
{
    public UIEventTrigger swipeTrigger;
    /// <summary>
    /// Start appends the three slots to this list in the order 1, 2, 3.
    /// </summary>
    public List<GameObject> scrollItems = new List<GameObject>();
    
    GameObject scrollItem1;
    GameObject scrollItem2;
    GameObject scrollItem3;
    
    public UIButton GamePadBayButton;
    public UISprite ButtonSprite;
    public GameObject LeftArrowSprite;
    public GameObject RightArrowSprite;
	
    /// <summary>
    /// Set by the first swipe of a press, so later drag events in that press add no more switches
    /// and no hold time builds up; cleared on release.
    /// </summary>
    private bool isDragging;
    private bool isPressed;
    /// <summary>
    /// Seconds held in the current press, counted only while not dragging; reset to zero on
    /// release.
    /// </summary>
    private float PressedTime;
    /// <summary>
    /// True from the start action until release, so the start is sent only once per press and a
    /// stop only ever follows a start.
    /// </summary>
    private bool isFiring;
    /// <summary>
    /// Fixed extra hold added to every item's activation delay.
    /// </summary>
    private static readonly float BUTTON_PRESS_DELAY = 0.1f;
    private GameItem CurrentGameItem;
    private GameObject ButtonBG;
    /// <summary>
    /// Stored by Setup even before Start; Start passes it back to Setup once the slots are found.
    /// </summary>
    private List<GameItem> GameItems;
    /// <summary>
    /// Before Start has looked up the slots, Setup only stores data and skips every visual update.
    /// </summary>
    private bool isInitialized = false;

    private Action<BayAction> _Action;


    void Start() 
    {
        PressedTime = 0f;
        isDragging = false;
        isFiring = false;
        isPressed = false;

        // The trigger binds handlers by method name, so renaming any of these three private
        // methods needs the matching string changed.
        swipeTrigger = gameObject.GetComponent<UIEventTrigger>();
        swipeTrigger.onDragOver.Add(new EventDelegate(this, "DetectSwipeDirection"));
        swipeTrigger.onRelease.Add(new EventDelegate(this, "OnButtonRelease"));
        swipeTrigger.onPress.Add(new EventDelegate(this, "OnButtonPress"));
        
        // Each path must exist under this object, or .gameObject throws a NullReferenceException
        // here.
        scrollItem1 = transform.Find("SwipePanel/BayScrollItem1").gameObject;
        scrollItem2 = transform.Find("SwipePanel/BayScrollItem2").gameObject;
        scrollItem3 = transform.Find("SwipePanel/BayScrollItem3").gameObject;

        ButtonBG = transform.Find("ButtonBG").gameObject;
        
        scrollItems.Add(scrollItem1);
        scrollItems.Add(scrollItem2);
        scrollItems.Add(scrollItem3);
        
        isInitialized = true;

        // Replays a list stored before Start, always at index 0 with ready states; with a null
        // list this does nothing.
        Setup(GameItems, 0, ItemActionState.ItemActionStateReady, BayActionState.BayActionStateReady);
    }

    void Update()
    {
        // A drag freezes the hold timer, so a swipe never turns into a fire.
        if (isPressed && !isDragging)
        {
            PressedTime += Time.deltaTime;
            if (!isFiring) 
            {
                TryToFire();
            }
        }
    }
    
    public void Setup(List<GameItem> items, int currentItemIndex, ItemActionState state, BayActionState bayState)
    {
        if(items == null)
        {
            return;
        }
        
        int itemsCount = items.Count;
        
        // An empty list, or an index at or past the end, leaves everything unchanged.
        if(itemsCount > 0 && currentItemIndex < items.Count)
        {
            GameItems = items;
            // Neighbours wrap around: with 3 items and index 0, previous is 2 and next is 1; with
            // index 2, previous is 1 and next is 0.
            int previousIndex = ( currentItemIndex - 1 >= 0 ) ? currentItemIndex - 1 : itemsCount - 1;
            int nextIndex = ( currentItemIndex + 1 < itemsCount ) ? currentItemIndex + 1 : 0;

			DAS.Info("BayButton", "BayButton: current: " + currentItemIndex + " previous: " + previousIndex + " nextITem: " + nextIndex + " items size: " + itemsCount + " item state: " + state + " bay state: " + bayState);

			CurrentGameItem = items[currentItemIndex];
            
            if(isInitialized)
            {
                scrollItem2.GetComponent<BayScrollItem>().ScrollItemLabel.text = Localization.Get(items[currentItemIndex].ItemName).ToUpper();
                scrollItem2.GetComponent<BayScrollItem>().ScrollItemSprite.spriteName = "UI_" + items[currentItemIndex].IconName;
                
                // With one item both neighbours would be the item itself, so the side slots are
                // blanked and the arrows hidden.
                if(itemsCount == 1)
                {
                    LeftArrowSprite.SetActive(false);
                    RightArrowSprite.SetActive(false);
                    
                    scrollItem1.GetComponent<BayScrollItem>().ScrollItemLabel.text = string.Empty;
                    scrollItem1.GetComponent<BayScrollItem>().ScrollItemSprite.spriteName = string.Empty;
                    
                    scrollItem3.GetComponent<BayScrollItem>().ScrollItemLabel.text = string.Empty;
                    scrollItem3.GetComponent<BayScrollItem>().ScrollItemSprite.spriteName = string.Empty;
                }
                else
                {
                    scrollItem1.GetComponent<BayScrollItem>().ScrollItemLabel.text = Localization.Get(items[previousIndex].ItemName).ToUpper();
                    scrollItem1.GetComponent<BayScrollItem>().ScrollItemSprite.spriteName = "UI_" + items[previousIndex].IconName;
                    
                    scrollItem3.GetComponent<BayScrollItem>().ScrollItemLabel.text = Localization.Get(items[nextIndex].ItemName).ToUpper();
                    scrollItem3.GetComponent<BayScrollItem>().ScrollItemSprite.spriteName = "UI_" + items[nextIndex].IconName;
                }
                
                // Runs only after Start, like the slot updates, so a Setup before Start leaves the
                // button's look and collider as they were.
                SetBayButtonState(state, bayState);
            }
        }
    }
    
    private void SetBayButtonState(ItemActionState state, BayActionState bayState)
    {
        // A disabled bay overrides any item state; turning off the collider stops touch events
        // reaching this button.
        if(bayState == BayActionState.BayActionStateDisabled)
        {
            ButtonSprite.spriteName = "UI_driving-button-disabled";
            gameObject.collider.enabled = false;
            return;
        }
        else
        {
            switch(state)
            {
                case ItemActionState.ItemActionStateCoolingDown:
                    ButtonSprite.spriteName = "UI_driving-button-cooldown";
                    gameObject.collider.enabled = false;
                    break;
                case ItemActionState.ItemActionStateNotUsable:
                    ButtonSprite.spriteName = "UI_driving-button-disabled";
                    gameObject.collider.enabled = false;
                    break;
                // Any state other than cooling down or not usable, ready included, enables the
                // button.
                default:
                    ButtonSprite.spriteName = "UI_driving-button-enabled";
                    gameObject.collider.enabled = true;
                    break;
            }
        }
    }

    private void OnButtonPress()
    {
        isPressed = true;
    }

    private void OnButtonRelease()
    {
        isDragging = false;
        isPressed = false;

        PressedTime = 0f;
        // Shrinks the background back from the 1.05 scale set on firing; this runs on every
        // release, whether it fired or not.
        TweenScale.Begin(ButtonBG, 0.1f, new Vector3(1f, 1f));

        if (isFiring)
        {
            _Action(BayAction.BayActionItemStop);
            isFiring = false;
        }
    }

    public void AddAction(Action<BayAction> action)
    {
        _Action = action;
    }
    
    private void DetectSwipeDirection()
    {
        // Uses the total drag since the press began, so the switch comes once the finger has moved
        // more than 50 units sideways, positive x meaning right; swipes are ignored while firing.
        if (UICamera.currentTouch.totalDelta.x > 50 && !isDragging && !isFiring)
        {
            isDragging = true;
            DAS.Info("BayButton", "BayButton --- Swipe Right");
            SwipeRight();
        }

        if (UICamera.currentTouch.totalDelta.x < -50 && !isDragging && !isFiring)
        {
            isDragging = true;
            DAS.Info("BayButton", "BayButton --- Swipe Left");
            SwipeLeft();
        }
    }

    // Tries to fire by checking to see if the user has passed the holdtimer threshold
    private void TryToFire()
    {
        //Pressed Time is in seconds

        if(CurrentGameItem == null)
        {
            return;
        }
        
        // With an ActivationDelay of 0.5 the start fires once the hold reaches 0.6 seconds.
        if (PressedTime >= CurrentGameItem.ActivationDelay + BUTTON_PRESS_DELAY)
        {
            TweenScale.Begin(ButtonBG, 0.1f, new Vector3(1.05f, 1.05f));
            _Action(BayAction.BayActionItemStart);
            isFiring = true;
        }
    }

    private void SwipeRight()
    {
        _Action(BayAction.BayActionSwitchItemRight);
    }

    private void SwipeLeft()
    {
        _Action(BayAction.BayActionSwitchItemLeft);
    }
}
