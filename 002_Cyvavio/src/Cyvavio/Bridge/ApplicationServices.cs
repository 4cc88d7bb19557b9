/*
 * Wraps calls into the native rushhour library. Each string getter makes a StringBuilder of
 * capacity 128 and passes it with that same size as an [Out] buffer for native code to fill, then
 * returns its text. The uint each native getter returns is not read. The remaining wrappers take
 * no arguments and forward straight to native code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Cyvavio.Bridge
{
  /// <summary>
  /// Thin wrappers over the native application service: the app's version, the device's id, the
  /// name of the network the device is on, store links and the application state handlers.
  /// </summary>
  static class ApplicationServices
  {
    /// <summary>
    /// This one value is both the capacity of every StringBuilder and the size passed beside it, so
    /// the two stay equal.
    /// </summary>
    private const int OutStringLength = 128;

    [DllImport("rushhour")]
    private static extern void ApplicationServicesRegisterApplicationStateHandlers();

    public static void RegisterApplicationStateHandlers()
    {
      ApplicationServicesRegisterApplicationStateHandlers();
    }

    [DllImport("rushhour")]
    private static extern uint ApplicationServicesGetAppVersion([Out] StringBuilder sb, uint size);

    public static string GetAppVersion()
    {
      // Using the constant for both arguments matters: if only one changed, native code would be
      // told a buffer size that differs from the capacity actually allocated.
      StringBuilder sb = new StringBuilder(OutStringLength);
      ApplicationServicesGetAppVersion(sb, OutStringLength);
      return sb.ToString();
    }

    [DllImport("rushhour")]
    private static extern uint ApplicationServicesGetAppDisplayVersion([Out] StringBuilder sb, uint size);

    public static string GetAppDisplayVersion()
    {
      StringBuilder sb = new StringBuilder(OutStringLength);
      ApplicationServicesGetAppDisplayVersion(sb, OutStringLength);
      return sb.ToString();
    }

    [DllImport("rushhour")]
    private static extern uint ApplicationServicesGetDeviceID([Out] StringBuilder sb, uint size);

    public static string GetDeviceID()
    {
      StringBuilder sb = new StringBuilder(OutStringLength);
      ApplicationServicesGetDeviceID(sb, OutStringLength);
      return sb.ToString();
    }

    [DllImport("rushhour")]
    private static extern uint ApplicationServicesGetWifiSSIDName([Out] StringBuilder sb, uint size);

    /// <summary>
    /// An empty name means the device is on no network.
    /// </summary>
    public static string GetWifiSSIDName()
    {
      StringBuilder sb = new StringBuilder(OutStringLength);
      ApplicationServicesGetWifiSSIDName(sb, OutStringLength);
      return sb.ToString();
    }

    [DllImport("rushhour")]
    private static extern void ApplicationServicesOpenAppStoreLink();

    public static void OpenAppStoreLink()
    {
      ApplicationServicesOpenAppStoreLink();
    }

    [DllImport("rushhour")]
    private static extern void ApplicationServicesOpenOverDriveAppStoreLink();

    public static void OpenOverDriveAppStoreLink()
    {
      ApplicationServicesOpenOverDriveAppStoreLink();
    }
  }
}
