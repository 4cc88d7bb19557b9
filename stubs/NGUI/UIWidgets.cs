// NGUI replacement stand-in: widgets (UIRect, UIWidget, UILabel, UISprite, UI2DSprite, UIAtlas) and UIPanel. They hold what is set on them and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of widgets and panels: alpha, cached transform/object and anchors (held, not laid out).</summary>
public abstract class UIRect : MonoBehaviour
{
  public class AnchorPoint
  {
    public Transform target;
    public float relative;
    public int absolute;

    public AnchorPoint() { }
    public AnchorPoint(float relative) { this.relative = relative; }

    /// <summary>Keeps the offset from the target's x (in <paramref name="parent"/>'s space) to <paramref name="localPos"/>.</summary>
    public void SetHorizontal(Transform parent, float localPos)
    {
      float targetX = target != null ? NGUITools.PositionIn(target, parent).x : 0f;
      absolute = Mathf.FloorToInt(localPos - targetX + 0.5f);
    }
  }

  public AnchorPoint leftAnchor = new AnchorPoint(0f);
  public AnchorPoint rightAnchor = new AnchorPoint(1f);

  public abstract float alpha { get; set; }
  public Transform cachedTransform { get { return transform; } }
  public GameObject cachedGameObject { get { return gameObject; } }

  /// <summary>The anchors keep the values set on them; nothing is laid out from them here.</summary>
  public void ResetAnchors() { }
}

public class UIWidget : UIRect
{
  public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

  private Color _Color = Color.white;
  private Pivot _Pivot = Pivot.Center;
  private int _Width = 100;
  private int _Height = 100;
  private int _Depth;

  /// <summary>Setting the colour sets alpha too.</summary>
  public Color color { get { return _Color; } set { _Color = value; } }
  public override float alpha { get { return _Color.a; } set { _Color.a = value; } }
  public int width { get { return _Width; } set { _Width = value; } }
  public int height { get { return _Height; } set { _Height = value; } }
  public int depth { get { return _Depth; } set { _Depth = value; } }
  public Pivot pivot { get { return _Pivot; } set { _Pivot = value; } }

  /// <summary>Pivot as fractions of the size: x from the left edge, y from the bottom edge.</summary>
  internal Vector2 pivotOffset
  {
    get
    {
      int p = (int)_Pivot;
      return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
    }
  }

  /// <summary>Whether it would show: enabled, active, and its alpha times the alpha of every widget and panel above it is above zero.</summary>
  public bool isVisible
  {
    get
    {
      if (!enabled || !gameObject.activeInHierarchy) return false;
      float finalAlpha = 1f;
      for (Transform t = transform; t != null; t = t.parent)
      {
        foreach (UIRect rect in t.GetComponents<UIRect>()) finalAlpha *= rect.alpha;
      }
      return finalAlpha > 0.001f;
    }
  }

  /// <summary>Rounds the position to whole pixels and the scale to 1 (keeping its sign).</summary>
  public virtual void MakePixelPerfect()
  {
    Vector3 pos = transform.localPosition;
    transform.localPosition = new Vector3((float)Math.Round(pos.x), (float)Math.Round(pos.y), (float)Math.Round(pos.z));
    Vector3 scale = transform.localScale;
    transform.localScale = new Vector3(scale.x < 0 ? -1f : 1f, scale.y < 0 ? -1f : 1f, 1f);
  }
}

public class UILabel : UIWidget
{
  public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
  public enum Effect { None, Shadow, Outline }

  private string _Text = "";

  /// <summary>The raw text as set, BBCode included; null is held as "".</summary>
  public string text { get { return _Text; } set { _Text = value ?? ""; } }
  public int fontSize { get; set; } = 16;
  public FontStyle fontStyle { get; set; }
  public Font trueTypeFont { get; set; }
  public Overflow overflowMethod { get; set; }
  public bool applyGradient { get; set; }
  public Effect effectStyle { get; set; }
  public Color effectColor { get; set; } = Color.black;
  public Vector2 effectDistance { get; set; } = Vector2.one;
}

public class UIBasicSprite : UIWidget
{
  public enum Flip { Nothing, Horizontally, Vertically, Both }

  public Flip flip { get; set; }
}

/// <summary>One sprite of an atlas.</summary>
public class UISpriteData
{
  public string name = "Sprite";
}

/// <summary>
/// An atlas stands for its art: it holds the sprites asked of it by name (the first request of a
/// name adds that sprite).
/// </summary>
public class UIAtlas : MonoBehaviour
{
  public List<UISpriteData> spriteList = new List<UISpriteData>();

  public UISpriteData GetSprite(string name)
  {
    if (string.IsNullOrEmpty(name)) return null;
    foreach (UISpriteData sprite in spriteList)
    {
      if (sprite.name == name) return sprite;
    }
    UISpriteData added = new UISpriteData();
    added.name = name;
    spriteList.Add(added);
    return added;
  }
}

public class UISprite : UIBasicSprite
{
  private UIAtlas _Atlas;
  private UISpriteData _Sprite;
  [SerializeField] private string _SpriteName = "";

  /// <summary>The sprite's atlas; a sprite given none uses a blank atlas on its own object.</summary>
  public UIAtlas atlas
  {
    get
    {
      if (_Atlas == null)
      {
        _Atlas = GetComponent<UIAtlas>();
        if (_Atlas == null) _Atlas = gameObject.AddComponent<UIAtlas>();
      }
      return _Atlas;
    }
    set
    {
      if (_Atlas == value) return;
      _Atlas = value;
      _Sprite = null;
    }
  }

  public string spriteName
  {
    get { return _SpriteName; }
    set
    {
      _SpriteName = value ?? "";
      _Sprite = null;
    }
  }

  /// <summary>Shows the given sprite of the atlas; null keeps the name of the sprite shown before, if any.</summary>
  public void SetAtlasSprite(UISpriteData sp)
  {
    if (sp != null)
    {
      _Sprite = sp;
      _SpriteName = sp.name;
    }
    else
    {
      _SpriteName = _Sprite != null ? _Sprite.name : "";
      _Sprite = null;
    }
  }
}

public class UI2DSprite : UIBasicSprite
{
  /// <summary>The sprite shown; null shows a blank.</summary>
  public Sprite sprite2D { get; set; }

  /// <summary>Rounds like any widget, then takes the sprite's own size.</summary>
  public override void MakePixelPerfect()
  {
    base.MakePixelPerfect();
    if (sprite2D == null) return;
    Rect rect = sprite2D.rect;
    width = Mathf.RoundToInt(rect.width);
    height = Mathf.RoundToInt(rect.height);
  }
}

/// <summary>A panel: its alpha fades everything under it; clipOffset/baseClipRegion are its view (see UIScrollView).</summary>
public class UIPanel : UIRect
{
  private float _Alpha = 1f;

  public override float alpha { get { return _Alpha; } set { _Alpha = Mathf.Clamp01(value); } }
  public int depth { get; set; }
  public Vector2 clipOffset { get; set; }
  public Vector4 baseClipRegion { get; set; }
}
