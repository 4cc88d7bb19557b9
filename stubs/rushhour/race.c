/* Stand-in for the native game core "rushhour", gamepad / race: a game runs on the stand-in's ticks, one per steering
 * or throttle request of a player; cars advance, fire their items, score and rank, and the game ends with results. */
#include <stdio.h>
#include <string.h>
#include "session.h"

typedef void (*EnergyCallback)(uint32_t playerId, float energyPercent, float velocityRatePercentPerSeconds,
    uint32_t isReceivingDamage);
typedef void (*DisabledCallback)(uint32_t playerId, uint32_t opponentId, uint32_t itemTypeId, float duration);
typedef void (*ItemListCallback)(uint32_t playerId, const uint32_t* weapons, uint32_t weaponSize,
    const uint32_t* support, uint32_t supportSize);
typedef void (*ItemUpdateCallback)(uint32_t playerId, uint32_t bayType, uint32_t itemType, int32_t itemState);
typedef void (*BayUpdateCallback)(uint32_t playerId, uint32_t bayType, int32_t bayState);
typedef void (*GamepadUpdateCallback)(uint32_t playerId, uint32_t enabled);
typedef void (*ThrottleEnabledCallback)(uint32_t playerId, uint32_t enabled);
typedef void (*ThrottleValueChangedCallback)(uint32_t playerId, float value);
typedef void (*GameEndStateCallback)(int32_t gameEndState);
typedef void (*VehicleDelocalizedCallback)(uint32_t playerId, uint32_t delocalized);
typedef void (*VehicleBatteryLowCallback)(uint32_t playerId, uint32_t isBatteryLow);
typedef void (*GamePauseCallback)(uint32_t playerId, uint32_t ownerId, uint32_t originatorId, uint32_t canResume,
    int32_t state);
typedef void (*PlayerIdCallback)(uint32_t playerId);      /* GameResume, GameQuit, PromptUserStartGame, Rumble */
typedef void (*BattleScoreUpdateCallback)(uint32_t playerId, uint32_t killerId, uint32_t killedId, uint32_t score);
typedef void (*RaceScoreUpdateCallback)(uint32_t playerId, uint32_t lap);
typedef void (*RankUpdateCallback)(uint32_t playerId, uint32_t rank);
typedef void (*GoalCompletedCallback)(uint32_t playerId, uint32_t finalRank, float displayValue);
typedef void (*DemoFinishedCallback)(void);
typedef void (*TutorialOverlayCallback)(int32_t state);
typedef void (*ResultCallback)(uint32_t playerId, float damageDealt, float damageReceived, uint32_t deaths,
    uint32_t kills, uint32_t points, uint32_t rank, float distanceTraveled, float totalTimeInMatch, uint32_t laps,
    uint32_t starPoints, const uint32_t* medalIds, const uint32_t* medalCount, uint32_t medalSize,
    const uint16_t* achievements, uint32_t achievementSize, const uint32_t* bountyIds, const uint32_t* bountyValues,
    uint32_t bountySize, const uint32_t* starCommanderIds, const uint32_t* starTypes, uint32_t starSize,
    const uint32_t* commanderUnlocks, uint32_t unlocksSize);

/* N2's catalogue entry points */
uint32_t NativeMetaGameCommanderGetVehicleLevel(uint32_t commanderId);
uint32_t NativeMetaGameCommanderGetPreferredGameType(uint32_t commanderId);
int32_t  NativeMetaGameCommanderGetPreferredGameValueToReach(uint32_t commanderId);
int32_t  NativeMetaGameCommanderHasStarChallenge(uint32_t commanderId, int32_t starType);

#define RH_TICK_SECONDS 0.025f         /* a pad sends its steering and its throttle every 50 ms */
#define RH_LAPS_PER_TICK 0.02          /* a lap in 50 ticks at full throttle */
#define RH_MILLIMETRES_PER_LAP 5000.0f /* distances are in millimetres, as the profile's total is read */
#define RH_DISABLED_TICKS 60
#define RH_ITEM_USE_TICKS 30
#define RH_ITEM_COOLDOWN_TICKS 40
#define RH_ATTACK_DAMAGE 0.04f
#define RH_ENERGY_REGEN 0.002f
#define RH_MAX_COMMANDERS 32

enum { ITEM_READY = 0, ITEM_IN_USE = 1, ITEM_NOT_USABLE = 2, ITEM_COOLING_DOWN = 4 };   /* ItemActionState */
enum { BAY_ATTACK = 0, BAY_SUPPORT = 1 };

static struct {
  EnergyCallback energy;
  DisabledCallback disabled;
  ItemListCallback itemList;
  ItemUpdateCallback itemUpdate;
  BayUpdateCallback bayUpdate;
  GamepadUpdateCallback gamepadUpdate;
  ThrottleEnabledCallback throttleEnabled;
  ThrottleValueChangedCallback throttleValue;
  GameEndStateCallback gameEnd;
  VehicleDelocalizedCallback delocalized;
  VehicleBatteryLowCallback batteryLow;
  GamePauseCallback pause;
  PlayerIdCallback resume, quit, prompt, rumble;
  BattleScoreUpdateCallback battleScore;
  RaceScoreUpdateCallback raceScore;
  RankUpdateCallback rank;
  GoalCompletedCallback goal;
  DemoFinishedCallback demoFinished;
  TutorialOverlayCallback tutorialOverlay;
  ResultCallback result;
} cb;

void rh_race_forget_callbacks(void) { memset(&cb, 0, sizeof cb); }

static uint32_t registrations, removals;

static struct {
  int started, running, paused, ended, tutorialStage;
  uint32_t ticks, firstHitter;              /* firstHitter: id of the first player to hit, or 0xFFFFFFFF */
} race;

static int is_battle(void) { return rh_session.gameDefinitionId == RH_GAME_BATTLE; }

static uint32_t score_of(const rh_player* p) { return is_battle() ? p->kills : p->laps; }

static int is_local(const rh_player* p) { return p->id == rh_session.localId; }

/* ---- race state ---- */

static void send_item(rh_player* p, int bay) {
  if (cb.itemUpdate && p->itemCount[bay]) {
    cb.itemUpdate(p->id, (uint32_t)bay + 1, p->bayItem[bay], p->bayState[bay]);
  }
}

/* Whether a is ahead of b: battle by kills, then fewer deaths, then damage dealt; race by progress. */
static int ahead(const rh_player* a, const rh_player* b) {
  if (is_battle()) {
    return a->kills != b->kills ? a->kills > b->kills
         : a->deaths != b->deaths ? a->deaths < b->deaths : a->damageDealt > b->damageDealt;
  }
  return a->progress > b->progress;
}

static void send_ranks(int all) {
  rh_player* pl = rh_session.players;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    uint32_t rank = 0;
    for (uint32_t j = 0; j < rh_session.count; j++) {
      rank += j != i && (ahead(&pl[j], &pl[i]) || (j < i && !ahead(&pl[i], &pl[j])));
    }
    if (rank != pl[i].rank || all) {
      pl[i].rank = rank;
      if (cb.rank) {
        cb.rank(pl[i].id, rank);
      }
    }
  }
}

void rh_race_reset(void) {
  memset(&race, 0, sizeof race);
}

void rh_race_stop(void) {
  race.running = 0;
  race.started = 0;
}

void rh_race_start(void) {
  rh_race_reset();
  race.started = 1;
  race.firstHitter = 0xFFFFFFFFu;
  uint16_t stale[8];
  rh_achievements_take_earned(stale, 8);              /* only what this game earns goes into its results */
  uint32_t staleUnlocks[RH_MAX_COMMANDERS];
  rh_commander_take_unlocks(staleUnlocks, RH_MAX_COMMANDERS);
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    p->throttle = p->steering = p->damageDealt = p->damageReceived = p->distance = 0;
    p->energy = p->lastEnergy = 1.0f;
    p->progress = 0;
    p->laps = p->kills = p->deaths = p->finished = p->delocalized = 0;
    p->rank = i;
    p->disabledTicks = p->receivingDamage = p->lastDamage = 0;
    for (int b = 0; b < 2; b++) {
      p->itemCount[b] = p->uuid ? rh_vehicle_equipped_items(p->uuid, (uint32_t)b + 1, p->items[b], 8) : 0;
      if (p->itemCount[b] > 8) {
        p->itemCount[b] = 8;
      }
      p->bayItem[b] = p->itemCount[b] ? p->items[b][0] : 0;
      p->bayState[b] = p->itemCount[b] ? ITEM_READY : ITEM_NOT_USABLE;
      p->bayTicks[b] = 0;
    }
    if (cb.itemList) {
      cb.itemList(p->id, p->items[0], p->itemCount[0], p->items[1], p->itemCount[1]);
    }
    if (cb.throttleEnabled) {
      cb.throttleEnabled(p->id, 0);
    }
    if (cb.batteryLow && p->uuid && (rh_vehicle_battery(p->uuid) & 1)) {
      cb.batteryLow(p->id, 1);
    }
  }
  rh_player* local = rh_local_player();
  if (local && cb.throttleValue) {
    cb.throttleValue(local->id, 0);
  }
  send_ranks(1);
  if (cb.prompt) {
    cb.prompt(RH_SEND_TO_ALL);
  }
}

/* The opponent just ahead in rank, or just behind for the leader, not disabled. */
static rh_player* target_of(const rh_player* p) {
  rh_player* behind = NULL;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* o = &rh_session.players[i];
    if (o == p || o->disabledTicks) {
      continue;
    }
    if (o->rank + 1 == p->rank) {
      return o;
    }
    if (o->rank == p->rank + 1) {
      behind = o;
    }
  }
  return behind;
}

static void item_start(rh_player* p, int bay) {
  if (p->bayState[bay] != ITEM_READY || p->disabledTicks) {
    return;
  }
  p->bayState[bay] = ITEM_IN_USE;
  p->bayTicks[bay] = RH_ITEM_USE_TICKS;
  send_item(p, bay);
}

static void item_stop(rh_player* p, int bay) {
  if (p->bayState[bay] != ITEM_IN_USE) {
    return;
  }
  p->bayState[bay] = ITEM_COOLING_DOWN;
  p->bayTicks[bay] = RH_ITEM_COOLDOWN_TICKS;
  send_item(p, bay);
}

/* An attack drains the target's energy unless its support item shields it; empty energy disables the car. */
static void attack(rh_player* a, rh_player* t) {
  if (!t || t->bayState[BAY_SUPPORT] == ITEM_IN_USE) {
    return;
  }
  if (race.firstHitter == 0xFFFFFFFFu) {
    race.firstHitter = a->id;
  }
  t->energy -= RH_ATTACK_DAMAGE;
  a->damageDealt += RH_ATTACK_DAMAGE;
  t->damageReceived += RH_ATTACK_DAMAGE;
  t->receivingDamage = 1;
  if (t->energy > 0) {
    return;
  }
  t->energy = 0;
  t->disabledTicks = RH_DISABLED_TICKS;
  t->deaths++;
  a->kills++;
  item_stop(a, BAY_ATTACK);
  if (cb.disabled) {
    cb.disabled(t->id, a->id, a->bayItem[BAY_ATTACK], RH_DISABLED_TICKS * RH_TICK_SECONDS);
  }
  if (cb.gamepadUpdate) {
    cb.gamepadUpdate(t->id, 0);                        /* not enabled while disabled */
  }
  if (cb.throttleEnabled) {
    cb.throttleEnabled(t->id, 0);
  }
  if (is_battle() && cb.battleScore) {
    cb.battleScore(RH_SEND_TO_ALL, a->id, t->id, a->kills);
  }
}

static float pace_of(const rh_player* p) {
  if (p->type == RH_PLAYER_AI) {
    float pace = 0.5f + 0.08f * (float)NativeMetaGameCommanderGetVehicleLevel(p->commanderId);
    return pace > 0.9f ? 0.9f : pace;
  }
  return is_local(p) ? p->throttle : 0.75f;                /* a peer's own driving */
}

static void end_game(int how);

/* The cars as the vehicles file has them now: a car marked off the track is delocalized until the mark is gone; a lost
 * car (its line gone, out of reach) pauses the game, as its player's or the AI's car disconnected. */
static int cars_lost(void) {
  rh_vehicles_changed();
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    uint32_t off = p->uuid && rh_vehicle_off_track(p->uuid);
    if (off != p->delocalized && cb.delocalized) {
      cb.delocalized(p->id, off);
    }
    p->delocalized = off;
    if (p->uuid && !rh_vehicle_in_reach(p->uuid)) {
      race.paused = 1;
      if (cb.pause) {
        cb.pause(RH_SEND_TO_ALL, p->id, p->id, 1, p->type == RH_PLAYER_AI ? 4 : 3);  /* (AI)VehicleDisconnected */
      }
      return 1;
    }
  }
  return 0;
}

static void tick(void) {
  if (!race.running || race.paused || race.ended || cars_lost()) {
    return;
  }
  race.ticks++;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_session.players[i].receivingDamage = 0;
  }
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->disabledTicks) {
      if (--p->disabledTicks == 0) {
        p->energy = 1.0f;
        if (cb.gamepadUpdate) {
          cb.gamepadUpdate(p->id, 1);
        }
        if (cb.throttleEnabled) {
          cb.throttleEnabled(p->id, 1);
        }
      }
      continue;
    }
    double step = pace_of(p) * RH_LAPS_PER_TICK;
    p->progress += step;
    p->distance += (float)step * RH_MILLIMETRES_PER_LAP;
    if (!is_battle() && (uint32_t)p->progress > p->laps) {
      p->laps = (uint32_t)p->progress;
      if (cb.raceScore) {
        cb.raceScore(p->id, p->laps);
      }
    }
    if (!is_local(p) && p->itemCount[BAY_ATTACK] && (race.ticks + 17 * i) % 100 == 0) {
      item_start(p, BAY_ATTACK);
    }
    for (int b = 0; b < 2; b++) {
      if (p->bayState[b] == ITEM_IN_USE) {
        if (b == BAY_ATTACK) {
          attack(p, target_of(p));
        }
        if (p->bayState[b] == ITEM_IN_USE && --p->bayTicks[b] == 0) {
          item_stop(p, b);
        }
      } else if (p->bayState[b] == ITEM_COOLING_DOWN && --p->bayTicks[b] == 0) {
        p->bayState[b] = ITEM_READY;
        send_item(p, b);
      }
    }
  }
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (!p->receivingDamage && !p->disabledTicks && p->energy < 1.0f) {
      p->energy = p->energy + RH_ENERGY_REGEN > 1.0f ? 1.0f : p->energy + RH_ENERGY_REGEN;
    }
    if ((int)(p->energy * 10) != (int)(p->lastEnergy * 10) || p->receivingDamage != p->lastDamage) {
      if (cb.energy) {
        cb.energy(p->id, p->energy, p->receivingDamage || p->energy >= 1.0f ? 0 : RH_ENERGY_REGEN / RH_TICK_SECONDS,
                  p->receivingDamage ? 1 : 0);
      }
      if (p->receivingDamage && !p->lastDamage && is_local(p) && cb.rumble) {
        cb.rumble(p->id);
      }
      p->lastEnergy = p->energy;
      p->lastDamage = p->receivingDamage;
    }
  }
  send_ranks(0);
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (rh_session.valueToReach && score_of(p) >= rh_session.valueToReach) {
      p->finished = 1;
      if (cb.goal) {
        cb.goal(p->id, p->rank, (float)score_of(p));
      }
      end_game(RH_END_NORMAL);
      return;
    }
  }
}

/* ---- results ---- */

typedef struct {
  uint32_t medalIds[5], medalCounts[5], medalSize;
  uint16_t achievements[8];
  uint32_t achievementSize;
  uint32_t bountyIds[RH_MAX_PLAYERS], bountyValues[RH_MAX_PLAYERS], bountySize;
  uint32_t starIds[RH_MAX_PLAYERS * 3], starTypes[RH_MAX_PLAYERS * 3], starSize, starPoints;
  uint32_t unlocks[RH_MAX_COMMANDERS], unlockSize;
  uint32_t points;
} rh_result;

static void add_medal(rh_result* r, uint32_t medalId) {
  r->medalIds[r->medalSize] = medalId;
  r->medalCounts[r->medalSize++] = 1;
  r->points += rh_medal_reward(medalId);
}

/* The player best at something (by rank among equals), or NULL when nobody did it. */
static const rh_player* best_by(float (*value)(const rh_player*)) {
  const rh_player* best = NULL;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    const rh_player* p = &rh_session.players[i];
    if (value(p) > 0 && (!best || value(p) > value(best) || (value(p) == value(best) && p->rank < best->rank))) {
      best = p;
    }
  }
  return best;
}
static float damage_of(const rh_player* p) { return p->damageDealt; }
static float distance_of(const rh_player* p) { return p->distance; }
static float survival_of(const rh_player* p) { return 1000.0f - (float)p->deaths; }

/* Each win against an AI commander earns its next star when that star's challenge is met: the first for the win, the
 * second for a win in the commander's preferred game type, the third when the target was also at least its preferred one. */
static void local_stars(const rh_player* local, rh_result* r, int how) {
  uint32_t def = rh_session.gameDefinitionId;
  if (def == RH_GAME_PRACTICE || def == RH_GAME_TUTORIAL) {
    return;
  }
  for (uint32_t k = 0; k < rh_session.count; k++) {
    const rh_player* ai = &rh_session.players[k];
    if (ai->type != RH_PLAYER_AI || ai->rank < local->rank) {
      continue;
    }
    uint32_t c = ai->commanderId, current = rh_commander_stars(c), level = 1;
    if (NativeMetaGameCommanderGetPreferredGameType(c) == def) {
      level = (int32_t)rh_session.valueToReach >= NativeMetaGameCommanderGetPreferredGameValueToReach(c) ? 3 : 2;
    }
    level = how == RH_END_THREE_STARS ? 3 : how == RH_END_FAKE ? 1 : level < current + 1 ? level : current + 1;
    uint32_t earned = 0;
    for (uint32_t star = how == RH_END_FAKE ? 1 : current + 1; star <= level; star++) {
      if (NativeMetaGameCommanderHasStarChallenge(c, (int32_t)star)) {
        r->starIds[r->starSize] = c;
        r->starTypes[r->starSize++] = star;
        r->starPoints += rh_commander_star_reward(c, star);
        earned++;
      }
    }
    if (how != RH_END_FAKE) {
      rh_commander_add_stars(c, def, earned);
    }
  }
  if (how == RH_END_FAKE) {
    r->achievements[r->achievementSize++] = RH_ACHIEVEMENT_CORAX_UNLOCK;
    r->achievements[r->achievementSize++] = RH_ACHIEVEMENT_FINAL_COMMANDER;
    return;
  }
  r->unlockSize = rh_commander_take_unlocks(r->unlocks, RH_MAX_COMMANDERS);
  r->achievementSize = rh_achievements_take_earned(r->achievements, 8);
}

static void end_game(int how) {
  if (!race.started || race.ended) {
    return;
  }
  race.ended = 1;
  race.running = 0;
  rh_player* local = rh_local_player();
  rh_player* pl = rh_session.players;
  send_ranks(0);
  if (local && (how == RH_END_ONE_STAR || how == RH_END_THREE_STARS)) {   /* a dev win puts the local player first */
    for (uint32_t i = 0; i < rh_session.count; i++) {
      pl[i].rank += pl[i].rank < local->rank;
    }
    local->rank = 0;
  } else if (local && how == RH_END_QUIT) {                                 /* the quitter is last */
    for (uint32_t i = 0; i < rh_session.count; i++) {
      pl[i].rank -= pl[i].rank > local->rank;
    }
    local->rank = rh_session.count - 1;
  }
  static rh_result results[RH_MAX_PLAYERS];
  memset(results, 0, sizeof results);
  const rh_player* sharpshooter = best_by(damage_of);
  const rh_player* speedster = best_by(distance_of);
  const rh_player* survivor = best_by(survival_of);
  char summary[512];
  int len = snprintf(summary, sizeof summary, "game %u to %u:", rh_session.gameDefinitionId, rh_session.valueToReach);
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &pl[i];
    rh_result* r = &results[i];
    int fake = how == RH_END_FAKE;
    if (fake || p->id == race.firstHitter) add_medal(r, RH_MEDAL_FIRST_BLOOD);
    if (fake || p == sharpshooter) add_medal(r, RH_MEDAL_SHARPSHOOTER);
    if (fake || p == survivor) add_medal(r, RH_MEDAL_SURVIVOR);
    if (fake || p == speedster) add_medal(r, RH_MEDAL_SPEEDSTER);
    if (fake || p->rank == 0) add_medal(r, RH_MEDAL_CHAMPION);
    for (uint32_t k = 0; k < rh_session.count; k++) {
      uint16_t bounty = pl[k].uuid ? rh_vehicle_bounty(pl[k].uuid) : 0;
      if (k != i && (pl[k].rank > p->rank || fake) && bounty) {
        r->bountyIds[r->bountySize] = pl[k].id;
        r->bountyValues[r->bountySize++] = bounty;
        r->points += bounty;
      }
    }
    if (p == local && how != RH_END_QUIT) {
      local_stars(local, r, how);
      r->points += r->starPoints;
    }
    if (len < (int)sizeof summary) {
      len += snprintf(summary + len, sizeof summary - (size_t)len, " %s rank %u score %u;",
                      p->type == RH_PLAYER_AI ? "AI" : p->name, p->rank + 1, score_of(p));
    }
  }
  if (local && how != RH_END_FAKE && how != RH_END_QUIT) {
    rh_result* r = &results[local - pl];
    rh_profile_game_completed(r->points, local->distance, local->uuid, r->medalIds, r->medalCounts, r->medalSize);
  }
  rh_session.state = RH_LOBBY_RESULTS;
  for (uint32_t i = 0; i < rh_session.count && cb.result; i++) {
    rh_player* p = &pl[i];
    rh_result* r = &results[i];
    float time = p->finished ? race.ticks * RH_TICK_SECONDS : 0;     /* when it finished; 0: it did not finish */
    cb.result(p->id, p->damageDealt * 100, p->damageReceived * 100, p->deaths, p->kills, r->points, p->rank,
              p->distance, time, p->laps, r->starPoints, r->medalIds, r->medalCounts,
              r->medalSize, r->achievements, r->achievementSize, r->bountyIds, r->bountyValues, r->bountySize,
              r->starIds, r->starTypes, r->starSize, r->unlocks, r->unlockSize);
  }
  if (cb.gameEnd) {                                   /* the end state after the results: either order goes */
    cb.gameEnd(5);                                    /* GameEndState Normal */
  }
  rh_gamelog_record(summary);
  rh_session.state = RH_LOBBY_DONE;
  rh_session.hostState = RH_HOST_IN_LOBBY;
  rh_lobby_send_update();
}

/* ---- callback registration ---- */

RH_API void NativeGamepadSetEnergyCallback(EnergyCallback callback) {
  cb.energy = callback;
  registrations++;
}
RH_API void NativeGamepadSetDisabledCallback(DisabledCallback callback) { cb.disabled = callback; }
RH_API void NativeGamepadSetItemListCallback(ItemListCallback callback) { cb.itemList = callback; }
RH_API void NativeGamepadSetItemUpdateCallback(ItemUpdateCallback itemUpdateCallback, BayUpdateCallback bayUpdateCallback,
                                               GamepadUpdateCallback gamepadUpdateCallback) {
  cb.itemUpdate = itemUpdateCallback;
  cb.bayUpdate = bayUpdateCallback;
  cb.gamepadUpdate = gamepadUpdateCallback;
}
RH_API void NativeGamepadSetThrottleCallback(ThrottleEnabledCallback throttleEnabledCallback,
    ThrottleValueChangedCallback throttleValueChangedCallback, GameEndStateCallback gameEndStateCallback) {
  cb.throttleEnabled = throttleEnabledCallback;
  cb.throttleValue = throttleValueChangedCallback;
  cb.gameEnd = gameEndStateCallback;
}
RH_API void NativeGamepadSetVehicleStateCallback(VehicleDelocalizedCallback vehicleDelocalizedCallback,
                                                 VehicleBatteryLowCallback vehicleBatteryLowCallback) {
  cb.delocalized = vehicleDelocalizedCallback;
  cb.batteryLow = vehicleBatteryLowCallback;
}
RH_API void NativeGamepadSetGamePauseCallback(GamePauseCallback callback) { cb.pause = callback; }
RH_API void NativeGamepadSetGameResumeCallback(PlayerIdCallback callback) { cb.resume = callback; }
RH_API void NativeGamepadSetGameQuitCallback(PlayerIdCallback callback) { cb.quit = callback; }
RH_API void NativeGamepadSetPromptUserStartGameCallback(PlayerIdCallback callback) { cb.prompt = callback; }
RH_API void NativeGamepadSetScoreUpdateCallback(BattleScoreUpdateCallback battleScoreUpdateCallback,
                                                RaceScoreUpdateCallback raceScoreUpdateCallback) {
  cb.battleScore = battleScoreUpdateCallback;
  cb.raceScore = raceScoreUpdateCallback;
}
RH_API void NativeGamepadSetRankUpdateCallback(RankUpdateCallback rankUpdateCallback,
                                               GoalCompletedCallback goalCompletedCallback) {
  cb.rank = rankUpdateCallback;
  cb.goal = goalCompletedCallback;
}
RH_API void NativeGamePadSetDemoFinishedCallback(DemoFinishedCallback demoFinishedCallback) {
  cb.demoFinished = demoFinishedCallback;
}
RH_API void NativeGamePadSetTutorialOverlayCallback(TutorialOverlayCallback tutorialOverlayCallback) {
  cb.tutorialOverlay = tutorialOverlayCallback;
}
RH_API void NativeGamePadRumbleCallback(PlayerIdCallback rumbleCallback) { cb.rumble = rumbleCallback; }
RH_API void NativeGamepadSetResultCallback(ResultCallback callback) { cb.result = callback; }

/* Called by a receiver's finalizer, possibly after a newer receiver registered: only the last one's clears. */
RH_API void NativeGamepadRemoveAllDelegates(void) {
  if (++removals >= registrations) {
    memset(&cb, 0, sizeof cb);
  }
}

/* ---- requests ---- */

static int tutorial_overlay(int stage, int32_t overlay) {
  if (rh_session.gameDefinitionId == RH_GAME_TUTORIAL && race.running && race.tutorialStage == stage) {
    race.tutorialStage++;
    if (cb.tutorialOverlay) {
      cb.tutorialOverlay(overlay);
    }
    return 1;
  }
  return 0;
}

RH_API void NativeGamepadRequestBayAction(uint32_t playerId, uint32_t bayType, uint32_t itemType, int32_t action) {
  rh_player* p = rh_player_find((uint8_t)playerId);
  if (!p || !race.running || race.paused || (bayType != 1 && bayType != 2)) {
    return;
  }
  int bay = (int)bayType - 1;
  if (action == 0) {                                   /* ItemStart */
    item_start(p, bay);
  } else if (action == 1) {                            /* ItemStop */
    item_stop(p, bay);
  } else {                                             /* SwitchItemRight / SwitchItemLeft */
    p->bayItem[bay] = itemType;
    send_item(p, bay);
  }
}

RH_API void NativeGamepadRequestSteeringChange(uint32_t playerId, int32_t steeringDecision, float absSteeringValue) {
  rh_player* p = rh_player_find((uint8_t)playerId);
  if (p) {
    p->steering = (float)steeringDecision * absSteeringValue;
    if (p->steering <= -0.3f) {
      tutorial_overlay(2, 4);                          /* turned left: now tilt right */
    } else if (p->steering >= 0.3f && tutorial_overlay(3, 0) && cb.demoFinished) {
      cb.demoFinished();                               /* tilted right: the overlays are through, the demo ends */
    }
  }
  tick();
}

RH_API void NativeGamepadRequestThrottleChange(uint32_t playerId, float throttle) {
  rh_player* p = rh_player_find((uint8_t)playerId);
  if (p) {
    p->throttle = throttle < 0 ? 0 : throttle > 1 ? 1 : throttle;
    if (p->throttle >= 0.5f) {
      tutorial_overlay(1, 3);                          /* throttled up: now tilt left */
    }
  }
  tick();
}

RH_API void NativeGamepadRequestPause(uint32_t playerId) {
  if (race.started && !race.ended && !race.paused) {
    race.paused = 1;
    if (cb.pause) {
      cb.pause(RH_SEND_TO_ALL, playerId, playerId, 1, 1);   /* UserRequested, can resume */
    }
  }
}

RH_API void NativeGamepadRequestResume(uint32_t playerId) {
  (void)playerId;
  if (race.paused) {
    race.paused = 0;
    if (cb.resume) {
      cb.resume(RH_SEND_TO_ALL);
    }
  }
}

RH_API void NativeGamepadRequestQuit(uint32_t playerId) {
  if (cb.quit) {
    cb.quit(playerId);
  }
  end_game(RH_END_QUIT);
}

/* The start lights are over: the cars may drive. */
RH_API void NativeGamepadUserRespondedOK(void) {
  if (!race.started || race.running || race.ended) {
    return;
  }
  race.running = 1;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (cb.throttleEnabled) {
      cb.throttleEnabled(p->id, 1);
    }
    for (int b = 0; b < 2; b++) {
      if (cb.bayUpdate) {
        cb.bayUpdate(p->id, (uint32_t)b + 1, p->itemCount[b] ? 0 : 1);
      }
      send_item(p, b);
    }
  }
  tutorial_overlay(0, 1);                              /* throttle up */
}

RH_API void NativeGamepadRequestNormalGameEnd(void) { end_game(RH_END_NORMAL); }
RH_API void NativeGamepadRequestGameEndOneStar(void) { end_game(RH_END_ONE_STAR); }
RH_API void NativeGamepadRequestGameEndThreeStars(void) { end_game(RH_END_THREE_STARS); }
RH_API void NativeGamepadRequestGameEndFakeData(void) { end_game(RH_END_FAKE); }
