/* Stand-in for the native game core "rushhour": audio (volumes, sounds, music of the game's phases) and commander
 * emotions. Nothing is played: each thing that would play prints one line saying what. */
#include "rushhour.h"
#include <stdio.h>

typedef void (*VolumeUpdateCallback)(float musicVolume, float soundVolume, float voVolume);

static const char* const Sounds[] = {   /* AudioSimpleSounds, without the prefix */
  "UiMenuClick", "UiMenuBack", "UiMenuTransition", "UiNotificationGeneralPositive", "UiNotificationConnection",
  "UiItemMountSecondary", "UiItemMountSecondaryRemove", "UiUpgrade", "UiUpgradeRemove", "CoraxUnlocked", "UiTrackStart",
  "VoNufDelocalized", "VoVehicleDelocalizedPlayer", "VoVehicleDelocalizedAi", "VoVehicleDelocalizedSecond",
  "VoVehicleLowBatteryPlayer", "VoVehicleLowBatteryAi", "UiTrackCrowdWin", "UiTrackCrowdLose",
};

static const char* const Emotions[] = {  /* ECharacterEmotionEvent, without the prefix */
  "CharacterSelected", "CharacterDeselected", "CharacterJoinsWithPreferredCar", "CharacterJoinsWithOtherCar",
  "CharacterCantJoinNoCars", "CharacterCantJoinUpdate", "CharacterCantJoinGenericFail", "CharacterRemovedFromMatch",
  "CharacterCantEarnStars", "CharacterStartCountdown", "CharacterKillsPlayer", "CharacterGetsKilled", "CharacterAboutToWin",
  "CharacterOffTrack", "CharacterWinsAsTeammate", "CharacterLosesAsTeammate", "CharacterWinsAsOpponent",
  "CharacterWinsPlayerNoUpgrades", "CharacterLosesAsOpponentPreferredMatchType", "CharacterLosesAsOpponentOtherMatchType",
  "CharacterLosesAsOpponentOtherCar", "CharacterFinalStarEarned", "CharacterPlayerRematch", "CharacterPlayerNoRematch",
  "CharacterUnlocked",
};

static float MusicVolume = 1.0f, SoundVolume = 1.0f, VoVolume = 1.0f;
static VolumeUpdateCallback VolumeCallback;

void rh_audio_forget_callbacks(void) { VolumeCallback = NULL; }

RH_API uint32_t NativeMetaGameGetGameDefinitionName(uint32_t def, char* sb, uint32_t size);
RH_API uint32_t NativeMetaGameCommanderGetLocalizedNameOut(uint32_t commanderId, char* sb, uint32_t size);

static void Say(const char* what, const char* name, float volume)
{
  printf("rushhour audio: would play %s %s (volume %.2f)\n", what, name, volume);
  fflush(stdout);
}

static void VolumesChanged(void)
{
  if (VolumeCallback) VolumeCallback(MusicVolume, SoundVolume, VoVolume);
}

RH_API void NativeAudioPlaySound(int32_t sound)
{
  if (sound < 0 || sound >= (int32_t)(sizeof Sounds / sizeof Sounds[0])) return;
  int voice = Sounds[sound][0] == 'V' && Sounds[sound][1] == 'o';
  Say(voice ? "the voice line" : "the sound", Sounds[sound], voice ? VoVolume : SoundVolume);
}

RH_API void NativeAudioSetVolumeUpdateCallback(VolumeUpdateCallback volumeUpdateCallback)
{
  VolumeCallback = volumeUpdateCallback;
  VolumesChanged();
}

RH_API void NativeAudioSetVolumeMusic(float volume) { MusicVolume = volume; VolumesChanged(); }
RH_API void NativeAudioSetVolumeSounds(float volume) { SoundVolume = volume; VolumesChanged(); }
RH_API void NativeAudioSetVolumeVO(float volume) { VoVolume = volume; VolumesChanged(); }

RH_API void NativeAudioOnAppStarted(float musicVolume, float sfxVolume, float voiceVolume)
{
  MusicVolume = musicVolume;
  SoundVolume = sfxVolume;
  VoVolume = voiceVolume;
  VolumesChanged();
  Say("the music", "of the menus", MusicVolume);
}

RH_API void NativeAudioOnGameLoading(uint32_t gamePlayerId, uint32_t gameDefinitionId)
{
  char name[64] = "", what[96];
  NativeMetaGameGetGameDefinitionName(gameDefinitionId, name, sizeof name);
  snprintf(what, sizeof what, "for loading a %s game (player %u)", name[0] ? name : "new", gamePlayerId);
  Say("the music", what, MusicVolume);
}

RH_API void NativeAudioOnGameStarted(void) { Say("the music", "of the race", MusicVolume); }
RH_API void NativeAudioOnGameResults(void) { Say("the music", "of the results", MusicVolume); }
RH_API void NativeAudioOnGameDestroyed(void) { Say("the music", "of the menus", MusicVolume); }

RH_API void NativeEmotionServiceRequestEmotionForPlayer(int32_t emotionEvent, uint32_t commanderID)
{
  char name[64] = "", what[128];
  if (emotionEvent < 0 || emotionEvent >= (int32_t)(sizeof Emotions / sizeof Emotions[0])) return;
  NativeMetaGameCommanderGetLocalizedNameOut(commanderID, name, sizeof name);
  if (name[0] == '\0') return;
  snprintf(what, sizeof what, "%s %s", name, Emotions[emotionEvent]);
  Say("the commander voice line", what, VoVolume);
}
