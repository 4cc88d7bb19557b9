// NGUI replacement stand-in: NGUITools (making, parenting and destroying UI objects) and Localization (the string table in Resources/Localization.txt).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
  /// <summary>A new empty object, last child of <paramref name="parent"/>, at its origin, on its layer.</summary>
  public static GameObject AddChild(GameObject parent)
  {
    GameObject go = new GameObject();
    Attach(go, parent);
    return go;
  }

  /// <summary>An instance of the prefab (its Awake/OnEnable run now), last child of <paramref name="parent"/>, at its origin with rotation identity and scale one, on its layer.</summary>
  public static GameObject AddChild(GameObject parent, GameObject prefab)
  {
    GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
    Attach(go, parent);
    return go;
  }

  /// <summary>A new child object named after <typeparamref name="T"/>, carrying a new T.</summary>
  public static T AddChild<T>(GameObject parent) where T : Component
  {
    GameObject go = AddChild(parent);
    go.name = typeof(T).Name;
    return go.AddComponent<T>();
  }

  private static void Attach(GameObject go, GameObject parent)
  {
    if (go == null || parent == null) return;
    Transform t = go.transform;
    t.parent = parent.transform;
    t.localPosition = Vector3.zero;
    t.localRotation = Quaternion.identity;
    t.localScale = Vector3.one;
    go.layer = parent.layer;
  }

  /// <summary>Takes the object out of its parent at once, then destroys it at the end of the frame.</summary>
  public static void Destroy(UnityEngine.Object obj)
  {
    if (obj == null) return;
    if (obj is Transform) obj = ((Transform)obj).gameObject;
    GameObject go = obj as GameObject;
    if (go != null) go.transform.parent = null;
    UnityEngine.Object.Destroy(obj);
  }

  public static void DestroyImmediate(UnityEngine.Object obj)
  {
    if (obj == null) return;
    UnityEngine.Object.DestroyImmediate(obj);
  }

  /// <summary>The topmost ancestor of the object (itself when it has no parent).</summary>
  public static GameObject GetRoot(GameObject go)
  {
    Transform t = go.transform;
    while (t.parent != null) t = t.parent;
    return t.gameObject;
  }

  /// <summary>Tells the widgets under the object that their parent changed; they keep no cached parent here, so nothing is to be redone.</summary>
  public static void MarkParentAsChanged(GameObject go) { }

  /// <summary>The nearest T on the object or its ancestors, or null.</summary>
  public static T FindInParents<T>(GameObject go) where T : Component
  {
    for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
    {
      T comp = Existing<T>(t.gameObject);
      if (comp != null) return comp;
    }
    return null;
  }

  /// <summary>The T the object already has, or null (never adds one).</summary>
  internal static T Existing<T>(GameObject go) where T : Component
  {
    T[] found = go.GetComponents<T>();
    return found.Length > 0 ? found[0] : null;
  }

  /// <summary>The first T already on the object or under it (active ones), or null (never adds one).</summary>
  internal static T ExistingInChildren<T>(GameObject go) where T : Component
  {
    T[] found = go.GetComponentsInChildren<T>();
    return found.Length > 0 ? found[0] : null;
  }

  /// <summary>Position of <paramref name="t"/> in the local space of <paramref name="space"/> (its ancestor), following positions and scales.</summary>
  internal static Vector3 PositionIn(Transform t, Transform space)
  {
    if (t == space) return Vector3.zero;
    Vector3 p = t.localPosition;
    for (Transform a = t.parent; a != null && a != space; a = a.parent) p = a.localPosition + Vector3.Scale(a.localScale, p);
    return p;
  }

  /// <summary>Whether touches reach the object: its collider, if it has one, is enabled.</summary>
  internal static bool Touchable(GameObject go)
  {
    Collider col = Existing<Collider>(go);
    return col == null || col.enabled;
  }
}

/// <summary>
/// The string table: lines "KEY,English text" of Resources/Localization.txt (the first comma
/// separates; "\n" in the text is a line break). A key with no line comes back as itself.
/// </summary>
public static class Localization
{
  private static Dictionary<string, string> _Table;

  public static string Get(string key)
  {
    if (key == null) return string.Empty;
    if (_Table == null) _Table = Load();
    string text;
    return _Table.TryGetValue(key, out text) ? text : key;
  }

  private static Dictionary<string, string> Load()
  {
    Dictionary<string, string> table = new Dictionary<string, string>();
    TextAsset asset = Resources.Load<TextAsset>("Localization");
    if (asset == null) return table;
    foreach (string rawLine in asset.text.Split('\n'))
    {
      string line = rawLine.TrimEnd('\r');
      int comma = line.IndexOf(',');
      if (comma <= 0) continue;
      string key = line.Substring(0, comma).Trim();
      if (key == "KEY") continue;
      table[key] = line.Substring(comma + 1).Replace("\\n", "\n");
    }
    return table;
  }
}
