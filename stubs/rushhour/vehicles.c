/* Stand-in for the native game core "rushhour": the cars, simulated devices read from the vehicles file
 * (RUSHHOUR_VEHICLES, else vehicles.txt beside this file), with the vehicle catalogue (MetaGameService*: vehicle types,
 * item bays, upgrade categories, trees, choices, definitions) and the vehicle service (VehicleServices*: discovery,
 * filter, connection, upgrades, item bays, names, firmware). */
#include "rushhour.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define COUNT(a) (sizeof(a) / sizeof((a)[0]))
#define CURRENT_FIRMWARE 0x2a10   /* the firmware this build carries for the cars */
#define NAME_BYTES 12             /* what a car stores and advertises */
#define REACH_RSSI -80            /* a weaker signal is out of reach: the car does not connect */
#define GONE_RSSI -127            /* the signal of a car whose line is gone */

enum { OS_SUCCESS = 0, OS_FAILURE = 1 };
enum { CS_DISCONNECTED = 1, CS_CONNECTED = 3 };
enum { UCS_NOT_AVAILABLE_MAXED_CATEGORY = 1, UCS_NOT_AVAILABLE_REQUIRES_PARENT = 3, UCS_AVAILABLE = 4,
       UCS_PURCHASED_SELLABLE = 5, UCS_PURCHASED_NOT_SELLABLE = 6, UCS_DEFAULT_NOT_SELLABLE = 7 };
enum { IES_CAN_EQUIP, IES_CAN_NOT_EQUIP, IES_LAST_EQUIPPED, IES_HARD_EQUIPPED, IES_EQUIPPED };
enum { IOS_OWNED_BY_DEFAULT, IOS_HARD_EQUIPPED, IOS_NOT_ALLOWED, IOS_CAN_BE_PURCHASED, IOS_PURCHASED };
enum { FW_SUCCESS = 0, FW_ERROR_DISCONNECT = 3 };

typedef struct {               /* Cyvavio.AdvertisementData, default sequential layout */
  uint8_t CacheId, ConnectionState, BatteryState, Proximity;
  int32_t RSSI;
  uint16_t FirmwareVersion, Bounty;
  uint32_t UpgradesAndItems;
  uint8_t UTF8Name[NAME_BYTES];
} AdvertisementData;
_Static_assert(sizeof(AdvertisementData) == 28, "AdvertisementData layout");

typedef void (*SaveStateHandler)(uint64_t vehicleId, uint8_t status);
typedef void (*DiscoveryHandler)(uint64_t uuId, uint8_t updateType, const AdvertisementData* advertisementData);
typedef void (*AdvertisementUpdateHandler)(uint64_t uuId, const AdvertisementData* advertisementData);
typedef void (*ProximityUpdateHandler)(uint64_t uuId, int32_t rssi, uint8_t proximity);
typedef void (*ConnectionStateHandler)(uint64_t uuId, uint8_t status);
typedef void (*CategoryChoiceTransactionHandler)(uint64_t vehicleId, uint16_t categoryId, uint16_t choiceId,
    uint8_t transactionType, int32_t state, uint8_t status);
typedef void (*BayItemTransactionHandler)(uint64_t vehicleId, uint8_t itemBayId, uint8_t itemId, uint8_t status);
typedef void (*NameUpdateHandler)(uint64_t uuId, uint8_t status);
typedef void (*FirmwareUpdateProgressHandler)(uint64_t uuId, float progress);
typedef void (*FirmwareUpdateCompletionHandler)(uint64_t uuId, uint8_t status);

/* ---- catalogue: vehicle types (ids = VehiclePool.MODEL_ID_*), item bays, upgrade categories ---- */
typedef struct {
  uint8_t id;
  const char *name, *image;     /* sprites: Textures/CarFronts "<image>_front", Textures/CarSides "<image>-side" */
  uint8_t baseSlots[2], defaultItems[2], hardItem;
} Model;

static const Model Models[] = {
  { 1, "Kourai", "vehicle_kourai", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
  { 2, "Boson", "vehicle_boson", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
  { 3, "Rho", "vehicle_rho", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
  { 4, "Katal", "vehicle_katal", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
  { 5, "Corax", "vehicle_corax", { 2, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, RH_ITEM_LANCE },
  { 6, "Hadion", "vehicle_hadion", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
  { 7, "Spektrix", "vehicle_spektrix", { 1, 1 }, { RH_ITEM_BLASTER, RH_ITEM_SHIELD }, 0 },
};

static const struct { uint8_t id; const char* name; uint8_t capacity; } Bays[2] = {
  { RH_BAY_ATTACK, "Weapons", 3 }, { RH_BAY_SUPPORT, "Support", 3 },
};

/* Every category has the same five-choice tree: a default root, then two lanes of two levels. */
#define CHOICES 5
static const struct { uint16_t row, col; int8_t parent; uint8_t lane, level; uint32_t price; } Layout[CHOICES] = {
  { 1, 0, -1, 0, 0, 0 }, { 0, 1, 0, 0, 1, 200 }, { 2, 1, 0, 1, 0, 200 }, { 0, 2, 1, 0, 2, 400 }, { 2, 2, 2, 1, 1, 400 },
};

typedef struct { const char* effect; const char* values[3]; uint8_t slotBay; } Lane;
typedef struct { uint16_t id; const char* name; uint16_t capacity; Lane lanes[2]; const char* choices[CHOICES]; } Category;

static const Category Categories[] = {   /* ids 1-4 = UpgradeCategory.SymbolicType Combat, Chassis, Engine, Energy */
  { 1, "Combat", 3, { { "Damage", { "+0%", "+10%", "+20%" }, 0 }, { "Weapon Slots", { "+1", "+2" }, RH_BAY_ATTACK } },
    { "Standard Guns", "Hot Rounds", "Weapon Mount", "Plasma Rounds", "Twin Weapon Mount" } },
  { 2, "Chassis", 3, { { "Armor", { "+0%", "+10%", "+20%" }, 0 }, { "Handling", { "+10%", "+20%" }, 0 } },
    { "Standard Frame", "Plating", "Grip Tires", "Heavy Plating", "Sport Tires" } },
  { 3, "Engine", 3, { { "Top Speed", { "+0%", "+10%", "+20%" }, 0 }, { "Acceleration", { "+10%", "+20%" }, 0 } },
    { "Standard Motor", "Turbo Coil", "Light Gears", "Racing Coil", "Quick Gears" } },
  { 4, "Energy", 3, { { "Energy", { "+0%", "+10%", "+20%" }, 0 }, { "Support Slots", { "+1", "+2" }, RH_BAY_SUPPORT } },
    { "Standard Cell", "Dense Cell", "Support Mount", "Fusion Cell", "Twin Support Mount" } },
};

static uint16_t ChoiceId(int k, int i) { return (uint16_t)(Categories[k].id * 10 + i + 1); }  /* = upgrade definition id */

static const Model* FindModel(unsigned id)
{
  for (size_t i = 0; i < COUNT(Models); i++) {
    if (Models[i].id == id) return &Models[i];
  }
  return NULL;
}

static int FindCategory(uint16_t id)
{
  for (size_t k = 0; k < COUNT(Categories); k++) {
    if (Categories[k].id == id) return (int)k;
  }
  return -1;
}

static int FindChoice(int k, uint16_t choiceId)
{
  int i = (int)choiceId - Categories[k].id * 10 - 1;
  return i >= 0 && i < CHOICES ? i : -1;
}

static int BayIndex(uint8_t bayId) { return bayId == RH_BAY_ATTACK ? 0 : bayId == RH_BAY_SUPPORT ? 1 : -1; }

/* ---- the cars ---- */
typedef struct {
  uint64_t uuid;
  const Model* model;
  char name[NAME_BYTES + 1];
  uint16_t firmware;
  uint8_t battery, connection, cacheId;
  int32_t rssi;
  uint8_t lost, offTrack;                     /* lost: switched off or carried out of reach since seen; offTrack: marked so in the file */
  uint8_t owned[COUNT(Categories)][CHOICES];  /* upgrade choices owned */
  uint8_t bought[32];                         /* items bought, by item id */
  uint8_t slots[2][3];                        /* item id in each slot of the attack and support bays, 0 = empty */
} Car;

static Car Cars[16];
static uint32_t CarCount;
static int Loaded;
static uint64_t Filter[32];
static uint32_t FilterCount;
static int FilterEnabled = 1;
static char FileSeen[8192];                   /* the vehicles file as last read by rh_vehicles_changed */

static void SetCarName(Car* c, const char* name, size_t length)
{
  size_t n = length < NAME_BYTES ? length : NAME_BYTES;
  while (n > 0 && n < length && ((unsigned char)name[n] & 0xC0) == 0x80) n--;  /* keep whole UTF-8 characters */
  memcpy(c->name, name, n);
  c->name[n] = '\0';
}

static uint8_t ParseBattery(char* text)
{
  uint8_t flags = 0;
  for (char* word = strtok(text, "+,"); word != NULL; word = strtok(NULL, "+,")) {
    if (strcmp(word, "low") == 0) flags |= 1;
    else if (strcmp(word, "full") == 0) flags |= 2;
    else if (strcmp(word, "charging") == 0) flags |= 4;
  }
  return flags;
}

static const char* VehiclesPath(void)
{
  const char* path = getenv("RUSHHOUR_VEHICLES");
  return path == NULL || *path == '\0' ? RUSHHOUR_SOURCE_DIR "/vehicles.txt" : path;
}

/* Whether a word after a line's first five is "offtrack". */
static int OffTrack(const char* line)
{
  char word[64];
  int n;
  for (int i = 0; sscanf(line, "%63s%n", word, &n) == 1; i++, line += n) {
    if (i >= 5 && strcmp(word, "offtrack") == 0) return 1;
  }
  return 0;
}

/* Adds the cars of the vehicles file not listed yet. Line: id (hex) model name firmware (hex) battery [rssi] [offtrack]. */
static void ReadVehiclesFile(void)
{
  const char* path = VehiclesPath();
  FILE* file = fopen(path, "r");
  if (file == NULL) {
    fprintf(stderr, "rushhour: no vehicles file %s\n", path);
    return;
  }
  char line[256], name[64], battery[64];
  while (fgets(line, sizeof line, file) != NULL && CarCount < COUNT(Cars)) {
    unsigned long long uuid;
    unsigned modelId, firmware;
    int rssi = -50;
    char* p = line + strspn(line, " \t");
    if (*p == '#' || *p == '\n' || *p == '\0') continue;
    const Model* model = NULL;
    if (sscanf(p, "%llx %u %63s %x %63s %d", &uuid, &modelId, name, &firmware, battery, &rssi) < 5 || (model = FindModel(modelId)) == NULL
        || uuid >> 56 != modelId) {   /* a car's id carries its model id in the top byte */
      fprintf(stderr, "rushhour: %s: skipped line: %s", path, line);
      continue;
    }
    Car* known = NULL;
    for (uint32_t i = 0; i < CarCount; i++) if (Cars[i].uuid == uuid) known = &Cars[i];
    if (known) {
      known->rssi = rssi;   /* a listed car takes the signal and the mark the file gives it now */
      known->offTrack = (uint8_t)OffTrack(p);
      continue;
    }
    Car* c = &Cars[CarCount++];
    memset(c, 0, sizeof *c);
    c->uuid = uuid;
    c->model = model;
    for (char* u = name; *u; u++) if (*u == '_') *u = ' ';
    SetCarName(c, name, strlen(name));
    c->firmware = (uint16_t)firmware;
    c->battery = ParseBattery(battery);
    c->rssi = rssi;
    c->offTrack = (uint8_t)OffTrack(p);
    c->connection = CS_DISCONNECTED;
    for (size_t k = 0; k < COUNT(Categories); k++) c->owned[k][0] = 1;
    int attackSlot = 0;
    if (model->hardItem) c->slots[0][attackSlot++] = model->hardItem;
    c->slots[0][attackSlot] = model->defaultItems[0];
    c->slots[1][0] = model->defaultItems[1];
  }
  fclose(file);
}

static Car* FindCar(uint64_t uuid)
{
  if (!Loaded) {
    Loaded = 1;
    ReadVehiclesFile();
  }
  for (uint32_t i = 0; i < CarCount; i++) {
    if (Cars[i].uuid == uuid) return &Cars[i];
  }
  return NULL;
}

/* The cars as the vehicles file has them now: a listed car whose line is gone (switched off) is out of reach. A car
 * gone, or gone out of reach, is lost until it is in reach again. */
void rh_vehicles_sense(void)
{
  int32_t before[COUNT(Cars)];
  FindCar(0);
  uint32_t seen = CarCount;
  for (uint32_t i = 0; i < seen; i++) before[i] = Cars[i].rssi, Cars[i].rssi = GONE_RSSI, Cars[i].offTrack = 0;
  ReadVehiclesFile();
  for (uint32_t i = 0; i < seen; i++) {
    Car* c = &Cars[i];
    c->lost = c->rssi == GONE_RSSI || (c->rssi < REACH_RSSI && (c->lost || before[i] >= REACH_RSSI));
  }
}

int rh_vehicles_changed(void)
{
  char now[sizeof FileSeen] = "";
  FILE* file = fopen(VehiclesPath(), "r");
  if (file != NULL) {
    now[fread(now, 1, sizeof now - 1, file)] = '\0';
    fclose(file);
  }
  if (strcmp(now, FileSeen) == 0) return 0;
  strcpy(FileSeen, now);
  rh_vehicles_sense();
  return 1;
}

int rh_vehicle_off_track(uint64_t uuid) { Car* c = FindCar(uuid); return c && c->offTrack; }

void rh_vehicles_reset(void)
{
  CarCount = 0;
  Loaded = 0;
  FileSeen[0] = '\0';
  FilterCount = 0;
  FilterEnabled = 1;
}

/* ---- car state ---- */
static int OwnedCount(const Car* c, int k)
{
  int n = 0;
  for (int i = 0; i < CHOICES; i++) n += c->owned[k][i];
  return n;
}

static int ChoiceState(const Car* c, int k, int i)
{
  if (c->owned[k][i]) {
    if (Layout[i].parent < 0) return UCS_DEFAULT_NOT_SELLABLE;
    for (int j = 0; j < CHOICES; j++) {
      if (Layout[j].parent == i && c->owned[k][j]) return UCS_PURCHASED_NOT_SELLABLE;
    }
    return UCS_PURCHASED_SELLABLE;
  }
  if (Layout[i].parent >= 0 && !c->owned[k][Layout[i].parent]) return UCS_NOT_AVAILABLE_REQUIRES_PARENT;
  return OwnedCount(c, k) >= Categories[k].capacity ? UCS_NOT_AVAILABLE_MAXED_CATEGORY : UCS_AVAILABLE;
}

static uint32_t SlotCount(const Car* c, int b)
{
  uint32_t n = c->model->baseSlots[b];
  for (size_t k = 0; k < COUNT(Categories); k++) {
    for (int i = 0; i < CHOICES; i++) {
      if (c->owned[k][i] && Categories[k].lanes[Layout[i].lane].slotBay == Bays[b].id) n++;
    }
  }
  return n < Bays[b].capacity ? n : Bays[b].capacity;
}

static int ItemOwnership(const Car* c, const rh_item* item)
{
  if (item->id == c->model->hardItem) return IOS_HARD_EQUIPPED;
  if (item->id == c->model->defaultItems[0] || item->id == c->model->defaultItems[1]) return IOS_OWNED_BY_DEFAULT;
  if (item->id < sizeof c->bought && c->bought[item->id]) return IOS_PURCHASED;
  return item->availableInLoadOut ? IOS_CAN_BE_PURCHASED : IOS_NOT_ALLOWED;
}

static int FindSlot(const Car* c, int b, uint8_t itemId)
{
  for (int s = 0; s < Bays[b].capacity; s++) {
    if (c->slots[b][s] == itemId) return s;
  }
  return -1;
}

static int EquippedCount(const Car* c, int b)
{
  int n = 0;
  for (int s = 0; s < Bays[b].capacity; s++) n += c->slots[b][s] != 0;
  return n;
}

static int ItemEquipState(const Car* c, int b, const rh_item* item)
{
  int ownership = ItemOwnership(c, item);
  if (ownership == IOS_HARD_EQUIPPED) return IES_HARD_EQUIPPED;
  if (FindSlot(c, b, item->id) >= 0) return EquippedCount(c, b) == 1 ? IES_LAST_EQUIPPED : IES_EQUIPPED;
  return ownership == IOS_OWNED_BY_DEFAULT || ownership == IOS_PURCHASED ? IES_CAN_EQUIP : IES_CAN_NOT_EQUIP;
}

/* Points paid into the car: upgrade choices and items bought. */
static uint32_t Invested(const Car* c, uint32_t* purchases)
{
  uint32_t points = 0, count = 0;
  for (size_t k = 0; k < COUNT(Categories); k++) {
    for (int i = 1; i < CHOICES; i++) {
      if (c->owned[k][i]) points += Layout[i].price, count++;
    }
  }
  for (uint32_t i = 0; i < rh_item_count(); i++) {
    const rh_item* item = rh_item_at(i);
    if (ItemOwnership(c, item) == IOS_PURCHASED) points += item->price, count++;
  }
  if (purchases) *purchases = count;
  return points;
}

static uint16_t Bounty(const Car* c)
{
  uint32_t bounty = 10 + Invested(c, NULL) / 10;
  return (uint16_t)(bounty > 0xFFFF ? 0xFFFF : bounty);
}

static uint8_t Proximity(const Car* c) { return c->rssi >= -55 ? 1 : 0; }

static void Advertise(const Car* c, AdvertisementData* ad)
{
  memset(ad, 0, sizeof *ad);
  ad->CacheId = c->cacheId;
  ad->ConnectionState = c->connection;
  ad->BatteryState = c->battery;
  ad->Proximity = Proximity(c);
  ad->RSSI = c->rssi;
  ad->FirmwareVersion = c->firmware;
  ad->Bounty = Bounty(c);
  Invested(c, &ad->UpgradesAndItems);
  memcpy(ad->UTF8Name, c->name, strlen(c->name));
}

/* ---- for the other part of the stand-in ---- */
int rh_vehicle_exists(uint64_t uuid) { return FindCar(uuid) != NULL; }

void rh_vehicle_set_connected(uint64_t uuid, int connected)
{
  Car* c = FindCar(uuid);
  if (c) c->connection = connected ? CS_CONNECTED : CS_DISCONNECTED;
}

int rh_vehicle_in_reach(uint64_t uuid) { Car* c = FindCar(uuid); return c && c->rssi >= REACH_RSSI; }
uint8_t rh_vehicle_battery(uint64_t uuid) { Car* c = FindCar(uuid); return c ? c->battery : 0; }
uint8_t rh_vehicle_model(uint64_t uuid) { Car* c = FindCar(uuid); return c ? c->model->id : 0; }
uint16_t rh_vehicle_bounty(uint64_t uuid) { Car* c = FindCar(uuid); return c ? Bounty(c) : 0; }

uint32_t rh_vehicle_uuids(uint64_t* out, uint32_t capacity)
{
  FindCar(0);
  for (uint32_t i = 0; i < CarCount && i < capacity; i++) out[i] = Cars[i].uuid;
  return CarCount;
}

uint32_t rh_vehicle_equipped_items(uint64_t uuid, uint32_t bayType, uint32_t* out, uint32_t capacity)
{
  Car* c = FindCar(uuid);
  int b = BayIndex((uint8_t)bayType);
  uint32_t n = 0;
  for (int s = 0; c && b >= 0 && s < Bays[b].capacity && n < capacity; s++) {
    if (c->slots[b][s]) out[n++] = c->slots[b][s];
  }
  return n;
}

/* ---- MetaGameServices ---- */
/* Length-prefixed string: on entry the prefix is the room for text; the text is written only when it fits, the
 * prefix always gets the text's length. */
static void PStringWrite(uint8_t* p, const char* text)
{
  size_t length = strlen(text), room = (size_t)(p[0] | p[1] << 8);
  if (length <= room) memcpy(p + 2, text, length);
  p[0] = (uint8_t)(length & 0xFF);
  p[1] = (uint8_t)(length >> 8);
}

RH_API void MetaGameServiceGetVehicleType(uint8_t vehicleTypeId, uint8_t* outTypeName, uint8_t* outImageAssetName)
{
  const Model* m = FindModel(vehicleTypeId);
  PStringWrite(outTypeName, m ? m->name : "");
  PStringWrite(outImageAssetName, m ? m->image : "");
}

RH_API int32_t MetaGameServiceGetVehicleTypes(uint8_t* typeIds, int32_t size)
{
  for (int32_t i = 0; typeIds != NULL && i < size && i < (int32_t)COUNT(Models); i++) typeIds[i] = Models[i].id;
  return (int32_t)COUNT(Models);
}

RH_API int32_t MetaGameServiceGetVehicleUpgradeCategoryIds(uint8_t vehicleTypeId, uint16_t* categoryIds, int32_t size)
{
  if (FindModel(vehicleTypeId) == NULL) return 0;
  for (int32_t k = 0; categoryIds != NULL && k < size && k < (int32_t)COUNT(Categories); k++) categoryIds[k] = Categories[k].id;
  return (int32_t)COUNT(Categories);
}

RH_API int32_t MetaGameServiceGetVehicleItemBayIds(uint8_t vehicleType, uint8_t* outItemBayIds, int32_t* count)
{
  if (FindModel(vehicleType) == NULL) return 0;
  int32_t n = (int32_t)COUNT(Bays);
  if (outItemBayIds != NULL) {
    n = *count < n ? *count : n;
    for (int32_t b = 0; b < n; b++) outItemBayIds[b] = Bays[b].id;
  }
  *count = n;
  return 1;
}

RH_API int32_t MetaGameServiceGetVehicleItemBayDescriptor(uint8_t vehicleType, uint8_t itemBayId, uint8_t* name, int32_t* capacity)
{
  int b = BayIndex(itemBayId);
  *capacity = 0;
  if (FindModel(vehicleType) == NULL || b < 0) return 0;
  PStringWrite(name, Bays[b].name);
  *capacity = Bays[b].capacity;
  return 1;
}

RH_API int32_t MetaGameServiceGetVehicleUpgradeCategory(uint8_t vehicleTypeId, uint16_t categoryId, uint16_t* slotCount, char* name, int32_t nameLen)
{
  int k = FindCategory(categoryId);
  *slotCount = 0;
  if (FindModel(vehicleTypeId) == NULL || k < 0) return 0;
  *slotCount = Categories[k].capacity;
  if (name != NULL && nameLen > 0) rh_strcopy(name, (uint32_t)nameLen + 1, Categories[k].name);
  return (int32_t)strlen(Categories[k].name);
}

RH_API int32_t MetaGameServiceGetVehicleUpgradeIds(uint8_t vehicleTypeId, uint16_t categoryId, uint16_t* upgradeIds, int32_t size)
{
  int k = FindCategory(categoryId);
  if (FindModel(vehicleTypeId) == NULL || k < 0) return 0;
  for (int32_t i = 0; upgradeIds != NULL && i < size && i < CHOICES; i++) upgradeIds[i] = ChoiceId(k, i);
  return CHOICES;
}

RH_API int32_t MetaGameServiceGetVehicleUpgradeTree(uint8_t vehicleTypeId, uint16_t categoryId, uint16_t* upgradeIds,
    uint32_t* upgradeCount, uint16_t* upgradeEdges, int32_t size)
{
  int k = FindCategory(categoryId);
  *upgradeCount = 0;
  if (FindModel(vehicleTypeId) == NULL || k < 0) return 0;
  int32_t edges = 0;
  uint16_t buffer[CHOICES * 2];
  for (int i = 0; i < CHOICES; i++) {
    int countAt = edges++;
    buffer[countAt] = 0;
    for (int j = 0; j < CHOICES; j++) {
      if (Layout[j].parent == i) buffer[edges++] = ChoiceId(k, j), buffer[countAt]++;
    }
  }
  *upgradeCount = CHOICES;
  if (upgradeIds != NULL && upgradeEdges != NULL && size >= edges) {
    for (int i = 0; i < CHOICES; i++) upgradeIds[i] = ChoiceId(k, i);
    memcpy(upgradeEdges, buffer, (size_t)edges * sizeof(uint16_t));
  }
  return edges;
}

RH_API void MetaGameServiceGetVehicleUpgradeChoice(uint8_t vehicleTypeId, uint16_t categoryId, uint16_t upgradeChoiceId,
    uint16_t* upgradeDefinitionId, uint16_t* row, uint16_t* col, uint32_t* price, uint32_t* resalePrice)
{
  int k = FindCategory(categoryId), i = k >= 0 ? FindChoice(k, upgradeChoiceId) : -1;
  int known = FindModel(vehicleTypeId) != NULL && i >= 0;
  *upgradeDefinitionId = known ? upgradeChoiceId : 0;
  *row = known ? Layout[i].row : 0;
  *col = known ? Layout[i].col : 0;
  *price = known ? Layout[i].price : 0;
  *resalePrice = known ? Layout[i].price / 2 : 0;
}

RH_API void MetaGameServiceGetVehicleUpgradeDefinition(uint16_t upgradeDefinitionId, uint8_t* outName, uint8_t* outLocalizedNameKey,
    uint8_t* outImageIcon, uint8_t* outImageDetail, uint8_t* outImageSchematic, uint8_t* outDescription,
    uint8_t* outLocalizedDescriptionKey, uint8_t* outEffectName, uint8_t* outEffectValue)
{
  int k = FindCategory(upgradeDefinitionId / 10), i = k >= 0 ? FindChoice(k, upgradeDefinitionId) : -1;
  const char *name = "", *effect = "", *value = "";
  char image[48] = "", icon[64] = "", schematic[64] = "", description[96] = "";
  if (i >= 0) {
    const Lane* lane = &Categories[k].lanes[Layout[i].lane];
    name = Categories[k].choices[i];
    effect = lane->effect;
    value = lane->values[Layout[i].level];
    size_t n = 0;
    for (; name[n] && n < 40; n++) image[n] = name[n] == ' ' ? '_' : (char)tolower((unsigned char)name[n]);
    image[n] = '\0';
    snprintf(icon, sizeof icon, "%s_icon.png", image);
    snprintf(schematic, sizeof schematic, "%s_schematic.png", image);
    snprintf(description, sizeof description, "%s: %s %s.", name, effect, value);
    strcat(image, ".png");   /* sprite "upgrade_<image without .png>" */
  }
  PStringWrite(outName, name);
  PStringWrite(outLocalizedNameKey, name);
  PStringWrite(outImageIcon, icon);
  PStringWrite(outImageDetail, image);
  PStringWrite(outImageSchematic, schematic);
  PStringWrite(outDescription, description);
  PStringWrite(outLocalizedDescriptionKey, description);
  PStringWrite(outEffectName, effect);
  PStringWrite(outEffectValue, value);
}

/* ---- VehicleServices: discovery, filter, connection ---- */
static int PassesFilter(uint64_t uuid)
{
  if (!FilterEnabled || FilterCount == 0) return 1;
  for (uint32_t i = 0; i < FilterCount; i++) {
    if (Filter[i] == uuid) return 1;
  }
  return 0;
}

/* Reports each listed car (that the filter lets through) as Appeared, from within this call; a lost car as seen before
 * and gone now (then Disappeared). */
RH_API uint8_t VehicleServicesStartDiscovery(DiscoveryHandler handler)
{
  FindCar(0);
  rh_vehicles_changed();
  for (uint32_t i = 0; i < CarCount && handler != NULL; i++) {
    AdvertisementData ad;
    if (!PassesFilter(Cars[i].uuid)) continue;
    Advertise(&Cars[i], &ad);
    handler(Cars[i].uuid, 0, &ad);
    if (Cars[i].lost) handler(Cars[i].uuid, 1, &ad);
  }
  return OS_SUCCESS;
}

RH_API uint8_t VehicleServicesStopDiscovery(DiscoveryHandler handler) { return OS_SUCCESS; }

/* Cars added to the vehicles file since it was read are listed too. */
RH_API void VehicleServicesRefreshExpiredVehicles(void)
{
  FindCar(0);
  ReadVehiclesFile();
}

RH_API uint8_t VehicleServicesStartBroadcastingAdvertisementUpdates(uint64_t uuId, AdvertisementUpdateHandler advHandler, ProximityUpdateHandler proximityHandler)
{
  Car* c = FindCar(uuId);
  if (c == NULL) return OS_FAILURE;
  AdvertisementData ad;
  Advertise(c, &ad);
  if (advHandler) advHandler(uuId, &ad);
  if (proximityHandler) proximityHandler(uuId, c->rssi, Proximity(c));
  return OS_SUCCESS;
}

RH_API uint8_t VehicleServicesStopBroadcastingAdvertisementUpdates(uint64_t uuId, AdvertisementUpdateHandler advHandler, ProximityUpdateHandler proximityHandler)
{
  return FindCar(uuId) ? OS_SUCCESS : OS_FAILURE;
}

RH_API uint8_t VehicleServicesSetVehicleFilterEnabled(int32_t enabled)
{
  FilterEnabled = enabled != 0;
  return OS_SUCCESS;
}

RH_API uint8_t VehicleServicesSetVehicleFilter(const uint64_t* vehicleIds, uint32_t len)
{
  if (len > COUNT(Filter)) return OS_FAILURE;
  if (len > 0) memcpy(Filter, vehicleIds, len * sizeof(uint64_t));
  FilterCount = len;
  return OS_SUCCESS;
}

/* The filter in force: none while it is disabled (the car pool's screen lists every car meanwhile). */
RH_API uint32_t VehicleServicesGetVehicleFilter(uint32_t len, uint64_t* outVehicleIds)
{
  if (!FilterEnabled) return 0;
  for (uint32_t i = 0; outVehicleIds != NULL && i < len && i < FilterCount; i++) outVehicleIds[i] = Filter[i];
  return FilterCount;
}

RH_API uint8_t VehicleServicesSetDesiredConnectionState(uint64_t uuId, uint8_t connectionState, ConnectionStateHandler handler)
{
  Car* c = FindCar(uuId);
  uint8_t status = c && (connectionState == CS_DISCONNECTED || (connectionState == CS_CONNECTED && c->rssi >= REACH_RSSI)) ? OS_SUCCESS : OS_FAILURE;
  if (status == OS_SUCCESS) c->connection = connectionState;
  if (handler) handler(uuId, status);
  return status;
}

RH_API void VehicleServicesSaveState(uint64_t vehicleId, SaveStateHandler handler)
{
  uint8_t status = FindCar(vehicleId) ? OS_SUCCESS : OS_FAILURE;
  if (handler) handler(vehicleId, status);
}

/* ---- upgrades ---- */
RH_API uint8_t VehicleServicesGetCategoryChoiceStates(uint64_t vehicleId, uint16_t categoryId, uint32_t choiceCount,
    uint8_t* cacheId, uint16_t* choices, uint32_t* choiceStates)
{
  Car* c = FindCar(vehicleId);
  int k = FindCategory(categoryId);
  if (c == NULL || k < 0) return OS_FAILURE;
  *cacheId = c->cacheId;
  for (uint32_t i = 0; i < choiceCount && i < CHOICES; i++) {
    choices[i] = ChoiceId(k, (int)i);
    choiceStates[i] = (uint32_t)ChoiceState(c, k, (int)i);
  }
  return OS_SUCCESS;
}

/* After a slot upgrade is sold: items in slots the car no longer has move to a free slot, or come off. */
static void TrimSlots(Car* c)
{
  for (int b = 0; b < 2; b++) {
    uint32_t count = SlotCount(c, b);
    for (uint32_t s = count; s < Bays[b].capacity; s++) {
      uint32_t free = 0;
      while (free < count && c->slots[b][free] != 0) free++;
      if (free < count) c->slots[b][free] = c->slots[b][s];
      c->slots[b][s] = 0;
    }
  }
}

static void ChoiceTransaction(uint64_t vehicleId, uint16_t categoryId, uint16_t choiceId, int sale, CategoryChoiceTransactionHandler handler)
{
  Car* c = FindCar(vehicleId);
  int k = FindCategory(categoryId), i = k >= 0 ? FindChoice(k, choiceId) : -1;
  uint8_t status = OS_FAILURE;
  if (c != NULL && i >= 0 && c->connection == CS_CONNECTED) {
    int state = ChoiceState(c, k, i);
    if (!sale && state == UCS_AVAILABLE && rh_profile_spend(Layout[i].price)) {
      c->owned[k][i] = 1;
      status = OS_SUCCESS;
    } else if (sale && state == UCS_PURCHASED_SELLABLE) {
      c->owned[k][i] = 0;
      rh_profile_add_points(Layout[i].price / 2);
      TrimSlots(c);
      status = OS_SUCCESS;
    }
    if (status == OS_SUCCESS) c->cacheId++;
  }
  if (handler) handler(vehicleId, categoryId, choiceId, (uint8_t)sale, c != NULL && i >= 0 ? ChoiceState(c, k, i) : 0, status);
}

RH_API void VehicleServicesPurchaseCategoryChoice(uint64_t vehicleId, uint16_t categoryId, uint16_t choiceId, CategoryChoiceTransactionHandler handler)
{
  ChoiceTransaction(vehicleId, categoryId, choiceId, 0, handler);
}

RH_API void VehicleServicesSellCategoryChoice(uint64_t vehicleId, uint16_t categoryId, uint16_t choiceId, CategoryChoiceTransactionHandler handler)
{
  ChoiceTransaction(vehicleId, categoryId, choiceId, 1, handler);
}

/* ---- item bays ---- */
RH_API uint8_t VehicleServicesGetVehicleItemBayState(uint64_t vehicleId, uint8_t itemBayId, uint32_t* slotCount, uint8_t* items,
    uint32_t* itemEquipStates, uint32_t* itemOwnershipStates, int32_t* itemSlotIndices, uint8_t* itemEquippedBayIds, uint32_t* itemsCount)
{
  Car* c = FindCar(vehicleId);
  int b = BayIndex(itemBayId);
  if (c == NULL || b < 0) return OS_FAILURE;
  uint32_t room = items != NULL ? *itemsCount : 0, n = 0;
  for (uint32_t i = 0; i < rh_item_count(); i++) {
    const rh_item* item = rh_item_at(i);
    if (item->bay != itemBayId) continue;
    if (items != NULL && n < room) {
      int slot = FindSlot(c, b, item->id);
      items[n] = item->id;
      itemEquipStates[n] = (uint32_t)ItemEquipState(c, b, item);
      itemOwnershipStates[n] = (uint32_t)ItemOwnership(c, item);
      itemSlotIndices[n] = slot;
      itemEquippedBayIds[n] = slot >= 0 ? itemBayId : 0;
    }
    n++;
  }
  *slotCount = SlotCount(c, b);
  *itemsCount = items != NULL && n > room ? room : n;
  return OS_SUCCESS;
}

RH_API void VehicleServicesPurchaseItem(uint64_t vehicleId, uint8_t itemBayId, uint8_t itemId, BayItemTransactionHandler handler)
{
  Car* c = FindCar(vehicleId);
  const rh_item* item = rh_item_get(itemId);
  uint8_t status = OS_FAILURE;
  if (c != NULL && item != NULL && item->bay == itemBayId && item->id < sizeof c->bought && c->connection == CS_CONNECTED
      && ItemOwnership(c, item) == IOS_CAN_BE_PURCHASED && rh_profile_spend(item->price)) {
    c->bought[item->id] = 1;
    c->cacheId++;
    status = OS_SUCCESS;
  }
  if (handler) handler(vehicleId, itemBayId, itemId, status);
}

/* Equips into a slot the car has; an item already in another slot of the bay swaps places with the slot's item.
 * Fails for items not owned, for the hard-equipped item and for a slot holding it. */
RH_API uint8_t VehicleServicesEquipItem(uint64_t vehicleId, uint8_t itemBayId, uint8_t itemId, uint32_t slot)
{
  Car* c = FindCar(vehicleId);
  int b = BayIndex(itemBayId);
  const rh_item* item = rh_item_get(itemId);
  if (c == NULL || b < 0 || item == NULL || item->bay != itemBayId || c->connection != CS_CONNECTED || slot >= SlotCount(c, b)) return OS_FAILURE;
  int state = ItemEquipState(c, b, item);
  uint8_t current = c->slots[b][slot];
  if (state == IES_CAN_NOT_EQUIP || state == IES_HARD_EQUIPPED) return OS_FAILURE;
  if (current == itemId) return OS_SUCCESS;
  if (current != 0 && current == c->model->hardItem) return OS_FAILURE;
  int from = FindSlot(c, b, itemId);
  if (from >= 0) c->slots[b][from] = current;
  c->slots[b][slot] = itemId;
  c->cacheId++;
  return OS_SUCCESS;
}

/* A bay keeps at least one item, and the hard-equipped item stays. */
RH_API uint8_t VehicleServicesUnequipItem(uint64_t vehicleId, uint8_t itemBayId, uint32_t slot)
{
  Car* c = FindCar(vehicleId);
  int b = BayIndex(itemBayId);
  if (c == NULL || b < 0 || slot >= Bays[b].capacity || c->connection != CS_CONNECTED) return OS_FAILURE;
  uint8_t current = c->slots[b][slot];
  if (current == 0 || current == c->model->hardItem || EquippedCount(c, b) <= 1) return OS_FAILURE;
  c->slots[b][slot] = 0;
  c->cacheId++;
  return OS_SUCCESS;
}

/* ---- name and firmware ---- */
RH_API uint8_t VehicleServicesSetName(uint64_t uuId, const uint8_t* name, uint8_t len, NameUpdateHandler handler)
{
  Car* c = FindCar(uuId);
  uint8_t status = OS_FAILURE;
  if (c != NULL && c->connection == CS_CONNECTED && len > 0) {
    SetCarName(c, (const char*)name, len);
    c->cacheId++;
    status = OS_SUCCESS;
  }
  if (handler) handler(uuId, status);
  return status;
}

RH_API uint16_t NativeVehicleServiceGetCurrentFirmware(void) { return CURRENT_FIRMWARE; }

/* Version 0 means the firmware this build carries. Progress is reported in quarters, then completion. */
RH_API uint8_t VehicleServicesUpdateFirmware(uint64_t uuId, uint16_t version, FirmwareUpdateProgressHandler progressHandler,
    FirmwareUpdateCompletionHandler completionHandler)
{
  Car* c = FindCar(uuId);
  if (c == NULL) {
    if (completionHandler) completionHandler(uuId, FW_ERROR_DISCONNECT);
    return OS_FAILURE;
  }
  for (int step = 1; step <= 4 && progressHandler != NULL; step++) progressHandler(uuId, step / 4.0f);
  c->firmware = version ? version : CURRENT_FIRMWARE;
  c->cacheId++;
  if (completionHandler) completionHandler(uuId, FW_SUCCESS);
  return OS_SUCCESS;
}

/* Model: the vehicle pool is the car table (NULL before any car is listed). */
RH_API void* NativeModelGetVehiclePool(void)
{
  FindCar(0);
  return CarCount > 0 ? (void*)Cars : NULL;
}
