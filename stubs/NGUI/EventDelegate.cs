// NGUI replacement stand-in: EventDelegate, the lists of handlers that buttons, tweens, inputs and sliders run.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// A handler bound either to a method of a MonoBehaviour, found by name (private and inherited
/// too), or to a plain callback. Parameters of a bound method come from <see cref="parameters"/>.
/// </summary>
public class EventDelegate
{
  public delegate void Callback();

  /// <summary>
  /// One argument of a bound method: a fixed value, or the field/property <c>field</c> of
  /// <c>obj</c>, or <c>obj</c> itself when it has no such member. Unset, it passes null.
  /// </summary>
  public class Parameter
  {
    public UnityEngine.Object obj;
    public string field;
    public Type expectedType = typeof(void);
    private object _Value;

    public Parameter() { }
    public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
    public Parameter(object value) { _Value = value; }

    public object value
    {
      get
      {
        if (_Value != null) return _Value;
        if (obj != null && !string.IsNullOrEmpty(this.field))
        {
          Type type = obj.GetType();
          PropertyInfo property = type.GetProperty(this.field);
          if (property != null) return property.GetValue(obj, null);
          FieldInfo fieldInfo = type.GetField(this.field);
          if (fieldInfo != null) return fieldInfo.GetValue(obj);
        }
        if (obj != null) return obj;
        return null;
      }
      set { _Value = value; }
    }
  }

  private const BindingFlags _Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

  public bool oneShot;
  private MonoBehaviour _Target;
  private string _MethodName;
  private Callback _Callback;
  private MethodInfo _Method;
  private Parameter[] _Parameters;

  public EventDelegate() { }
  public EventDelegate(Callback call) { Set(call); }
  public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

  public MonoBehaviour target { get { return _Target; } }
  public string methodName { get { return _MethodName; } }

  /// <summary>One Parameter per argument of the bound method (empty for callbacks).</summary>
  public Parameter[] parameters
  {
    get { Cache(); return _Parameters ?? (_Parameters = new Parameter[0]); }
  }

  public void Set(MonoBehaviour target, string methodName)
  {
    _Callback = null;
    _Method = null;
    _Parameters = null;
    _Target = target;
    _MethodName = methodName;
  }

  /// <summary>A callback is kept as it is; one on a MonoBehaviour also records its target and method name, for equality.</summary>
  public void Set(Callback call)
  {
    _Method = null;
    _Parameters = null;
    _Callback = call;
    _Target = call != null ? call.Target as MonoBehaviour : null;
    _MethodName = (object)_Target != null ? call.Method.Name : null;
  }

  private void Cache()
  {
    if (_Callback != null || _Method != null || (object)_Target == null || string.IsNullOrEmpty(_MethodName)) return;
    for (Type type = _Target.GetType(); type != null && _Method == null; type = type.BaseType)
    {
      foreach (MethodInfo method in type.GetMethods(_Flags))
      {
        if (method.Name == _MethodName && method.ReturnType == typeof(void)) { _Method = method; break; }
      }
    }
    if (_Method == null)
    {
      Debug.LogError("EventDelegate: " + _Target.GetType() + " has no void method " + _MethodName);
      return;
    }
    ParameterInfo[] info = _Method.GetParameters();
    if (_Parameters == null || _Parameters.Length != info.Length)
    {
      _Parameters = new Parameter[info.Length];
      for (int i = 0; i < info.Length; ++i) _Parameters[i] = new Parameter();
    }
    for (int i = 0; i < info.Length; ++i) _Parameters[i].expectedType = info[i].ParameterType;
  }

  /// <summary>Runs the handler. A handler whose MonoBehaviour was destroyed does nothing.</summary>
  public bool Execute()
  {
    if ((object)_Target != null && _Target == null) return false;
    if (_Callback != null)
    {
      _Callback();
      return true;
    }
    Cache();
    if (_Method == null) return false;
    object[] args = null;
    if (_Parameters.Length > 0)
    {
      args = new object[_Parameters.Length];
      for (int i = 0; i < args.Length; ++i) args[i] = _Parameters[i] != null ? _Parameters[i].value : null;
    }
    try
    {
      _Method.Invoke(_Target, args);
    }
    catch (TargetInvocationException ex)
    {
      ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
    }
    return true;
  }

  public override bool Equals(object obj)
  {
    Callback callback = obj as Callback;
    if (callback != null)
    {
      if (callback.Equals(_Callback)) return true;
      return (object)_Target != null && ReferenceEquals(callback.Target, _Target) && callback.Method.Name == _MethodName;
    }
    EventDelegate other = obj as EventDelegate;
    if (other == null) return false;
    if (_Callback != null && other._Callback != null) return _Callback.Equals(other._Callback);
    return (object)_Target != null && ReferenceEquals(_Target, other._Target) && _MethodName == other._MethodName;
  }

  public override int GetHashCode()
  {
    return (object)_Target != null ? _Target.GetHashCode() ^ (_MethodName ?? "").GetHashCode() : (_Callback != null ? _Callback.GetHashCode() : 0);
  }

  public override string ToString()
  {
    if ((object)_Target != null) return _Target.GetType().Name + "/" + _MethodName;
    return _Callback != null ? "[delegate]" : "[empty]";
  }

  /// <summary>Runs each entry in order; oneShot entries are removed after they run. A throwing handler is logged and the rest still run.</summary>
  public static void Execute(List<EventDelegate> list)
  {
    if (list == null) return;
    for (int i = 0; i < list.Count; )
    {
      EventDelegate del = list[i];
      if (del != null)
      {
        try
        {
          del.Execute();
        }
        catch (Exception ex)
        {
          Debug.LogException(ex);
        }
        if (i >= list.Count) break;
        if (list[i] != del) continue;
        if (del.oneShot)
        {
          list.RemoveAt(i);
          continue;
        }
      }
      ++i;
    }
  }

  /// <summary>Clears the list, then adds the delegate.</summary>
  public static void Set(List<EventDelegate> list, EventDelegate del)
  {
    if (list == null) return;
    list.Clear();
    list.Add(del);
  }

  public static EventDelegate Add(List<EventDelegate> list, Callback callback)
  {
    return Add(list, callback, false);
  }

  /// <summary>Adds a copy of the callback unless an equal entry is already there.</summary>
  public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
  {
    if (list == null) return null;
    foreach (EventDelegate existing in list)
    {
      if (existing != null && existing.Equals(callback)) return existing;
    }
    EventDelegate del = new EventDelegate(callback);
    del.oneShot = oneShot;
    list.Add(del);
    return del;
  }

  public static void Add(List<EventDelegate> list, EventDelegate ev)
  {
    Add(list, ev, ev.oneShot);
  }

  /// <summary>Adds a copy of the delegate (same target, method and parameters) unless an equal entry is already there.</summary>
  public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
  {
    if (list == null || ev == null) return;
    if (ev._Callback != null)
    {
      Add(list, ev._Callback, oneShot);
      return;
    }
    foreach (EventDelegate existing in list)
    {
      if (existing != null && existing.Equals(ev)) return;
    }
    EventDelegate copy = new EventDelegate(ev._Target, ev._MethodName);
    copy.oneShot = oneShot;
    if (ev._Parameters != null) copy._Parameters = (Parameter[])ev._Parameters.Clone();
    list.Add(copy);
  }
}
