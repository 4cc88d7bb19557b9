/* Stand-in for the native game core "rushhour", session part: what the lobby, race, player service and game log
 * share (internal to these files). */
#ifndef RUSHHOUR_SESSION_H
#define RUSHHOUR_SESSION_H

#include "rushhour.h"

#define RH_MAX_PLAYERS 8
#define RH_SEND_TO_ALL 250
#define RH_FIRST_AI_ID 100
#define RH_GROUP_ID "rushhour"

enum { RH_MODE_NONE, RH_MODE_LOCAL, RH_MODE_HOST, RH_MODE_CLIENT, RH_MODE_TUTORIAL };
enum { RH_PLAYER_HOST = 0, RH_PLAYER_AI = 1, RH_PLAYER_REMOTE = 2 };                       /* GamePlayerType */
enum { RH_CAR_UNAVAILABLE = 0, RH_CAR_DISCONNECTED = 1, RH_CAR_CONNECTING = 2, RH_CAR_CONNECTED = 3 }; /* ConnectionState */
enum { RH_PEER_AVAILABLE = 0, RH_PEER_UNAVAILABLE = 1, RH_PEER_CONNECTING = 2, RH_PEER_CONNECTED = 3, RH_PEER_DISCONNECTED = 4 };
enum { RH_LOBBY_NONE = 0, RH_LOBBY_COLLECTING = 1, RH_LOBBY_FAILED = 2, RH_LOBBY_INITIALIZING = 3, RH_LOBBY_RUNNING = 4,
       RH_LOBBY_RESULTS = 5, RH_LOBBY_READY_FOR_DONE = 6, RH_LOBBY_DONE = 7 };              /* GameLobbyState */
enum { RH_HOST_NONE = 0, RH_HOST_PLAYER_SELECTION = 1, RH_HOST_GAME_SELECTION = 2, RH_HOST_IN_LOBBY = 3,
       RH_HOST_WAIT_READY = 4, RH_HOST_GAME_READY = 5, RH_HOST_IN_GAME = 6 };                 /* HostPreGameLobbyState */
enum { RH_CLIENT_NONE = 0, RH_CLIENT_PRE_LOBBY = 1, RH_CLIENT_IN_LOBBY = 2, RH_CLIENT_GAME_READY = 3, RH_CLIENT_IN_GAME = 4 };
enum { RH_GAME_BATTLE = 1, RH_GAME_PRACTICE = 2, RH_GAME_TUTORIAL = 4, RH_GAME_RACE = 6 };  /* GameType ids */
enum { RH_END_NORMAL, RH_END_QUIT, RH_END_ONE_STAR, RH_END_THREE_STARS, RH_END_FAKE };      /* how a game ends */

typedef struct {
  uint8_t  id;
  int32_t  type;                 /* GamePlayerType */
  uint32_t commanderId;
  char     name[64];
  char     bundle[16];
  char     group[16];
  uint32_t avatar;
  uint64_t uuid;
  uint8_t  connection;           /* Cyvavio.ConnectionState of its car */
  uint32_t clientState;          /* ClientLobbyState */
  uint8_t  team;
  int      dropOnUpdate;         /* a failed AI connection, listed once then removed */
  /* race */
  float    throttle, steering, energy, lastEnergy, damageDealt, damageReceived, distance;
  double   progress;
  uint32_t laps, kills, deaths, rank, finished, delocalized;
  int      disabledTicks, receivingDamage, lastDamage;
  uint32_t items[2][8], itemCount[2];
  int      bayState[2];          /* ItemActionState of the attack (0) and support (1) bay */
  uint32_t bayItem[2];
  int      bayTicks[2];
} rh_player;

typedef struct {
  int      mode;
  uint64_t gameId;
  int32_t  state, hostState, failedReason;
  uint32_t gameDefinitionId, valueToReach, teamSelectionEnabled;
  uint8_t  localId;
  uint32_t count;
  rh_player players[RH_MAX_PLAYERS];
} rh_lobby;

typedef struct {
  uint8_t  id;
  char     name[32], bundle[16], group[16];
  uint32_t avatar;
} rh_peer;

extern rh_lobby rh_session;

/* lobby.c */
rh_player* rh_player_find(uint8_t id);
rh_player* rh_local_player(void);
void       rh_lobby_send_update(void);
void       rh_lobby_send_event(int32_t eventType);
void       rh_player_send_data(const rh_player* p, int32_t connectionState);
void       rh_lobby_release(rh_player* p);   /* gives the player's car back */
void       rh_lobby_reset(void);
void       rh_peers_reset(void);
void       rh_lobby_playback(const rh_lobby* recorded);  /* a recorded game's lobby becomes the current one */
/* race.c */
void       rh_race_start(void);
void       rh_race_stop(void);
void       rh_race_reset(void);
/* gamelog.c */
void       rh_gamelog_record(const char* summary);
void       rh_gamelog_reset(void);
/* profile.c */
const char* rh_profile_name(void);
uint32_t   rh_profile_avatar(void);
void       rh_profile_game_completed(uint32_t points, float distance /* mm */, uint64_t uuid, const uint32_t* medalIds, const uint32_t* medalCounts,
                                     uint32_t medalSize);

#endif
