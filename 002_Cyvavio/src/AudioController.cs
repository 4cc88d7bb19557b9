using System.Runtime.InteropServices;

/// <summary>
/// C# wrappers for the Rush Hour C++ simulation code
/// </summary>
public class AudioController
{
  /// <summary>
  /// Play the specified non-spatial, global sound
  /// </summary>
  /// <param name="sound">Global sound to play</param>
  [DllImport("rushhour", EntryPoint = "NativeAudioPlaySound")]
  public static extern void PlaySound(AudioSimpleSounds sound);

  /// <summary>
  /// Play the specified emotion event for specific character
  /// </summary>
  /// <param name="event">Global emotion event to play for character</param>
  /// <param name="commanderID">Commander to play character emotion event for</param>
  [DllImport("rushhour", EntryPoint = "NativeEmotionServiceRequestEmotionForPlayer")]
  public static extern void PlayCommanderEmotionEvent(ECharacterEmotionEvent emotionEvent, uint commanderID);

  /// <summary>
  /// Native code calls this with the new music, effects and voice volumes.
  /// </summary>
  private delegate void VolumeUpdateCallback(float musicVolume, float soundVolume, float voVolume);

  [DllImport("rushhour", EntryPoint = "NativeAudioSetVolumeUpdateCallback")]
  private static extern void SetVolumeUpdateCallback(VolumeUpdateCallback volumeUpdateCallback);

  public static readonly string MUSIC_VOLUME_KEY = "KEY_MUSIC";
  public static readonly string SOUND_FX_VOLUME_KEY = "KEY_SOUND_FX";
  public static readonly string SOUND_VO_VOLUME_KEY = "KEY_SOUND_VO";
  
  public static float MusicVolume;
  public static float SoundFXVolume;
  public static float SoundVOVolume;

  /// <summary>
  /// Keeps the static copies and saves all three volumes to PlayerPrefs at once.
  /// </summary>
  public static void VolumeUpdate(float musicVolume, float soundVolume, float voVolume)
  {
    MusicVolume = musicVolume;
    SoundFXVolume = soundVolume;
    SoundVOVolume = voVolume;
    UnityEngine.PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, MusicVolume);
    UnityEngine.PlayerPrefs.SetFloat(SOUND_FX_VOLUME_KEY, SoundFXVolume);
    UnityEngine.PlayerPrefs.SetFloat(SOUND_VO_VOLUME_KEY, SoundVOVolume);
    // Save writes to disk straight away, so a volume change is kept even if the app is closed
    // before it would normally save.
    UnityEngine.PlayerPrefs.Save();
  }

  // Kept in a field so the delegate the native code holds stays alive.
  private static readonly VolumeUpdateCallback VolumeUpdateDelegate = VolumeUpdate;

  public void SubscribeForUpdates()
  {
    SetVolumeUpdateCallback(VolumeUpdateDelegate);
  }

  [DllImport("rushhour", EntryPoint = "NativeAudioSetVolumeMusic")]
  public static extern void SetVolumeMusic(float volume);
    
  [DllImport("rushhour", EntryPoint = "NativeAudioSetVolumeSounds")]
  public static extern void SetVolumeSounds(float volume);

  [DllImport("rushhour", EntryPoint = "NativeAudioSetVolumeVO")]
  public static extern void SetVolumeVO(float volume);
      
  /// <summary>
  /// Called from C# initializer when the game is starting.
  /// </summary>
  [DllImport("rushhour", EntryPoint = "NativeAudioOnAppStarted")]
  public static extern void OnApplicationStarted(float musicVolume, float sfxVolume, float voiceVolume);

  /// <summary>
  /// Called when the game loads and is about to show the blank canvas.
  /// This is the point where the game can be shown with no glitches.
  /// </summary>
  [DllImport("rushhour", EntryPoint = "NativeAudioOnGameLoading")]
  public static extern void OnGameLoading(uint gamePlayerId, uint gameDefinitionId);


  /// <summary>
  /// Called when the game is starting.
  /// </summary>
  [DllImport("rushhour", EntryPoint = "NativeAudioOnGameStarted")]
  public static extern void OnGameStarted();

  /// <summary>
  /// Called when the game has ended and results are starting.
  /// </summary>
  [DllImport("rushhour", EntryPoint = "NativeAudioOnGameResults")]
  public static extern void OnGameResults();

  /// <summary>
  /// Called when the game has ended and being destroyed
  /// </summary>
  [DllImport("rushhour", EntryPoint = "NativeAudioOnGameDestroyed")]
  public static extern void OnGameDestroyed();
}
