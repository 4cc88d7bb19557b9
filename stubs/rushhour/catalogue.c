/* Stand-in for the native game core "rushhour": the meta-game catalogue (game definitions, medals, achievements,
 * items, commanders) and the local player's commander stars, unlocks and achievements. */
#include "rushhour.h"
#include <string.h>
#include <stdio.h>

#define COUNT(a) (sizeof(a) / sizeof((a)[0]))

uint32_t rh_strcopy(char* out, uint32_t size, const char* text)
{
  uint32_t length = (uint32_t)strlen(text);
  if (out != NULL && size > 0) {
    uint32_t n = length < size - 1 ? length : size - 1;
    memcpy(out, text, n);
    out[n] = '\0';
  }
  return length;
}

/* ---- game definitions (ids = GameType.GAME_DEFINITION_ID_*) ---- */
typedef struct {
  uint32_t id, minPlayers;
  const char *name, *units, *lines[3];
  uint32_t values[5], valueCount;
} GameDefinition;

static const GameDefinition GameDefinitions[] = {
  { 1, 2, "Battle", "Points", { "Hit your opponents to score.", "Most points at the target wins.", "2 or more players" }, { 5, 10, 15, 20 }, 4 },
  { 2, 1, "Practice", "Laps", { "Drive on your own and try", "out your weapons.", "1 or more players" }, { 3, 5, 10 }, 3 },
  { 4, 1, "Tutorial", "Laps", { "Learn to steer, speed up", "and use your weapons.", "1 player" }, { 1 }, 1 },
  { 6, 2, "Race", "Laps", { "Race around the track.", "First to finish the laps wins.", "2 or more players" }, { 3, 5, 7, 10 }, 4 },
};

static const GameDefinition* FindGameDefinition(uint32_t id)
{
  for (size_t i = 0; i < COUNT(GameDefinitions); i++) {
    if (GameDefinitions[i].id == id) return &GameDefinitions[i];
  }
  return NULL;
}

RH_API uint32_t NativeMetaGameGetAllGameDefinitionIds(uint32_t* list, uint32_t size)
{
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(GameDefinitions) && n < size; i++) list[n++] = GameDefinitions[i].id;
  return n;
}

RH_API uint32_t NativeMetaGameGetGameDefinitionName(uint32_t def, char* sb, uint32_t size)
{
  const GameDefinition* d = FindGameDefinition(def);
  return d ? rh_strcopy(sb, size, d->name) : 0;
}

RH_API uint32_t NativeMetaGameGetGameDefinitionMinPlayers(uint32_t def)
{
  const GameDefinition* d = FindGameDefinition(def);
  return d ? d->minPlayers : 0;
}

RH_API uint32_t NativeMetaGameGetGameDefinitionScoreUnits(uint32_t def, char* sb, uint32_t size)
{
  const GameDefinition* d = FindGameDefinition(def);
  return d ? rh_strcopy(sb, size, d->units) : 0;
}

RH_API uint32_t NativeMetaGameGetGameDefinitionDescriptions(uint32_t def, char** sb, uint32_t arraySize, uint32_t stringSize)
{
  const GameDefinition* d = FindGameDefinition(def);
  uint32_t n = 0;
  for (; d != NULL && n < COUNT(d->lines) && n < arraySize; n++) rh_strcopy(sb[n], stringSize, d->lines[n]);
  return n;
}

RH_API uint32_t NativeMetaGameGetGameDefinitionScoreValues(uint32_t def, uint32_t* values, uint32_t arraySize)
{
  const GameDefinition* d = FindGameDefinition(def);
  uint32_t n = 0;
  for (; d != NULL && n < d->valueCount && n < arraySize; n++) values[n] = d->values[n];
  return n;
}

/* ---- medals ---- */
typedef struct {
  uint32_t id;
  const char *name, *description, *image;
  uint32_t reward, isTrophy, sortOrder, isEnabled;
} Medal;

static const Medal Medals[] = {
  { RH_MEDAL_FIRST_BLOOD, "First Blood", "Scored the first hit of the game.", "medal_first_blood.png", 50, 0, 1, 1 },
  { RH_MEDAL_SHARPSHOOTER, "Sharpshooter", "Dealt the most damage in the game.", "medal_sharpshooter.png", 100, 0, 2, 1 },
  { RH_MEDAL_SURVIVOR, "Survivor", "Was destroyed the fewest times in the game.", "medal_survivor.png", 100, 0, 3, 1 },
  { RH_MEDAL_SPEEDSTER, "Speedster", "Drove the longest distance in the game.", "medal_speedster.png", 100, 0, 4, 1 },
  { RH_MEDAL_CHAMPION, "Champion", "Won the game.", "medal_champion.png", 250, 1, 5, 1 },
};

static const Medal* FindMedal(uint32_t id)
{
  for (size_t i = 0; i < COUNT(Medals); i++) {
    if (Medals[i].id == id) return &Medals[i];
  }
  return NULL;
}

uint32_t rh_medal_reward(uint32_t medalId)
{
  const Medal* m = FindMedal(medalId);
  return m ? m->reward : 0;
}

RH_API uint32_t NativeMetaGameGetAllMedalDefinitionIds(uint32_t* list, uint32_t size)
{
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(Medals) && n < size; i++) list[n++] = Medals[i].id;
  return n;
}

RH_API uint32_t NativeMetaGameGetMedalDefinitionName(uint32_t def, char* sb, uint32_t size)
{
  const Medal* m = FindMedal(def);
  return m ? rh_strcopy(sb, size, m->name) : 0;
}

RH_API uint32_t NativeMetaGameGetMedalDefinitionDescription(uint32_t def, char* sb, uint32_t size)
{
  const Medal* m = FindMedal(def);
  return m ? rh_strcopy(sb, size, m->description) : 0;
}

RH_API uint32_t NativeMetaGameGetMedalDefinitionImage(uint32_t def, char* sb, uint32_t size)
{
  const Medal* m = FindMedal(def);
  return m ? rh_strcopy(sb, size, m->image) : 0;
}

RH_API uint32_t NativeMetaGameGetMedalDefinitionData(uint32_t def, uint32_t* list, uint32_t size)
{
  const Medal* m = FindMedal(def);
  if (m == NULL) return 0;
  uint32_t data[5] = { m->reward, m->isTrophy, m->sortOrder, m->isEnabled, 0 };
  uint32_t n = 0;
  for (; n < size && n < COUNT(data); n++) list[n] = data[n];
  return n;
}

/* ---- achievements ---- */
static const struct { uint16_t id; const char* name; } Achievements[] = {
  { RH_ACHIEVEMENT_CORAX_UNLOCK, "Corax Defeated" },
  { RH_ACHIEVEMENT_FINAL_COMMANDER, "Final Commander Defeated" },
};

static uint8_t AchievementEarned[COUNT(Achievements) + 1];
static uint16_t AchievementsPending[8];
static uint32_t AchievementsPendingCount;

RH_API uint32_t NativeMetaGameGetAllAchievementDefinitionIds(uint16_t* list, uint32_t size)
{
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(Achievements) && n < size; i++) list[n++] = Achievements[i].id;
  return n;
}

RH_API uint32_t NativeMetaGameGetAchievementDefinitionName(uint16_t def, char* sb, uint32_t size)
{
  for (size_t i = 0; i < COUNT(Achievements); i++) {
    if (Achievements[i].id == def) return rh_strcopy(sb, size, Achievements[i].name);
  }
  return 0;
}

int rh_achievement_earned(uint16_t id)
{
  return id < COUNT(AchievementEarned) && AchievementEarned[id];
}

static void EarnAchievement(uint16_t id)
{
  if (id < COUNT(AchievementEarned)) AchievementEarned[id] = 1;
  if (AchievementsPendingCount < COUNT(AchievementsPending)) AchievementsPending[AchievementsPendingCount++] = id;
}

uint32_t rh_achievements_take_earned(uint16_t* out, uint32_t capacity)
{
  uint32_t n = AchievementsPendingCount < capacity ? AchievementsPendingCount : capacity;
  memcpy(out, AchievementsPending, n * sizeof(uint16_t));
  AchievementsPendingCount = 0;
  return n;
}

/* ---- items (GameItem; ids are bytes on the cars) ---- */
static const rh_item Items[] = {
  { RH_ITEM_BLASTER, RH_BAY_ATTACK, 0, 0.2f, 1, "Blaster", "blaster", "Rapid Fire", "Fires quick bolts that wear down an opponent's energy." },
  { RH_ITEM_CANNON, RH_BAY_ATTACK, 300, 0.5f, 1, "Cannon", "cannon", "Heavy Hitter", "Slow shots that deal heavy damage." },
  { RH_ITEM_MISSILE, RH_BAY_ATTACK, 500, 1.0f, 1, "Missile", "missile", "Homing", "Locks on to the car ahead and follows it." },
  { RH_ITEM_TRACTOR_BEAM, RH_BAY_ATTACK, 400, 0.8f, 1, "Tractor Beam", "tractor_beam", "Disabler", "Holds an opponent in place for a moment." },
  { RH_ITEM_SHIELD, RH_BAY_SUPPORT, 0, 0.3f, 1, "Shield", "shield", "Defense", "Absorbs incoming damage for a few seconds." },
  { RH_ITEM_TURBO, RH_BAY_SUPPORT, 300, 0.2f, 1, "Turbo", "turbo", "Speed", "A short burst of extra speed." },
  { RH_ITEM_REPAIR_KIT, RH_BAY_SUPPORT, 400, 1.0f, 1, "Repair Kit", "repair_kit", "Recovery", "Restores part of your energy." },
  { RH_ITEM_EMP, RH_BAY_SUPPORT, 600, 1.5f, 1, "EMP", "emp", "Disabler", "Disables the weapons of nearby cars." },
  { RH_ITEM_LANCE, RH_BAY_ATTACK, 0, 0.6f, 0, "Lance", "lance", "Signature", "A beam weapon built into the Corax. It cannot be removed." },
};

uint32_t rh_item_count(void) { return COUNT(Items); }
const rh_item* rh_item_at(uint32_t index) { return index < COUNT(Items) ? &Items[index] : NULL; }

const rh_item* rh_item_get(uint32_t id)
{
  for (size_t i = 0; i < COUNT(Items); i++) {
    if (Items[i].id == id) return &Items[i];
  }
  return NULL;
}

RH_API uint32_t NativeMetaGameGetAllItemIds(uint32_t* itemTypes, uint32_t arraySize)
{
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(Items) && n < arraySize; i++) itemTypes[n++] = Items[i].id;
  return n;
}

RH_API uint32_t NativeMetaGameGetItemDefinition(uint32_t itemType, uint32_t* price, float* activationDelay, uint32_t* bayType,
    uint32_t* isAvailableInLoadOut, uint32_t stringSize, char* imageName, char* iconName, char* itemName,
    char* armoryMovieName, char* trait, uint32_t descriptionSize, char* itemDescription)
{
  const rh_item* item = rh_item_get(itemType);
  if (item == NULL) return 0;
  char text[64];
  *price = item->price;
  *activationDelay = item->activationDelay;
  *bayType = item->bay;
  *isAvailableInLoadOut = item->availableInLoadOut;
  snprintf(text, sizeof text, "%s.png", item->image);
  rh_strcopy(imageName, stringSize, text);
  snprintf(text, sizeof text, "%s_icon.png", item->image);
  rh_strcopy(iconName, stringSize, text);
  snprintf(text, sizeof text, "armory_%s", item->image);
  rh_strcopy(armoryMovieName, stringSize, text);
  rh_strcopy(itemName, stringSize, item->name);
  rh_strcopy(trait, stringSize, item->trait);
  rh_strcopy(itemDescription, descriptionSize, item->description);
  return 1;
}

/* ---- commanders ---- */
#define UNLOCKED_WITH_CORAX 0xFFFFFFFFu  /* unlocked together with the Corax model (profile, dev override included) */

typedef struct {
  uint32_t id, displayOrder, level;
  const char *name, *style, *description, *image;
  uint32_t itemId, modelId, gameDefinitionId;
  int32_t valueToReach;
  uint32_t starsToUnlock, starChallenges;
} Commander;

static const Commander Commanders[] = {
  { 1, 1, 1, "Rook", "Rookie", "A young racer who loves a clean line.", "commander_rook", RH_ITEM_BLASTER, 1, 6, 3, 0, 3 },
  { 2, 2, 2, "Vega", "Sniper", "Picks off rivals from a distance.", "commander_vega", RH_ITEM_CANNON, 2, 1, 5, 0, 3 },
  { 3, 3, 3, "Talon", "Brawler", "Rams first and asks questions later.", "commander_talon", RH_ITEM_MISSILE, 3, 6, 5, 2, 3 },
  { 4, 4, 4, "Mara", "Tactician", "Plans every move three corners ahead.", "commander_mara", RH_ITEM_TURBO, 4, 1, 10, 4, 3 },
  { 5, 5, 5, "Hex", "Trickster", "Fights with every gadget she owns.", "commander_hex", RH_ITEM_EMP, 6, 6, 7, 7, 3 },
  { RH_COMMANDER_CORAX, 6, 6, "Corax", "Destroyer", "Drives the car that bears his name.", "commander_corax", RH_ITEM_LANCE, 5, 1, 15, 10, 3 },
  { RH_COMMANDER_FINAL, 7, 7, "Sovereign", "Champion", "The last and strongest commander.", "commander_sovereign", RH_ITEM_TRACTOR_BEAM, 7, 1, 20, UNLOCKED_WITH_CORAX, 0 },
};

static uint32_t CommanderStars[COUNT(Commanders)];
static uint32_t CommanderUnlocksPending[COUNT(Commanders)];
static uint32_t CommanderUnlocksPendingCount;

static int FindCommander(uint32_t id)
{
  for (size_t i = 0; i < COUNT(Commanders); i++) {
    if (Commanders[i].id == id) return (int)i;
  }
  return -1;
}

uint32_t rh_commander_total_stars(void)
{
  uint32_t total = 0;
  for (size_t i = 0; i < COUNT(Commanders); i++) total += CommanderStars[i];
  return total;
}

uint32_t rh_commander_max_stars(void)
{
  uint32_t total = 0;
  for (size_t i = 0; i < COUNT(Commanders); i++) total += Commanders[i].starChallenges;
  return total;
}

static int CommanderUnlockedIndex(size_t i, int coraxUnlocked)
{
  if (Commanders[i].starsToUnlock == UNLOCKED_WITH_CORAX) return coraxUnlocked;
  return rh_commander_total_stars() >= Commanders[i].starsToUnlock;
}

int rh_commander_unlocked(uint32_t commanderId)
{
  int i = FindCommander(commanderId);
  return i >= 0 && CommanderUnlockedIndex((size_t)i, rh_profile_corax_unlocked());
}

uint32_t rh_commander_stars(uint32_t commanderId)
{
  int i = FindCommander(commanderId);
  return i >= 0 ? CommanderStars[i] : 0;
}

uint32_t rh_commander_star_reward(uint32_t commanderId, uint32_t star)
{
  int i = FindCommander(commanderId);
  if (i < 0 || star < 1 || star > Commanders[i].starChallenges) return 0;
  return 100 * star * Commanders[i].level;
}

void rh_commander_add_stars(uint32_t commanderId, uint32_t gameDefinitionId, uint32_t stars)
{
  int c = FindCommander(commanderId);
  if (c < 0 || gameDefinitionId == 2 || gameDefinitionId == 4) return;  /* practice and tutorial earn nothing */
  int coraxBefore = rh_profile_corax_unlocked();
  uint8_t unlockedBefore[COUNT(Commanders)];
  for (size_t i = 0; i < COUNT(Commanders); i++) unlockedBefore[i] = (uint8_t)CommanderUnlockedIndex(i, coraxBefore);
  CommanderStars[c] = CommanderStars[c] + stars > Commanders[c].starChallenges ? Commanders[c].starChallenges : CommanderStars[c] + stars;
  if (commanderId == RH_COMMANDER_CORAX && !rh_achievement_earned(RH_ACHIEVEMENT_CORAX_UNLOCK)) EarnAchievement(RH_ACHIEVEMENT_CORAX_UNLOCK);
  if (commanderId == RH_COMMANDER_FINAL && !rh_achievement_earned(RH_ACHIEVEMENT_FINAL_COMMANDER)) EarnAchievement(RH_ACHIEVEMENT_FINAL_COMMANDER);
  int coraxAfter = coraxBefore || rh_achievement_earned(RH_ACHIEVEMENT_CORAX_UNLOCK);
  for (size_t i = 0; i < COUNT(Commanders); i++) {
    if (!unlockedBefore[i] && CommanderUnlockedIndex(i, coraxAfter) && CommanderUnlocksPendingCount < COUNT(CommanderUnlocksPending)) {
      CommanderUnlocksPending[CommanderUnlocksPendingCount++] = Commanders[i].id;
    }
  }
}

uint32_t rh_commander_take_unlocks(uint32_t* out, uint32_t capacity)
{
  uint32_t n = CommanderUnlocksPendingCount < capacity ? CommanderUnlocksPendingCount : capacity;
  memcpy(out, CommanderUnlocksPending, n * sizeof(uint32_t));
  CommanderUnlocksPendingCount = 0;
  return n;
}

void rh_catalogue_reset(void)
{
  memset(CommanderStars, 0, sizeof CommanderStars);
  memset(AchievementEarned, 0, sizeof AchievementEarned);
  AchievementsPendingCount = 0;
  CommanderUnlocksPendingCount = 0;
}

RH_API uint32_t NativeMetaGameCommanderGetIdCount(void) { return COUNT(Commanders); }

RH_API uint32_t NativeMetaGameCommanderGetIds(uint32_t* outBuffer, uint32_t outBufferCapacity)
{
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(Commanders) && n < outBufferCapacity; i++) outBuffer[n++] = Commanders[i].id;
  return n;
}

#define COMMANDER_FIELD(field, fallback) int i = FindCommander(commanderId); return i >= 0 ? Commanders[i].field : fallback

RH_API uint32_t NativeMetaGameCommanderGetDisplayOrder(uint32_t commanderId) { COMMANDER_FIELD(displayOrder, 0); }
RH_API uint32_t NativeMetaGameCommanderGetVehicleLevel(uint32_t commanderId) { COMMANDER_FIELD(level, 0); }
RH_API uint32_t NativeMetaGameCommanderGetStyleId(uint32_t commanderId) { COMMANDER_FIELD(id, 0); }
RH_API uint32_t NativeMetaGameCommanderGetPreferenceItemId(uint32_t commanderId) { COMMANDER_FIELD(itemId, 0); }
RH_API uint32_t NativeMetaGameCommanderGetPreferenceVehicleId(uint32_t commanderId) { COMMANDER_FIELD(modelId, 0); }
RH_API uint32_t NativeMetaGameCommanderGetPreferredGameType(uint32_t commanderId) { COMMANDER_FIELD(gameDefinitionId, 0); }
RH_API int32_t NativeMetaGameCommanderGetPreferredGameValueToReach(uint32_t commanderId) { COMMANDER_FIELD(valueToReach, 0); }

RH_API uint32_t NativeMetaGameCommanderGetRewardForStar(uint32_t commanderId, int32_t starType)
{
  return starType > 0 ? rh_commander_star_reward(commanderId, (uint32_t)starType) : 0;
}

RH_API uint32_t NativeMetaGameCommanderGetLocalizedNameOut(uint32_t commanderId, char* sb, uint32_t size)
{
  int i = FindCommander(commanderId);
  return i >= 0 ? rh_strcopy(sb, size, Commanders[i].name) : 0;
}

RH_API uint32_t NativeMetaGameCommanderGetImageNameOut(uint32_t commanderId, int32_t imageType, char* sb, uint32_t size)
{
  int i = FindCommander(commanderId);
  /* the same name in each of Textures/CommanderFullBody (1), CommanderHeads (2) and CommanderTorsos (3) */
  return rh_strcopy(sb, size, i >= 0 && imageType >= 1 && imageType <= 3 ? Commanders[i].image : "");
}

RH_API uint32_t NativeMetaGameCommanderGetLocalizedDescriptionOut(uint32_t commanderId, char* sb, uint32_t size)
{
  int i = FindCommander(commanderId);
  return i >= 0 ? rh_strcopy(sb, size, Commanders[i].description) : 0;
}

RH_API uint32_t NativeMetaGameCommanderGetStyleIdOut(uint32_t commanderId, char* sb, uint32_t size)
{
  int i = FindCommander(commanderId);
  return i >= 0 ? rh_strcopy(sb, size, Commanders[i].style) : 0;
}

RH_API int32_t NativeMetaGameCommanderHasStarChallenge(uint32_t commanderId, int32_t starType)
{
  int i = FindCommander(commanderId);
  return i >= 0 && starType >= 1 && (uint32_t)starType <= Commanders[i].starChallenges;
}

RH_API uint32_t NativeMetaGameCommanderGetLocalizedStarDescriptionOut(uint32_t commanderId, int32_t starType, char* sb, uint32_t size)
{
  static const char* const Times[] = { "", "", " again", " a third time" };
  int i = FindCommander(commanderId);
  if (i < 0 || !NativeMetaGameCommanderHasStarChallenge(commanderId, starType)) return rh_strcopy(sb, size, "");
  const Commander* c = &Commanders[i];
  const GameDefinition* d = FindGameDefinition(c->gameDefinitionId);
  char text[128];
  snprintf(text, sizeof text, "Beat %s%s in a %s to %d or more %s.", c->name, Times[starType], d->name, c->valueToReach, d->units);
  return rh_strcopy(sb, size, text);
}

RH_API uint32_t NativeMetaGameCommanderGetIdsAndDynamicDataForLocalPlayer(uint32_t gameDefinitionId, uint32_t* outCommanderIds,
    uint32_t* outIsUnlocked, int32_t* outStarType, uint32_t outBufferCapacity)
{
  int coraxUnlocked = rh_profile_corax_unlocked();
  uint32_t n = 0;
  for (size_t i = 0; i < COUNT(Commanders) && n < outBufferCapacity; i++, n++) {
    outCommanderIds[n] = Commanders[i].id;
    outIsUnlocked[n] = (uint32_t)CommanderUnlockedIndex(i, coraxUnlocked);
    outStarType[n] = (int32_t)CommanderStars[i];
  }
  return n;
}

RH_API void NativeMetaGameCommanderSetStars(uint32_t commanderId, int32_t starType)
{
  int i = FindCommander(commanderId);
  if (i < 0) return;
  uint32_t stars = starType < 0 ? 0 : (uint32_t)starType;
  CommanderStars[i] = stars > Commanders[i].starChallenges ? Commanders[i].starChallenges : stars;
}
