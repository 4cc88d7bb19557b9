using System;

namespace Cyvavio
{
  public static class EnumFlags
  {
    /// <summary>
    /// True when every bit of flag is set in value.
    /// </summary>
    public static bool HasFlag<T>(T value, T flag) where T : struct, Enum
    {
      return value.HasFlag(flag);
    }
  }
}
