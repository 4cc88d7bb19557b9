// NGUI replacement stand-in: layout and scrolling (UIGrid, UITable, UIScrollView, UICenterOnChild, SpringPanel).
// A scroll view moves its own transform; its UIPanel's clipOffset moves the other way, so clipOffset (plus the
// centre of baseClipRegion) is the point of the content seen at the middle of the view.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Lays its children out by index in cells; repositionNow defers that to its next Update.</summary>
public class UIGrid : MonoBehaviour
{
  public delegate void OnReposition();
  public enum Arrangement { Horizontal, Vertical }

  public Arrangement arrangement = Arrangement.Horizontal;
  public int maxPerLine = 0;
  public float cellWidth = 200f;
  public float cellHeight = 200f;
  public bool animateSmoothly = false;
  /// <summary>Called at the end of every reposition.</summary>
  public OnReposition onReposition;

  private bool _Reposition;

  public bool repositionNow { set { if (value) _Reposition = true; } }

  /// <summary>A new list of the children in sibling order, inactive ones included.</summary>
  public List<Transform> GetChildList()
  {
    List<Transform> list = new List<Transform>();
    foreach (Transform child in transform) list.Add(child);
    return list;
  }

  public Transform GetChild(int index)
  {
    List<Transform> list = GetChildList();
    return index >= 0 && index < list.Count ? list[index] : null;
  }

  public int GetIndex(Transform trans)
  {
    return GetChildList().IndexOf(trans);
  }

  void Start()
  {
    Reposition();
  }

  void Update()
  {
    if (_Reposition) Reposition();
  }

  /// <summary>Child i goes to cell (i % maxPerLine, i / maxPerLine) along the arrangement (one line when maxPerLine is 0), keeping its z.</summary>
  public void Reposition()
  {
    _Reposition = false;
    int x = 0;
    int y = 0;
    foreach (Transform child in GetChildList())
    {
      float z = child.localPosition.z;
      child.localPosition = arrangement == Arrangement.Horizontal
        ? new Vector3(cellWidth * x, -cellHeight * y, z)
        : new Vector3(cellWidth * y, -cellHeight * x, z);
      if (++x >= maxPerLine && maxPerLine > 0)
      {
        x = 0;
        ++y;
      }
    }
    if (onReposition != null) onReposition();
  }
}

/// <summary>Lays its active children out in rows of <see cref="columns"/> (one row when 0), each sized by its widget, with padding around each.</summary>
public class UITable : MonoBehaviour
{
  public delegate void OnReposition();

  public int columns = 0;
  public Vector2 padding = Vector2.zero;
  /// <summary>Called at the end of every reposition.</summary>
  public OnReposition onReposition;
  /// <summary>Whether children glide to their places (here they are placed at once).</summary>
  public bool Smooth;

  private bool _Reposition;

  public bool repositionNow { set { if (value) _Reposition = true; } }

  public List<Transform> children { get { return GetChildList(); } }

  /// <summary>A new list of the active children in sibling order.</summary>
  public List<Transform> GetChildList()
  {
    List<Transform> list = new List<Transform>();
    foreach (Transform child in transform)
    {
      if (child.gameObject.activeSelf) list.Add(child);
    }
    return list;
  }

  void Start()
  {
    Reposition();
  }

  void Update()
  {
    if (_Reposition) Reposition();
  }

  public void Reposition()
  {
    _Reposition = false;
    List<Transform> list = GetChildList();
    int count = list.Count;
    int perRow = columns > 0 ? columns : Math.Max(count, 1);
    Rect[] bounds = new Rect[count];
    float[] columnWidth = new float[perRow];
    float[] rowHeight = new float[count / perRow + 1];
    for (int i = 0; i < count; ++i)
    {
      bounds[i] = Bounds(list[i]);
      columnWidth[i % perRow] = Math.Max(columnWidth[i % perRow], bounds[i].width);
      rowHeight[i / perRow] = Math.Max(rowHeight[i / perRow], bounds[i].height);
    }
    float xOffset = 0f;
    float yOffset = 0f;
    for (int i = 0; i < count; ++i)
    {
      Vector3 pos = list[i].localPosition;
      pos.x = xOffset + padding.x - bounds[i].xMin;
      pos.y = -yOffset - padding.y - bounds[i].yMax;
      list[i].localPosition = pos;
      xOffset += columnWidth[i % perRow] + padding.x * 2f;
      if ((i + 1) % perRow == 0)
      {
        xOffset = 0f;
        yOffset += rowHeight[i / perRow] + padding.y * 2f;
      }
    }
    if (onReposition != null) onReposition();
  }

  /// <summary>The child's widget rectangle around its own origin, scaled; empty when it has no widget.</summary>
  private static Rect Bounds(Transform child)
  {
    UIWidget widget = NGUITools.Existing<UIWidget>(child.gameObject);
    if (widget == null) return new Rect(0, 0, 0, 0);
    Vector2 pivot = widget.pivotOffset;
    Vector3 scale = child.localScale;
    float w = widget.width * Math.Abs(scale.x);
    float h = widget.height * Math.Abs(scale.y);
    return new Rect(-pivot.x * w, -pivot.y * h, w, h);
  }
}

/// <summary>
/// A scroll view: moving it moves its transform and shifts its panel's clipOffset back, so the
/// view stays put while the content slides. Drags are a <see cref="Press"/>(true), moves, then
/// Press(false), which raises onDragFinished.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
  public enum Movement { Horizontal, Vertical, Unrestricted }
  /// <summary>Which way the content moves during a drag.</summary>
  public enum DragDirection { Left, Right }

  public delegate void OnDragNotification();
  public delegate void DraggingEvent(UIScrollView scrollView, Vector3 contentOffset, DragDirection direction);

  public Movement movement = Movement.Horizontal;
  public OnDragNotification onDragStarted;
  public OnDragNotification onDragFinished;
  /// <summary>Raised on every move while pressed, with the panel's clipOffset and the move's direction.</summary>
  public event DraggingEvent OnDraggingEvent;
  /// <summary>Asked when a press starts; false keeps the drag from starting.</summary>
  public Func<UIScrollView, bool> ShouldStartDragging;

  private UIPanel _Panel;
  private bool _Pressed;
  private bool _DragStarted;
  private Vector3 _StartPosition;

  public UIPanel panel
  {
    get
    {
      if (_Panel == null)
      {
        _Panel = GetComponent<UIPanel>();
        if (_Panel == null) _Panel = gameObject.AddComponent<UIPanel>();
      }
      return _Panel;
    }
  }

  public bool isDragging { get { return _Pressed && _DragStarted; } }

  /// <summary>The content point at the middle of the view, in this object's space.</summary>
  internal Vector3 viewCenter
  {
    get
    {
      Vector2 offset = panel.clipOffset;
      Vector4 region = panel.baseClipRegion;
      return new Vector3(offset.x + region.x, offset.y + region.y, 0f);
    }
  }

  void Awake()
  {
    _StartPosition = transform.localPosition;
  }

  public void Press(bool pressed)
  {
    if (pressed)
    {
      if (ShouldStartDragging != null && !ShouldStartDragging(this)) return;
      _Pressed = true;
      _DragStarted = false;
      return;
    }
    if (!_Pressed) return;
    _Pressed = false;
    if (_DragStarted)
    {
      _DragStarted = false;
      if (onDragFinished != null) onDragFinished();
    }
  }

  /// <summary>Moves the content by a vector in this object's local space.</summary>
  public void MoveRelative(Vector3 relative)
  {
    transform.localPosition = transform.localPosition + relative;
    UIPanel p = panel;
    p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    if (!_Pressed) return;
    if (!_DragStarted)
    {
      _DragStarted = true;
      if (onDragStarted != null) onDragStarted();
    }
    // Reported to a hundredth of a unit: below that it is the float noise of the moves, not a position.
    Vector3 offset = new Vector3(Mathf.Round(p.clipOffset.x * 100f) / 100f, Mathf.Round(p.clipOffset.y * 100f) / 100f, 0f);
    if (OnDraggingEvent != null) OnDraggingEvent(this, offset, relative.x < 0 ? DragDirection.Left : DragDirection.Right);
  }

  /// <summary>Moves the content by a vector in world space.</summary>
  public void MoveAbsolute(Vector3 absolute)
  {
    Vector3 a = transform.InverseTransformPoint(absolute);
    Vector3 b = transform.InverseTransformPoint(Vector3.zero);
    MoveRelative(a - b);
  }

  /// <summary>Puts the content back where it started.</summary>
  public void ResetPosition()
  {
    MoveRelative(_StartPosition - transform.localPosition);
  }

  /// <summary>Moves the content one item (one cell of the grid inside) to the left, bringing the next item to the middle.</summary>
  public void MoveXRight()
  {
    MoveRelative(new Vector3(-ItemWidth(), 0f, 0f));
  }

  /// <summary>Moves the content one item to the right, bringing the previous item to the middle.</summary>
  public void MoveXLeft()
  {
    MoveRelative(new Vector3(ItemWidth(), 0f, 0f));
  }

  private float ItemWidth()
  {
    UIGrid grid = NGUITools.ExistingInChildren<UIGrid>(gameObject);
    return grid != null ? grid.cellWidth : panel.baseClipRegion.z;
  }
}

/// <summary>
/// Centres the scroll view above it on one of its own children: <see cref="Recenter"/> picks the
/// active child nearest the middle of the view. The move is made at once; then OnCenteredEvent and
/// onFinished are raised.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
  public float springStrength = 8f;
  public SpringPanel.OnFinished onFinished;
  public event Action<Transform> OnCenteredEvent;

  private UIScrollView _ScrollView;
  private GameObject _CenteredObject;

  public GameObject centeredObject { get { return _CenteredObject; } }

  private bool FindScrollView()
  {
    if (_ScrollView != null) return true;
    _ScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    if (_ScrollView == null) return false;
    _ScrollView.onDragFinished += Recenter;
    return true;
  }

  public void Recenter()
  {
    if (!FindScrollView())
    {
      _CenteredObject = null;
      return;
    }
    Vector3 center = _ScrollView.viewCenter;
    Transform closest = null;
    float min = float.MaxValue;
    foreach (Transform child in transform)
    {
      if (!child.gameObject.activeSelf) continue;
      float distance = (NGUITools.PositionIn(child, _ScrollView.transform) - center).sqrMagnitude;
      if (distance < min)
      {
        min = distance;
        closest = child;
      }
    }
    CenterOn(closest);
  }

  public void CenterOn(Transform target)
  {
    if (target == null || !FindScrollView())
    {
      _CenteredObject = null;
      return;
    }
    _CenteredObject = target.gameObject;
    Vector3 offset = NGUITools.PositionIn(target, _ScrollView.transform) - _ScrollView.viewCenter;
    if (_ScrollView.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
    if (_ScrollView.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
    offset.z = 0f;
    _ScrollView.MoveRelative(-offset);
    if (OnCenteredEvent != null) OnCenteredEvent(target);
    if (onFinished != null) onFinished();
  }
}

/// <summary>Moves a panel's object towards a target local position a little each frame, keeping its clipOffset opposite, then calls onFinished.</summary>
public class SpringPanel : MonoBehaviour
{
  public delegate void OnFinished();

  public Vector3 target = Vector3.zero;
  public float strength = 10f;
  public OnFinished onFinished;

  private UIPanel _Panel;

  void Update()
  {
    if (_Panel == null)
    {
      _Panel = GetComponent<UIPanel>();
      if (_Panel == null) _Panel = gameObject.AddComponent<UIPanel>();
    }
    Vector3 before = transform.localPosition;
    Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
    if ((target - after).sqrMagnitude < 0.01f)
    {
      after = target;
      enabled = false;
    }
    transform.localPosition = after;
    Vector3 moved = after - before;
    _Panel.clipOffset = new Vector2(_Panel.clipOffset.x - moved.x, _Panel.clipOffset.y - moved.y);
    if (!enabled && onFinished != null) onFinished();
  }

  public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
  {
    SpringPanel sp = go.GetComponent<SpringPanel>();
    if (sp == null) sp = go.AddComponent<SpringPanel>();
    sp.target = pos;
    sp.strength = strength;
    sp.onFinished = null;
    sp.enabled = true;
    return sp;
  }
}
