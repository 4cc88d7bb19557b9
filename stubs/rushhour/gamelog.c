/* Stand-in for the native game core "rushhour", game log and developer hooks: finished games are recorded in memory,
 * listed, replayed and deleted; the crash and guide requests only say what they would do. */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include "session.h"

#define RH_MAX_LOGS 16

typedef struct {
  char     name[64];
  uint64_t date;
  char     summary[512];
  rh_lobby lobby;
} rh_log;

static rh_log logs[RH_MAX_LOGS];
static uint32_t logCount, logSerial;

static rh_log* log_find(const char* name) {
  for (uint32_t i = 0; i < logCount; i++) {
    if (name && strcmp(logs[i].name, name) == 0) {
      return &logs[i];
    }
  }
  return NULL;
}

void rh_gamelog_reset(void) {
  logCount = 0;
  logSerial = 0;
}

/* Records the game that has just ended (the oldest record goes when the log is full). */
void rh_gamelog_record(const char* summary) {
  static const char* kinds[] = {"game", "battle", "practice", "game", "tutorial", "game", "race"};
  if (logCount == RH_MAX_LOGS) {
    memmove(&logs[0], &logs[1], (RH_MAX_LOGS - 1) * sizeof(rh_log));
    logCount--;
  }
  rh_log* l = &logs[logCount++];
  logSerial++;
  uint32_t def = rh_session.gameDefinitionId;
  snprintf(l->name, sizeof l->name, "%s-%03u-%llx", kinds[def < 7 ? def : 0], logSerial,
           (unsigned long long)rh_session.gameId);
  l->date = (uint64_t)time(NULL) * 1000 + logSerial % 1000;
  snprintf(l->summary, sizeof l->summary, "%s", summary);
  l->lobby = rh_session;
}

RH_API uint32_t NativeMetaGameGetNumGameLogs(void) { return logCount; }

RH_API uint32_t NativeMetaGameGetGameLogNames(char** sb, uint32_t arraySize, uint32_t stringSize) {
  uint32_t n = 0;
  for (; sb && n < logCount && n < arraySize && stringSize; n++) {
    snprintf(sb[n], stringSize, "%s", logs[n].name);
  }
  return n;
}

RH_API uint64_t NativeMetaGameGetGameLogDate(char* logName) {
  rh_log* l = log_find(logName);
  return l ? l->date : 0;
}

RH_API void NativeMetaGameDeleteGameLog(char* logName) {
  rh_log* l = log_find(logName);
  if (l) {
    memmove(l, l + 1, (size_t)(&logs[logCount] - (l + 1)) * sizeof(rh_log));
    logCount--;
  }
}

/* Plays a logged game back: its lobby, with its players and their final standing, becomes the current one. */
RH_API void NativeGameServiceStartPlaybackGame(char* logName) {
  rh_log* l = log_find(logName);
  if (!l) {
    printf("rushhour: no game log named %s to play back\n", logName ? logName : "(null)");
    fflush(stdout);
    return;
  }
  printf("rushhour: playback of %s: %s\n", l->name, l->summary);
  fflush(stdout);
  rh_lobby_playback(&l->lobby);
}

RH_API void NativeUnityComponentCrashCPlusPlus(void) {
  printf("rushhour: Crash C++ requested: the native core would crash here\n");
  fflush(stdout);
}

RH_API void NativeUnityComponentCrashJava(void) {
  printf("rushhour: Crash Java requested: the Java side would crash here\n");
  fflush(stdout);
}

RH_API void NativeUnityComponentRequestGuide(const char* initParam) {
  printf("rushhour: the guide opens%s%s\n", initParam ? " at " : "", initParam ? initParam : "");
  fflush(stdout);
}
