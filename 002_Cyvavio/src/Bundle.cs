/*
 * Holds each value boxed in one dictionary keyed by string. Each Put replaces any earlier value
 * under its key, and each typed getter reads through GetObject and casts with as.
 */
using System.Collections.Generic;

/// <summary>
/// Typed values handed from one screen to the next; a getter returns null for a missing key.
/// </summary>
public class Bundle
{
  private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

  public void PutBool(string key, bool value) { _Values[key] = value; }
  public void PutByte(string key, byte value) { _Values[key] = value; }
  public void PutUnsignedInt(string key, uint value) { _Values[key] = value; }
  public void PutUnsignedInt64(string key, ulong value) { _Values[key] = value; }
  public void PutObject(string key, object value) { _Values[key] = value; }

  public bool? GetBool(string key) { return GetObject(key) as bool?; }
  public byte? GetByte(string key) { return GetObject(key) as byte?; }
  /// <summary>
  /// A value put with PutByte, such as 7, reads back here as null, because a boxed byte is not a
  /// uint and as does not convert between numeric types.
  /// </summary>
  public uint? GetUnsignedInt(string key) { return GetObject(key) as uint?; }
  public ulong? GetUnsignedInt64(string key) { return GetObject(key) as ulong?; }

  public object GetObject(string key)
  {
    object value;
    return _Values.TryGetValue(key, out value) ? value : null;
  }
}
