using System.Collections.Generic;
using Cyvavio;

/// <summary>
/// global enums used by more than a single class
/// </summary>
/// 

namespace AnimationOrTween
{
    /// <summary>
    /// List of directions to play an animation.
    /// </summary>

    public enum Direction
    {
        /// <summary>
        /// Reverse and Forward are negatives of each other, so flipping the sign switches
        /// direction; Toggle is 0 and unchanged by the flip.
        /// </summary>
        Reverse = -1,       // Reverse animation
        Toggle = 0,         // Toggle (reverse the last animation)
        Forward = 1,        // Forward animation (default)
    }

    /// <summary>
    /// List of ways in which the animation can be stopped.
    /// </summary>

    public enum DisableCondition
    {
        /// <summary>
        /// The signs match Direction: -1 pairs with Reverse, 1 with Forward, and 0 never disables.
        /// </summary>
        DisableAfterReverse = -1,   // Disable the game object after the animation is played in reverse
        DoNotDisable = 0,           // Do not disable the game object
        DisableAfterForward = 1,    // Disable the game object after it plays the animation forward
    }

    /// <summary>
    /// List of ways in which an animation can be enabled during OnEnable.
    /// </summary>

    public enum EnableCondition
    {
        /// <summary>
        /// Explicit values keep these stable if they are stored as ints; new members should take
        /// new numbers.
        /// </summary>
        DoNothing = 0,          // Do not do anything
        EnableThenPlay = 1,     // Enable the object, thus making the tween work
        IgnoreDisabledState = 2,     // Do not enable the object, and play the tween forward
    }

    /// <summary>
    /// List of conditions under which a tween can be triggered.
    /// </summary>

    public enum Trigger
    {
        /// <summary>
        /// Members take implicit values from 0 in this order, so inserting one renumbers every
        /// later trigger.
        /// </summary>
        OnClick,                    // When the collider is clicked
        /// <summary>
        /// TOGGLE entries fire on both edges of the state; the True and False variants fire on one
        /// edge only.
        /// </summary>
        OnHover,                    // TOGGLE: when the collider has mouse hovering over it
        OnPress,                    // TOGGLE: when the collider is being pressed
        OnHoverTrue,                // When the collider it has the mouse hover over it
        OnHoverFalse,               // When the collider has the mouse move away
        OnPressTrue,                // When the collider is being pressed
        OnPressFalse,               // When the collider is finished being pressed
        OnActivate,                 // When the collider is using UIButtonKeys and is selected
        OnActivateTrue,             // When the collider is using UIButtonKeys and is selected
        OnActivateFalse,            // When the collider is using UIButtonKeys and is deselected
        OnDoubleClick,              // When the collider is double clicked
        /// <summary>
        /// OnSelect, OnSelectTrue and OnSelectFalse follow UICamera.selectedObject rather than
        /// pointer input.
        /// </summary>
        OnSelect,                   // TOGGLE: Trigger when UICamera.selectedObject changes
        OnSelectTrue,               // Trigger when UICamera.selectedObject becomes equal to this object
        OnSelectFalse,              // Trigger when UICamera.selectedObject changes away from this object
    }
}
