// NGUI replacement stand-in: tweens (UITweener and TweenAlpha/Position/Scale/Color/Rotation/Width). They advance with the
// frame time in Update, linearly, and run onFinished once when a one-time play reaches its end.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
  public enum Style { Once, Loop, PingPong }

  /// <summary>The tween whose onFinished is running.</summary>
  public static UITweener current;

  public Style style = Style.Once;
  public float delay = 0f;
  public float duration = 1f;
  public List<EventDelegate> onFinished = new List<EventDelegate>();

  private bool _Started;
  private float _StartTime;
  private float _Factor;
  private float _Duration;
  private float _AmountPerDelta = 1000f;

  /// <summary>Factor change per second: 1/duration, negative while playing in reverse.</summary>
  public float amountPerDelta
  {
    get
    {
      if (_Duration != duration)
      {
        _Duration = duration;
        _AmountPerDelta = Math.Abs(duration > 0f ? 1f / duration : 1000f) * Math.Sign(_AmountPerDelta);
      }
      return _AmountPerDelta;
    }
  }

  /// <summary>How far along the tween is, 0 to 1.</summary>
  public float tweenFactor { get { return _Factor; } }

  void Update()
  {
    // This stub always uses scaled frame time and Time.time, unlike NGUI, whose tweens can be set
    // to ignore the time scale.
    float delta = Time.deltaTime;
    float time = Time.time;
    if (!_Started)
    {
      _Started = true;
      _StartTime = time + delay;
    }
    if (time < _StartTime) return;

    _Factor += amountPerDelta * delta;
    if (style == Style.Loop)
    {
      if (_Factor > 1f) _Factor -= (float)Math.Floor(_Factor);
    }
    else if (style == Style.PingPong)
    {
      if (_Factor > 1f)
      {
        _Factor = 1f - (_Factor - (float)Math.Floor(_Factor));
        _AmountPerDelta = -_AmountPerDelta;
      }
      else if (_Factor < 0f)
      {
        _Factor = -_Factor;
        _Factor -= (float)Math.Floor(_Factor);
        _AmountPerDelta = -_AmountPerDelta;
      }
    }

    if (style == Style.Once && (duration == 0f || _Factor > 1f || _Factor < 0f))
    {
      _Factor = Mathf.Clamp01(_Factor);
      Sample(_Factor, true);
      enabled = false;
      UITweener before = current;
      current = this;
      // Entries run from a fresh list; the ones that are not oneShot are put back afterwards.
      List<EventDelegate> finished = onFinished;
      onFinished = new List<EventDelegate>();
      EventDelegate.Execute(finished);
      foreach (EventDelegate del in finished)
      {
        if (del != null && !del.oneShot) EventDelegate.Add(onFinished, del, del.oneShot);
      }
      current = before;
    }
    else
    {
      Sample(_Factor, false);
    }
  }

  void OnDisable()
  {
    _Started = false;
  }

  public void Sample(float factor, bool isFinished)
  {
    // The clamped factor goes straight to OnUpdate, so every tween here moves linearly, unlike
    // NGUI, which first passes the factor through the tween's easing method and animation curve.
    OnUpdate(Mathf.Clamp01(factor), isFinished);
  }

  public void AddOnFinished(EventDelegate.Callback del)
  {
    EventDelegate.Add(onFinished, del);
  }

  public void SetOnFinished(EventDelegate del)
  {
    EventDelegate.Set(onFinished, del);
  }

  public void PlayForward() { Play(true); }
  public void PlayReverse() { Play(false); }

  /// <summary>Sets the direction, enables the tween and advances it by one frame.</summary>
  public void Play(bool forward)
  {
    _AmountPerDelta = Math.Abs(amountPerDelta);
    if (!forward) _AmountPerDelta = -_AmountPerDelta;
    enabled = true;
    Update();
  }

  /// <summary>Rewinds to the start of the current direction and re-arms the delay.</summary>
  public void ResetToBeginning()
  {
    _Started = false;
    _Factor = amountPerDelta < 0f ? 1f : 0f;
    Sample(_Factor, false);
  }

  protected abstract void OnUpdate(float factor, bool isFinished);

  /// <summary>Makes the current value the start value.</summary>
  public virtual void SetStartToCurrentValue() { }

  /// <summary>Gets or adds the tween on <paramref name="go"/>, set to play once from the start.</summary>
  public static T Begin<T>(GameObject go, float duration) where T : UITweener
  {
    T comp = go.GetComponent<T>();
    if (comp == null) comp = go.AddComponent<T>();
    comp._Started = false;
    comp.duration = duration;
    comp._Factor = 0f;
    comp._AmountPerDelta = Math.Abs(comp.amountPerDelta);
    comp.style = Style.Once;
    comp.enabled = true;
    return comp;
  }

  protected static float Lerp(float from, float to, float factor) { return from + (to - from) * factor; }
  protected static Vector3 Lerp(Vector3 from, Vector3 to, float factor) { return from + (to - from) * factor; }
}

/// <summary>Tweens the alpha of the widget or panel on its object (or under it).</summary>
public class TweenAlpha : UITweener
{
  public float from = 1f;
  public float to = 1f;

  private UIRect _Rect;
  private bool _Cached;
  private float _OwnAlpha = 1f;

  private UIRect cachedRect
  {
    get
    {
      if (!_Cached)
      {
        _Cached = true;
        _Rect = NGUITools.Existing<UIRect>(gameObject) ?? NGUITools.ExistingInChildren<UIRect>(gameObject);
      }
      return _Rect;
    }
  }

  public float value
  {
    get { return cachedRect != null ? cachedRect.alpha : _OwnAlpha; }
    set { if (cachedRect != null) cachedRect.alpha = value; else _OwnAlpha = value; }
  }

  protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }
  public override void SetStartToCurrentValue() { from = value; }

  public static TweenAlpha Begin(GameObject go, float duration, float alpha)
  {
    TweenAlpha comp = Begin<TweenAlpha>(go, duration);
    comp.from = comp.value;
    comp.to = alpha;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}

/// <summary>Tweens localPosition.</summary>
public class TweenPosition : UITweener
{
  public Vector3 from;
  public Vector3 to;

  public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

  protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }
  public override void SetStartToCurrentValue() { from = value; }

  public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
  {
    TweenPosition comp = Begin<TweenPosition>(go, duration);
    comp.from = comp.value;
    comp.to = pos;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}

/// <summary>Tweens localScale.</summary>
public class TweenScale : UITweener
{
  public Vector3 from = Vector3.one;
  public Vector3 to = Vector3.one;

  public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

  protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }
  public override void SetStartToCurrentValue() { from = value; }

  public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
  {
    TweenScale comp = Begin<TweenScale>(go, duration);
    comp.from = comp.value;
    comp.to = scale;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}

/// <summary>Tweens localRotation between two sets of Euler angles.</summary>
public class TweenRotation : UITweener
{
  public Vector3 from;
  public Vector3 to;

  public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

  protected override void OnUpdate(float factor, bool isFinished) { value = Quaternion.Euler(Lerp(from, to, factor)); }
  public override void SetStartToCurrentValue() { from = value.eulerAngles; }

  public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
  {
    TweenRotation comp = Begin<TweenRotation>(go, duration);
    comp.from = comp.value.eulerAngles;
    comp.to = rot.eulerAngles;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}

/// <summary>Tweens the colour of the widget on its object.</summary>
public class TweenColor : UITweener
{
  public Color from = Color.white;
  public Color to = Color.white;

  private UIWidget _Widget;
  private Color _OwnColor = Color.white;

  /// <summary>
  /// This stub only looks for a UIWidget on its own object and otherwise keeps the colour in the
  /// tween, unlike NGUI's TweenColor, which can also drive a renderer's material, a sprite renderer
  /// or a light.
  /// </summary>
  private UIWidget cachedWidget { get { if (_Widget == null) _Widget = GetComponent<UIWidget>(); return _Widget; } }

  public Color value
  {
    get { return cachedWidget != null ? cachedWidget.color : _OwnColor; }
    set { if (cachedWidget != null) cachedWidget.color = value; else _OwnColor = value; }
  }

  protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
  public override void SetStartToCurrentValue() { from = value; }

  public static TweenColor Begin(GameObject go, float duration, Color color)
  {
    TweenColor comp = Begin<TweenColor>(go, duration);
    comp.from = comp.value;
    comp.to = color;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}

/// <summary>Tweens the width of the widget on its object.</summary>
public class TweenWidth : UITweener
{
  public int from = 100;
  public int to = 100;

  private UIWidget _Widget;

  private UIWidget cachedWidget { get { if (_Widget == null) _Widget = GetComponent<UIWidget>(); return _Widget; } }

  public int value
  {
    get { return cachedWidget != null ? cachedWidget.width : from; }
    // With no widget on the object, this stub drops the value set, and the getter returns from;
    // NGUI's TweenWidth requires a UIWidget on its object.
    set { if (cachedWidget != null) cachedWidget.width = value; }
  }

  protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(Lerp(from, to, factor)); }
  public override void SetStartToCurrentValue() { from = value; }

  public static TweenWidth Begin(UIWidget widget, float duration, int width)
  {
    TweenWidth comp = Begin<TweenWidth>(widget.gameObject, duration);
    comp.from = widget.width;
    comp.to = width;
    if (duration <= 0f)
    {
      comp.Sample(1f, true);
      comp.enabled = false;
    }
    return comp;
  }
}
