using System;

/// <summary>
/// Build settings. Developer settings are off unless the environment variable
/// CYVAVIO_DEV_SETTINGS is "1".
/// </summary>
public static class BuildConfig
{
  public static bool GetDevSettingsEnabled()
  {
    return Environment.GetEnvironmentVariable("CYVAVIO_DEV_SETTINGS") == "1";
  }
}
