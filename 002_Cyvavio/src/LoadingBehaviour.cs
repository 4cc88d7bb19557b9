using UnityEngine;

public class LoadingBehaviour : Cyvavio.BaseBehaviour {
  private static readonly string VIBRATION_KEY = "Vibration";
  private const int UNITY_TRUE = 1;
  private const int UNITY_FALSE = 0;

  public static void InitializeServices () {
    AchievementType.AchievementTypes ();
    GameServiceDataReceiver.Initialize ();
    PlayerServiceDataReceiver.Initialize ();
    ProfileServiceDataReceiver.Initialize ();
    ProfileServiceDataSender.RequestProfileData ();
    Cyvavio.Bridge.ApplicationServices.RegisterApplicationStateHandlers ();
    AudioController.OnApplicationStarted (PlayerPrefs.GetFloat (AudioController.MUSIC_VOLUME_KEY, 1f), PlayerPrefs.GetFloat (AudioController.SOUND_FX_VOLUME_KEY, 1f), PlayerPrefs.GetFloat (AudioController.SOUND_VO_VOLUME_KEY, 1f));
    new AudioController ().SubscribeForUpdates ();
  }

  private void LogSystemInfo() {
    
    DAS.Event ("SystemInfo.deviceModel", SystemInfo.deviceModel);
    DAS.Event ("SystemInfo.deviceType", SystemInfo.deviceType.ToString());
    DAS.Event ("SystemInfo.graphicsDeviceID", SystemInfo.graphicsDeviceID.ToString());
    DAS.Event ("SystemInfo.graphicsDeviceName", SystemInfo.graphicsDeviceName.ToString ());
    DAS.Event ("SystemInfo.graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor.ToString ());
    DAS.Event ("SystemInfo.graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID.ToString ());
    DAS.Event ("SystemInfo.graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion.ToString ());
    DAS.Event ("SystemInfo.graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString ());
    DAS.Event ("SystemInfo.graphicsPixelFillrate", SystemInfo.graphicsPixelFillrate.ToString ());
    DAS.Event ("SystemInfo.graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString ());
    DAS.Event ("SystemInfo.npotSupport", SystemInfo.npotSupport.ToString ());
    DAS.Event ("SystemInfo.operatingSystem", SystemInfo.operatingSystem);
    DAS.Event ("SystemInfo.processorCount", SystemInfo.processorCount.ToString ());
    DAS.Event ("SystemInfo.processorType", SystemInfo.processorType.ToString ());
    DAS.Event ("SystemInfo.supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString ());
    DAS.Event ("SystemInfo.supports3DTextures", SystemInfo.supports3DTextures.ToString ());
    DAS.Event ("SystemInfo.supportsAccelerometer", SystemInfo.supportsAccelerometer.ToString ());
    DAS.Event ("SystemInfo.supportsComputeShaders", SystemInfo.supportsComputeShaders.ToString ());
    DAS.Event ("SystemInfo.supportsGyroscope", SystemInfo.supportsGyroscope.ToString ());
    DAS.Event ("SystemInfo.supportsImageEffects", SystemInfo.supportsImageEffects.ToString ());
    DAS.Event ("SystemInfo.supportsInstancing", SystemInfo.supportsInstancing.ToString ());
    DAS.Event ("SystemInfo.supportsLocationService", SystemInfo.supportsLocationService.ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextures", SystemInfo.supportsRenderTextures.ToString ());
    DAS.Event ("SystemInfo.supportsRenderToCubemap", SystemInfo.supportsRenderToCubemap.ToString ());
    DAS.Event ("SystemInfo.supportsShadows", SystemInfo.supportsShadows.ToString ());
    DAS.Event ("SystemInfo.supportsSparseTextures", SystemInfo.supportsSparseTextures.ToString ());
    DAS.Event ("SystemInfo.supportsStencil", SystemInfo.supportsStencil.ToString ());
    DAS.Event ("SystemInfo.supportsVibration", SystemInfo.supportsVibration.ToString ());
    DAS.Event ("SystemInfo.systemMemorySize", SystemInfo.systemMemorySize.ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGB32", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGB32).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatDepth", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.Depth).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGBHalf", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGBHalf).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRGB565", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RGB565).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGB4444", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGB4444).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGB1555", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGB1555).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatDefault", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.Default).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatDefaultHDR", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.DefaultHDR).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGBFloat", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGBFloat).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRGFloat", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RGFloat).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRGHalf", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RGHalf).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRFloat", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RFloat).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRHalf", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RHalf).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatR8", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.R8).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatARGBInt", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.ARGBInt).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRGInt", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RGInt).ToString ());
    DAS.Event ("SystemInfo.supportsRenderTextureFormatRInt", SystemInfo.SupportsRenderTextureFormat (RenderTextureFormat.RInt).ToString ());
  }

  protected override void WillTransitionIn() {
    LogSystemInfo ();
    ProfileServiceDataReceiver.OnProfileServiceUpdated += ReceiveProfileUpdateEvent;
    InitializeServices ();
  }

  protected override void WillTransitionOut() {
    ProfileServiceDataReceiver.OnProfileServiceUpdated -= ReceiveProfileUpdateEvent;
  }

  private void ReceiveProfileUpdateEvent() {
    ProfileData profileData = ProfileServiceDataReceiver.GetLocalProfile ();
    #if CYVAVIO_DEV_CHEATS || UNITY_IOS
    DAS.EnableNetwork (DAS.InitNetworkFlags.kUseDevAppKey);
    #else
    DAS.EnableNetwork (DAS.InitNetworkFlags.kUseProdAppKey);
    #endif
    if (profileData.Name == null || (profileData.Name.Length < 1)) {
      DispatchMain (() => {
        PlayerPrefs.SetInt (VIBRATION_KEY, UNITY_TRUE);
        PlayerPrefs.Save ();
        DAS.Event ("Tutorial", "no profile yet, pushing to tutorial welcome");
        PlayerPrefs.DeleteKey (TutorialConstants.TutorialSoundSceneKey);
        PushScene ("TutorialWelcomeScene");
      });
    } else {
      DAS.Event ("Tutorial", "We have a profile, checking to see if we completed tutorial");
      DispatchMain(() => {
        if (!PlayerPrefs.HasKey (TutorialConstants.TutorialCompletedKey)) {
          DAS.Event ("Tutorial", "Has profile but have not completed tutorial, going to tutorial skip scene");
          PushScene ("TutorialSkipScene");
        } else {
          DAS.Event ("Tutorial", "Has profile and completed tutorial, going home");
          PushScene ("HomeScene");
        }
      });
    }
  }
}
