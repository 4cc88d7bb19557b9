// NGUI replacement stand-in: touch receivers (UIButton, UIEventTrigger, UIEventListener), UICamera, UIInput, UIProgressBar/UISlider and UIDragScrollView.
// Touches arrive as NGUI's camera sends them: the messages OnClick, OnPress(bool) and OnDragOver on the touched object
// (GameObject.SendMessage). An object whose collider is disabled receives none.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Runs <see cref="onClick"/> when clicked while <see cref="isEnabled"/>; tints its tween target by state.</summary>
public class UIButton : MonoBehaviour
{
  public static UIButton current;

  public List<EventDelegate> onClick = new List<EventDelegate>();
  public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
  public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
  public Color disabledColor = Color.grey;

  private GameObject _TweenTarget;
  private bool _Interactive = true;
  private bool _ColorKnown;
  private Color _DefaultColor;

  /// <summary>The object whose widget shows the state colours (this object unless changed; null for none).</summary>
  public GameObject tweenTarget { get { return _TweenTarget; } set { _TweenTarget = value; } }

  /// <summary>Colour of the normal state; setting it tints the target at once.</summary>
  public Color defaultColor
  {
    get { InitColor(); return _DefaultColor; }
    set
    {
      InitColor();
      _DefaultColor = value;
      if (isEnabled) ApplyColor(value);
    }
  }

  /// <summary>Whether clicks are taken: the behaviour is enabled and its collider (if any) is on. Setting it toggles the collider and shows the disabled colour.</summary>
  public bool isEnabled
  {
    get
    {
      if (!enabled) return false;
      Collider col = NGUITools.Existing<Collider>(gameObject);
      return _Interactive && (col == null || col.enabled);
    }
    set
    {
      if (isEnabled == value) return;
      InitColor();
      Collider col = NGUITools.Existing<Collider>(gameObject);
      if (col != null) col.enabled = value;
      _Interactive = value;
      ApplyColor(value ? _DefaultColor : disabledColor);
    }
  }

  void Awake()
  {
    if (_TweenTarget == null) _TweenTarget = gameObject;
  }

  private UIWidget TargetWidget()
  {
    return _TweenTarget != null ? NGUITools.Existing<UIWidget>(_TweenTarget) : null;
  }

  private void InitColor()
  {
    if (_ColorKnown) return;
    _ColorKnown = true;
    UIWidget widget = TargetWidget();
    _DefaultColor = widget != null ? widget.color : Color.white;
  }

  private void ApplyColor(Color color)
  {
    UIWidget widget = TargetWidget();
    if (widget != null) widget.color = color;
  }

  /// <summary>The click, as NGUI's camera sends it: runs onClick with <see cref="current"/> set.</summary>
  protected virtual void OnClick()
  {
    if (current == null && isEnabled)
    {
      current = this;
      EventDelegate.Execute(onClick);
      current = null;
    }
  }
}

/// <summary>Runs its lists on the touch messages it receives, with <see cref="current"/> set.</summary>
public class UIEventTrigger : MonoBehaviour
{
  public static UIEventTrigger current;

  public List<EventDelegate> onPress = new List<EventDelegate>();
  public List<EventDelegate> onRelease = new List<EventDelegate>();
  public List<EventDelegate> onClick = new List<EventDelegate>();
  public List<EventDelegate> onDragOver = new List<EventDelegate>();

  private void Run(List<EventDelegate> list)
  {
    if (current != null || !NGUITools.Touchable(gameObject)) return;
    current = this;
    EventDelegate.Execute(list);
    current = null;
  }

  void OnPress(bool isPressed) { Run(isPressed ? onPress : onRelease); }
  void OnClick() { Run(onClick); }
  /// <summary>A drag passing over this object; <see cref="UICamera.currentTouch"/> holds the drag.</summary>
  void OnDragOver() { Run(onDragOver); }
}

/// <summary>Plain delegates for touch messages; <see cref="Get"/> adds the listener when missing.</summary>
public class UIEventListener : MonoBehaviour
{
  public delegate void VoidDelegate(GameObject go);

  public VoidDelegate onClick;

  void OnClick()
  {
    if (onClick != null && NGUITools.Touchable(gameObject)) onClick(gameObject);
  }

  public static UIEventListener Get(GameObject go)
  {
    UIEventListener listener = go.GetComponent<UIEventListener>();
    if (listener == null) listener = go.AddComponent<UIEventListener>();
    return listener;
  }
}

/// <summary>The camera's touch settings; <see cref="currentTouch"/> is the touch being delivered.</summary>
public class UICamera : MonoBehaviour
{
  public enum MultiTouchProcessingMode { ProcessAll, ProcessFirst }

  public class MouseOrTouch
  {
    public Vector2 pos;
    public Vector2 delta;
    public Vector2 totalDelta;
  }

  public static MouseOrTouch currentTouch = new MouseOrTouch();

  /// <summary>Whether every touch is processed or only the first one.</summary>
  public MultiTouchProcessingMode MultiTouchProcessing { get; set; }
}

/// <summary>A text field: <see cref="value"/> runs onChange when it changes; <see cref="Submit"/> runs onSubmit.</summary>
public class UIInput : MonoBehaviour
{
  public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

  public static UIInput current;

  public UILabel label;
  public KeyboardType keyboardType = KeyboardType.Default;
  public List<EventDelegate> onSubmit = new List<EventDelegate>();
  public List<EventDelegate> onChange = new List<EventDelegate>();

  private string _Value = "";
  private string _DefaultText = "";

  void Awake()
  {
    if (label == null) label = GetComponentInChildren<UILabel>();
  }

  /// <summary>The hint shown while nothing is typed and the field is not being edited.</summary>
  public string defaultText { get { return _DefaultText; } set { _DefaultText = value ?? ""; } }

  /// <summary>The typed text; the label shows it.</summary>
  public string value
  {
    get { return _Value; }
    set
    {
      value = value ?? "";
      if (_Value == value) return;
      _Value = value;
      if (label != null) label.text = value;
      UIInput before = current;
      current = this;
      EventDelegate.Execute(onChange);
      current = before;
    }
  }

  /// <summary>Ends the edit, as the keyboard's return key does.</summary>
  public void Submit()
  {
    if (current != null) return;
    current = this;
    EventDelegate.Execute(onSubmit);
    current = null;
  }
}

/// <summary>A value from 0 to 1; setting it to a new value runs onChange with <see cref="current"/> set.</summary>
public class UIProgressBar : MonoBehaviour
{
  public delegate void OnDragFinished();

  public static UIProgressBar current;

  public List<EventDelegate> onChange = new List<EventDelegate>();
  /// <summary>Called when a drag of the thumb ends.</summary>
  public OnDragFinished onDragFinished;

  private float _Value = 1f;

  public float value
  {
    get { return _Value; }
    set
    {
      float clamped = Mathf.Clamp01(value);
      if (_Value == clamped) return;
      _Value = clamped;
      if (current != null) return;
      current = this;
      EventDelegate.Execute(onChange);
      current = null;
    }
  }
}

public class UISlider : UIProgressBar
{
}

/// <summary>Passes drags on its object to a scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
  public UIScrollView scrollView { get; set; }
}
