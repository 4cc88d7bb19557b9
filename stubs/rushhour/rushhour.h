/* Stand-in for the native game core "rushhour": internal header shared by the stand-in's C files
 * (each part edits only its own section). */
#ifndef RUSHHOUR_H
#define RUSHHOUR_H

#include <stdint.h>

#define RH_API __attribute__((visibility("default")))

/* ---- N1: session (core, profile, game service / lobby, gamepad / race, player service, game log) ---- */
uint64_t rh_profile_points(void);             /* current points */
int      rh_profile_spend(uint64_t amount);    /* 1 and spent when points cover it, else 0 */
void     rh_profile_add_points(uint64_t amount);
int      rh_profile_corax_unlocked(void);      /* 1 when the profile has unlocked the Corax model */
void     rh_profile_reset(void);               /* profile back to empty (no name) */
void     rh_session_reset(void);               /* lobby, race, peers and game logs back to empty */
void     rh_lobby_forget_callbacks(void);      /* the test hook drops every registered callback */
void     rh_race_forget_callbacks(void);
void     rh_profile_forget_callbacks(void);
void     rh_audio_forget_callbacks(void);
/* At a game's end N1 calls rh_commander_add_stars(commanderId, gameDefinitionId, n) for each AI commander the local player
 * beat (n = stars newly earned, maybe 0), then takes the unlocks and achievements for the local player's result; medals go
 * by the RH_MEDAL_* meanings, with rh_medal_reward points. */

/* ---- N2: catalogue and cars ---- */
void     rh_catalogue_reset(void);
void     rh_vehicles_reset(void);
uint32_t rh_commander_total_stars(void);      /* sum of stars earned over all commanders/game types */
uint32_t rh_commander_max_stars(void);
void     rh_commander_add_stars(uint32_t commanderId, uint32_t gameDefinitionId, uint32_t stars);
int      rh_vehicle_exists(uint64_t uuid);
int      rh_vehicle_in_reach(uint64_t uuid);    /* a listed car whose signal is strong enough to connect */
void     rh_vehicles_sense(void);              /* re-reads the cars' signal from the vehicles file (a car no longer there is out of reach) */
int      rh_vehicles_changed(void);            /* 1 when the vehicles file changed since last asked (its cars are sensed again) */
int      rh_vehicle_off_track(uint64_t uuid);  /* 1 while the vehicles file marks the car offtrack */
/* requested by N1 (to be implemented by N2): */
void     rh_vehicle_set_connected(uint64_t uuid, int connected); /* the lobby connected (1) / released (0) the car:
                                                                    its ConnectionState becomes Connected(3) / Disconnected(1) */
uint8_t  rh_vehicle_battery(uint64_t uuid);   /* Cyvavio.BatteryState flags of a listed car (0 when unknown) */
uint32_t rh_vehicle_uuids(uint64_t* out, uint32_t capacity); /* ids of the listed cars (up to capacity); returns how many are listed */
uint16_t rh_vehicle_bounty(uint64_t uuid);    /* the car's advertised Bounty: points paid for beating it */
uint32_t rh_vehicle_equipped_items(uint64_t uuid, uint32_t bayType, uint32_t* out, uint32_t capacity);
                                              /* game item ids equipped on the car in bay 1 (attack) or 2 (support); returns the count.
                                                 A race needs every listed car to carry at least one attack and one support item */
#define RH_ACHIEVEMENT_CORAX_UNLOCK 1         /* = AchievementDefinitionIdValues.ACHIEVEMENT_DEFINITION_CORAX_UNLOCK */
#define RH_ACHIEVEMENT_FINAL_COMMANDER 2      /* = AchievementDefinitionIdValues.ACHIEVEMENT_DEFINITION_FINAL_COMMANDER */
/* more from N2: */
uint32_t rh_strcopy(char* out, uint32_t size, const char* text); /* text into a buffer of size bytes (cut, NUL-ended); returns strlen(text) */
uint8_t  rh_vehicle_model(uint64_t uuid);     /* VehiclePool.MODEL_ID_* of a listed car (0 when unknown) */
const char* rh_app_version(void);             /* the build's version, as ApplicationServices reports it (e.g. as the bundle version) */
/* Commanders: stars are the local player's star rank per commander (ECommanderStarType, 0..3). Call rh_commander_add_stars
   when the local player beats commanderId in a game of gameDefinitionId (stars may be 0): the rank rises by stars (capped;
   nothing in Practice 2 / Tutorial 4); beating Corax / the final commander earns RH_ACHIEVEMENT_CORAX_UNLOCK /
   RH_ACHIEVEMENT_FINAL_COMMANDER; commanders whose star requirement is met become unlocked. Collect what a game earned with
   the two take functions (each returns the count and empties its list). The final commander is unlocked exactly when
   rh_profile_corax_unlocked() is 1 (so the dev Unlock/Lock Corax override applies); rh_profile_corax_unlocked() should be
   1 once rh_achievement_earned(RH_ACHIEVEMENT_CORAX_UNLOCK) unless the override says otherwise. */
#define RH_COMMANDER_CORAX 6
#define RH_COMMANDER_FINAL 7
int      rh_commander_unlocked(uint32_t commanderId);
uint32_t rh_commander_stars(uint32_t commanderId);
uint32_t rh_commander_star_reward(uint32_t commanderId, uint32_t star); /* points for earning star 1..3 (0 when none) */
uint32_t rh_commander_take_unlocks(uint32_t* out, uint32_t capacity);   /* commanders unlocked since the last take */
uint32_t rh_achievements_take_earned(uint16_t* out, uint32_t capacity); /* achievements earned since the last take */
int      rh_achievement_earned(uint16_t id);
/* Medals (ids for the Result callback) and their reward points. */
#define RH_MEDAL_FIRST_BLOOD 1                /* scored the first hit */
#define RH_MEDAL_SHARPSHOOTER 2               /* dealt the most damage */
#define RH_MEDAL_SURVIVOR 3                   /* destroyed the fewest times */
#define RH_MEDAL_SPEEDSTER 4                  /* drove the longest distance */
#define RH_MEDAL_CHAMPION 5                   /* won the game (a trophy) */
uint32_t rh_medal_reward(uint32_t medalId);
/* Game items (GameItem ids; bay 1 attack, 2 support). */
#define RH_BAY_ATTACK 1
#define RH_BAY_SUPPORT 2
enum { RH_ITEM_BLASTER = 1, RH_ITEM_CANNON, RH_ITEM_MISSILE, RH_ITEM_TRACTOR_BEAM, RH_ITEM_SHIELD, RH_ITEM_TURBO,
       RH_ITEM_REPAIR_KIT, RH_ITEM_EMP, RH_ITEM_LANCE };
typedef struct {
  uint8_t id, bay;
  uint32_t price;
  float activationDelay;                      /* seconds */
  uint32_t availableInLoadOut;                /* 0: not sold (the Corax's built-in Lance) */
  const char *name, *image, *trait, *description;
} rh_item;
const rh_item* rh_item_get(uint32_t id);      /* NULL when unknown */
uint32_t rh_item_count(void);
const rh_item* rh_item_at(uint32_t index);

#endif
