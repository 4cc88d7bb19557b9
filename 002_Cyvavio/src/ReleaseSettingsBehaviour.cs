/*
 * Settings screen that copies AudioController volumes and stored flags into its sliders and
 * checkboxes on transition in. Slider changes are applied live while the screen is open, and
 * everything is persisted on transition out. The handlers are hooked in DidTransitionIn, after
 * WillTransitionIn has set the starting values. WillTransitionOut copies the music and FX slider
 * values back, writes the volumes and vibration flag to PlayerPrefs, sends the notification choice
 * to the profile service, saves, and reapplies the volumes. Turning notifications off opens a
 * confirmation popup whose "no" button turns the checkbox back on.
 */
using System;
using UnityEngine;
using Cyvavio;
using Cyvavio.Bridge;

public class ReleaseSettingsBehaviour : BaseBehaviour
{
    /// <summary>
    /// Integer values stored under VIBRATION_KEY, since PlayerPrefs holds ints rather than
    /// booleans.
    /// </summary>
    public static readonly int UNITY_TRUE = 1;
    public static readonly int UNITY_FALSE = 0;
    public static readonly string VIBRATION_KEY = "Vibration";

    /// <summary>
    /// Minimum gap between FX preview sounds while the FX slider is dragged; SFXLastPlayedTimeSec
    /// holds the Time.time of the last preview.
    /// </summary>
    private static readonly float SFXTimeDiffSec = 0.4f;
    private float SFXLastPlayedTimeSec = 0f;

    public UISlider MusicSlider;
    public UISlider FXSlider;
    public UISlider VOSlider;
    public Checkbox VibrationCheckbox;
    public Checkbox NotificationsCheckbox;
    public UILabel VersionLabel;
    public UIButton CloseButton;
    public UIButton PrivacyLink;
    public UILabel DeviceIDLabel;
    public PauseDialogModule DisablePushPopup;
	
    protected override void WillTransitionIn()
    {
        VersionLabel.text = GetAppVersionName();
        string deviceId = GetDeviceID();
        // Resetting to 0 lets the first FX slider change on this visit play its preview at once.
        SFXLastPlayedTimeSec = 0f;
        // Shows at most the last 12 characters, upper-cased; a 20-character ID shows characters 8
        // to 19, and an ID of 12 or fewer characters is shown whole.
        DeviceIDLabel.text = deviceId.Substring(Math.Max(0, deviceId.Length - 12)).ToUpper();
        UpdateMusicVolume();
        UpdateFXVolume();
        UpdateVOVolume();
        UpdateVibrationCheckbox();
        UpdateNotificationsCheckbox();
    }
	
    protected override void DidTransitionIn() 
    {
        CloseButton.onClick.Add( new EventDelegate( this, "PopScene" ) );
        PrivacyLink.onClick.Add( new EventDelegate( this, "PrivacyLinkHandler") );
        MusicSlider.onChange.Add( new EventDelegate( this, "MusicAdjustVolume" ) );
        FXSlider.onChange.Add( new EventDelegate( this, "FXAdjustVolume" ) );
        // onDragFinished is assigned rather than added, so it replaces any earlier handler; it
        // always plays the preview when a drag ends, ignoring the throttle.
        FXSlider.onDragFinished = FXAdjustVolumeDone;
        VOSlider.onChange.Add( new EventDelegate( this, "VOAdjustedVolume" ) );
        NotificationsCheckbox.OnToggled += HandleNotificationOnToggled;
    }

    protected override void WillTransitionOut()
    {
        AudioController.MusicVolume = MusicSlider.value;
        AudioController.SoundFXVolume = FXSlider.value;
        
        PlayerPrefs.SetFloat(AudioController.MUSIC_VOLUME_KEY, AudioController.MusicVolume);
        PlayerPrefs.SetFloat(AudioController.SOUND_FX_VOLUME_KEY, AudioController.SoundFXVolume);
        PlayerPrefs.SetFloat(AudioController.SOUND_VO_VOLUME_KEY, AudioController.SoundVOVolume);
        // Stored as UNITY_TRUE or UNITY_FALSE; UpdateVibrationCheckbox reads it back on the next
        // visit.
        PlayerPrefs.SetInt(VIBRATION_KEY, VibrationCheckbox.toggled ? UNITY_TRUE : UNITY_FALSE);
        ProfileServiceDataSender.SetPushNotificationEnabled(NotificationsCheckbox.toggled);
        DAS.Info("Settings", "Vibration box: " + VibrationCheckbox.toggled );
        DAS.Info("Settings", "NotificationsCheckbox: " + NotificationsCheckbox.toggled );
        PlayerPrefs.Save();
        
        // set all the volumes now because the FX audio state machine looks at this prefs value when state changes
        AudioController.SetVolumeMusic(AudioController.MusicVolume);
        AudioController.SetVolumeSounds(AudioController.SoundFXVolume);
        AudioController.SetVolumeVO(AudioController.SoundVOVolume);
    }

    private void UpdateMusicVolume()
    {
        MusicSlider.value = AudioController.MusicVolume;
    }
    
    private void UpdateFXVolume()
    {
        FXSlider.value = AudioController.SoundFXVolume;
    }

    private void UpdateVOVolume()
    {
        VOSlider.value = AudioController.SoundVOVolume;
    }

    private void FXAdjustVolume()
    {
        AudioController.SoundFXVolume = FXSlider.value;
        AudioController.SetVolumeSounds(AudioController.SoundFXVolume);

        float now = UnityEngine.Time.time;
        // Throttles previews during a drag: with a last play at 3.0 s, changes up to 3.4 s are
        // silent, and the first change after that plays and moves the mark.
        if (SFXLastPlayedTimeSec + SFXTimeDiffSec < now)
        {
            SFXLastPlayedTimeSec = now;
            AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);
        }
    }

    private void FXAdjustVolumeDone()
    {
        AudioController.SoundFXVolume = FXSlider.value;
        AudioController.SetVolumeSounds(AudioController.SoundFXVolume);

        float now = UnityEngine.Time.time;
        SFXLastPlayedTimeSec = now;
        AudioController.PlaySound(AudioSimpleSounds.AudioSimpleSoundsUiMenuBack);
    }

    private void VOAdjustedVolume()
    {
        AudioController.SoundVOVolume = VOSlider.value;
        AudioController.SetVolumeVO(AudioController.SoundVOVolume);

        // Plays a character voice event on every VO change so the new level can be heard.
        AudioController.PlayCommanderEmotionEvent(
                ECharacterEmotionEvent.CEE_CharacterSelected,
                2u);

    }

    private void MusicAdjustVolume()
    {
        AudioController.MusicVolume = MusicSlider.value;
        AudioController.SetVolumeMusic(AudioController.MusicVolume);
    }
    
    private void UpdateVibrationCheckbox()
    {
        // A missing key means the setting was never saved, so vibration starts off.
        if (PlayerPrefs.HasKey(VIBRATION_KEY))
        {
            VibrationCheckbox.Setup( PlayerPrefs.GetInt(VIBRATION_KEY) == UNITY_TRUE );
        }
        else
        {
            VibrationCheckbox.Setup( false );
        }
        DAS.Info("Settings", "Vibration Set To " + VibrationCheckbox.toggled );
    }
    
    private void UpdateNotificationsCheckbox()
    {
        NotificationsCheckbox.Setup( ProfileServiceDataSender.IsPushNotificationEnabled() );
        DAS.Info("Settings", "Vibration Set To " + NotificationsCheckbox.toggled );
    }
    /// <summary>
    /// Only unchecking asks for confirmation; checking needs no step here, because the checkbox
    /// state is sent to the profile service on transition out.
    /// </summary>
    private void HandleNotificationOnToggled( bool isToggled )
    {
        if( !isToggled )
        {
            DisablePushPopup.gameObject.SetActive( true );
            EventDelegate.Add( DisablePushPopup.ResumeButton.onClick, new EventDelegate( this, "OnDisablePushPopupNoPressed" ) );
            EventDelegate.Add( DisablePushPopup.QuitButton.onClick, new EventDelegate( this, "OnDisablePushPopupYesPressed" ) );
        }
    }

    private void OnDisablePushPopupNoPressed()
    {
        // "No" puts the checkbox back on; "yes" only closes the popup, leaving it off for
        // WillTransitionOut to send.
        NotificationsCheckbox.Setup( true );
        DisablePushPopup.gameObject.SetActive( false );    
    }

    private void OnDisablePushPopupYesPressed()
    {
        DisablePushPopup.gameObject.SetActive( false );  
    }    

    private void PrivacyLinkHandler()
    {
        Application.OpenURL("http://go.vendor.example/privacy");
    }

    /// <summary>
    /// Prefixes "V" to at most the first six characters of the display version; a version shorter
    /// than six characters is kept whole.
    /// </summary>
    protected string GetAppVersionName()
    {
        string result = ApplicationServices.GetAppDisplayVersion();

        // Shorten for display
        result = "V" + result.Substring( 0, Math.Min( result.Length, 6 ) );
        
        return result;
    }
    
    private string GetDeviceID()
    {
        return ApplicationServices.GetDeviceID();
    }

}
