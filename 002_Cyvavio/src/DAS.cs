using System;

/// <summary>
/// Logging and analytics: every call writes one line "DAS Level tag: message" to standard output.
/// There is no analytics server here, so enabling the network only says so.
/// </summary>
public static class DAS
{
  public static class InitNetworkFlags
  {
    public const int kUseDevAppKey = 1 << 0;
    public const int kUseProdAppKey = 1 << 1;
  }

  public static void Info(string tag, string message) { Write("Info", tag, message); }
  public static void Event(string name, string value) { Write("Event", name, value); }
  public static void Debug(string tag, string message) { Write("Debug", tag, message); }
  public static void Error(string tag, string message) { Write("Error", tag, message); }
  public static void SetGlobal(string key, string value) { Write("Global", key, value ?? "(cleared)"); }
  public static void EnableNetwork(int flags) { Write("Network", "Enable", "flags " + flags); }
  public static void DisableNetwork(int flags) { Write("Network", "Disable", "flags " + flags); }

  private static void Write(string level, string tag, string message)
  {
    Console.WriteLine("DAS " + level + " " + tag + ": " + message);
  }
}
