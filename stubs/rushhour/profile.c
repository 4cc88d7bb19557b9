/* Stand-in for the native game core "rushhour", profile service: the local player's profile (name, avatar, points,
 * records, medals, Corax unlock), held in memory and empty (no name) at each run, and its push notifications (those
 * pending at start come from RUSHHOUR_PUSH, "title|message|dismiss|points", one per ';'). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "session.h"

typedef void (*ProfileUpdateCallback)(uint64_t profileId, const char* name, uint64_t upgradePoints,
    uint64_t totalDistanceTravelled, uint32_t vehiclesRaced, uint64_t gamesCompleted, uint64_t totalMedalCount,
    uint32_t coraxUnlocked, uint32_t avatarId, const uint16_t* medalIds, const uint16_t* medalCounts, uint32_t medalSize);

#define RH_MAX_MEDALS 64
#define RH_MAX_PUSH 8
#define RH_MAX_RACED 32

enum { RH_CORAX_NO_OVERRIDE, RH_CORAX_LOCKED, RH_CORAX_UNLOCKED };

typedef struct { char title[128], message[256], dismiss[64]; uint32_t points; } rh_push;

static struct {
  uint64_t profileId;
  char     name[64];
  uint64_t points, distance, gamesCompleted, medalTotal;
  uint64_t raced[RH_MAX_RACED];
  uint32_t racedCount, avatarId, medalCount;
  uint16_t medalIds[RH_MAX_MEDALS], medalCounts[RH_MAX_MEDALS];
  int      coraxOverride, pushDisabled, pushLoaded;
  rh_push  push[RH_MAX_PUSH];
  uint32_t pushCount;
} profile;

static ProfileUpdateCallback profileUpdate;

void rh_profile_forget_callbacks(void) { profileUpdate = NULL; }

static void profile_send(void) {
  if (profileUpdate) {
    profileUpdate(profile.profileId, profile.name[0] ? profile.name : NULL, profile.points, profile.distance,
                  profile.racedCount, profile.gamesCompleted, profile.medalTotal, rh_profile_corax_unlocked(),
                  profile.avatarId, profile.medalIds, profile.medalCounts, profile.medalCount);
  }
}

void rh_profile_reset(void) {
  memset(&profile, 0, sizeof profile);
}

uint64_t rh_profile_points(void) { return profile.points; }

const char* rh_profile_name(void) { return profile.name; }

uint32_t rh_profile_avatar(void) { return profile.avatarId; }

int rh_profile_spend(uint64_t amount) {
  if (amount > profile.points) {
    return 0;
  }
  profile.points -= amount;
  profile_send();
  return 1;
}

void rh_profile_add_points(uint64_t amount) {
  profile.points += amount;
  profile_send();
}

int rh_profile_corax_unlocked(void) {
  if (profile.coraxOverride != RH_CORAX_NO_OVERRIDE) {
    return profile.coraxOverride == RH_CORAX_UNLOCKED;
  }
  return rh_achievement_earned(RH_ACHIEVEMENT_CORAX_UNLOCK);
}

/* A finished game adds to the records of the local player's profile. */
void rh_profile_game_completed(uint32_t points, float distance, uint64_t uuid, const uint32_t* medalIds,
                               const uint32_t* medalCounts, uint32_t medalSize) {
  profile.points += points;
  profile.gamesCompleted++;
  profile.distance += (uint64_t)(distance + 0.5f);
  uint32_t i = 0;
  while (i < profile.racedCount && profile.raced[i] != uuid) {
    i++;
  }
  if (i == profile.racedCount && uuid != 0 && profile.racedCount < RH_MAX_RACED) {
    profile.raced[profile.racedCount++] = uuid;
  }
  for (uint32_t m = 0; m < medalSize; m++) {
    uint32_t k = 0;
    while (k < profile.medalCount && profile.medalIds[k] != medalIds[m]) {
      k++;
    }
    if (k == profile.medalCount) {
      if (k == RH_MAX_MEDALS) {
        continue;
      }
      profile.medalIds[profile.medalCount++] = (uint16_t)medalIds[m];
    }
    profile.medalCounts[k] += (uint16_t)medalCounts[m];
    profile.medalTotal += medalCounts[m];
  }
  profile_send();
}

RH_API void NativeProfileServiceSetUpdateCallback(ProfileUpdateCallback callback) { profileUpdate = callback; }

RH_API void NativeProfileServiceRequestProfileData(void) { profile_send(); }

RH_API void NativeProfileServiceSetName(const char* name) {
  snprintf(profile.name, sizeof profile.name, "%s", name ? name : "");
  if (profile.name[0] && profile.profileId == 0) {
    profile.profileId = 1;
  }
  rh_player* local = rh_local_player();
  if (local) {
    snprintf(local->name, sizeof local->name, "%s", profile.name);
    rh_player_send_data(local, -1);
  }
  profile_send();
}

RH_API void NativeProfileServiceSetAvatarId(uint32_t avatarId) {
  profile.avatarId = avatarId;
  rh_player* local = rh_local_player();
  if (local) {
    local->avatar = avatarId;
    rh_player_send_data(local, -1);
  }
  profile_send();
}

RH_API void NativeProfileServiceAddPoints(uint32_t points) { rh_profile_add_points(points); }

RH_API uint32_t NativeProfileServiceGetTotalNumStars(void) { return rh_commander_total_stars(); }

RH_API uint32_t NativeProfileServiceGetMaxNumStars(void) { return rh_commander_max_stars(); }

RH_API void RushhourStubQueuePushNotification(const char* title, const char* message, const char* dismissButtonText,
                                              uint32_t points);

/* The notifications pending at start, read once per run from RUSHHOUR_PUSH. */
static void push_load(void) {
  if (profile.pushLoaded) {
    return;
  }
  profile.pushLoaded = 1;
  const char* list = getenv("RUSHHOUR_PUSH");
  char title[128], message[256], dismiss[64];
  unsigned points;
  for (const char* p = list; p && *p; p = strchr(p, ';') ? strchr(p, ';') + 1 : "") {
    if (sscanf(p, "%127[^|;]|%255[^|;]|%63[^|;]|%u", title, message, dismiss, &points) == 4) {
      RushhourStubQueuePushNotification(title, message, dismiss, points);
    }
  }
}

RH_API uint32_t NativeProfileServiceIsPushNotificationAvailable(void) {
  push_load();
  return !profile.pushDisabled && profile.pushCount > 0;
}

RH_API void NativeProfileServiceGetPushNotificationMessage(char* title, char* message, char* dismissButtonText, uint32_t size) {
  const rh_push* p = profile.pushCount ? &profile.push[0] : NULL;
  if (size == 0) {
    return;
  }
  snprintf(title, size, "%s", p ? p->title : "");
  snprintf(message, size, "%s", p ? p->message : "");
  snprintf(dismissButtonText, size, "%s", p ? p->dismiss : "");
}

RH_API uint32_t NativeProfileServiceGetPushNotificationUpgradePoints(void) {
  return profile.pushCount ? profile.push[0].points : 0;
}

/* Drops the oldest notification: the one the caller has just shown and paid out. */
RH_API void NativeProfileServiceClearPushNotifications(void) {
  if (profile.pushCount) {
    memmove(&profile.push[0], &profile.push[1], (profile.pushCount - 1) * sizeof(rh_push));
    profile.pushCount--;
  }
}

RH_API uint32_t NativeProfileServiceIsPushNotificationEnabled(void) { return profile.pushDisabled ? 0 : 1; }

RH_API void NativeProfileServiceSetPushNotificationEnabled(uint32_t enabled) { profile.pushDisabled = (enabled != 1); }

RH_API void NativeProfileServiceLockCoraxOverride(void) {
  profile.coraxOverride = RH_CORAX_LOCKED;
  profile_send();
}

RH_API void NativeProfileServiceUnlockCoraxOverride(void) {
  profile.coraxOverride = RH_CORAX_UNLOCKED;
  profile_send();
}

/* Test hook: a push notification arrives (kept only while notifications are enabled). */
RH_API void RushhourStubQueuePushNotification(const char* title, const char* message, const char* dismissButtonText,
                                              uint32_t points) {
  if (profile.pushDisabled || profile.pushCount == RH_MAX_PUSH) {
    return;
  }
  rh_push* p = &profile.push[profile.pushCount++];
  snprintf(p->title, sizeof p->title, "%s", title ? title : "");
  snprintf(p->message, sizeof p->message, "%s", message ? message : "");
  snprintf(p->dismiss, sizeof p->dismiss, "%s", dismissButtonText ? dismissButtonText : "");
  p->points = points;
}
