// Stand-in for the engine's static services: Time, Debug, Application, PlayerPrefs, Input, Screen, SystemInfo, Handheld, and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    // Simulated time: Host.Frame advances it by Host.FrameTime.
    public static class Time
    {
        internal static double _Time, _Unscaled;
        public static float time { get { return (float)_Time; } }
        public static float unscaledTime { get { return (float)_Unscaled; } }
        /// <summary>
        /// Unity counts real elapsed seconds here, but this stub returns the simulated unscaled
        /// time, so it always equals unscaledTime.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)_Unscaled; } }
        public static float deltaTime { get { return Host.FrameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Host.FrameTime; } }
        /// <summary>
        /// This is read-only and tied to the frame time, whereas Unity's fixedDeltaTime is a
        /// separate step that can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return Host.FrameTime; } }
        public static float timeScale = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        // The engine loads the level at the end of the current frame (see Host).
        public static void LoadLevel(string name) { Host._PendingScene = name; }
        /// <summary>
        /// This only prints the address, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public static class Handheld
    {
        public static void Vibrate() { Console.WriteLine("Vibrate: the device vibrates"); }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> _Values = new Dictionary<string, object>();
        static T Get<T>(string key, T defaultValue) { object v; return _Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { _Values[key] = value; }
        public static void SetFloat(string key, float value) { _Values[key] = value; }
        public static void SetString(string key, string value) { _Values[key] = value; }
        public static bool HasKey(string key) { return _Values.ContainsKey(key); }
        public static void DeleteKey(string key) { _Values.Remove(key); }
        public static void DeleteAll() { _Values.Clear(); }
        /// <summary>
        /// This does nothing, whereas Unity writes the values to storage; here they live only in
        /// the dictionary and are gone when the run ends.
        /// </summary>
        public static void Save() { }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    // No keyboard or touch screen: the back key is pressed through Host.PressBack; the device lies flat.
    public static class Input
    {
        internal static bool _BackDown;
        internal static float _TiltX;
        // The phone held level, tilted sideways by _TiltX (Host.Tilt).
        public static Vector3 acceleration { get { return new Vector3(_TiltX, 0, -1); } }
        /// <summary>
        /// Unity's GetKeyDown is true only in the frame the key goes down, but here it equals
        /// GetKey and stays true while _BackDown is set. Every key except Escape reads as up.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && _BackDown; }
        public static bool GetKey(KeyCode key) { return key == KeyCode.Escape && _BackDown; }
        /// <summary>
        /// This is always false, so a release is never reported, unlike Unity.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 160f; } }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum NPOTSupport { None, Restricted, Full }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16,
        ARGBInt = 17, RGInt = 18, RInt = 19
    }

    // Answered from the machine; there is no graphics device.
    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType
        {
            get
            {
                try
                {
                    foreach (string line in File.ReadLines("/proc/cpuinfo"))
                        if (line.StartsWith("model name")) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch (Exception) { }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        /// <summary>
        /// Unity reports the machine's RAM in megabytes, but this stub reports the memory the .NET
        /// garbage collector counts as available, which can be less.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceName { get { return "none"; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "none"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsPixelFillrate { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
        public static int supportedRenderTargetCount { get { return 0; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static bool supportsStencil { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return false; }
    }
}
