/* Stand-in for the native game core "rushhour", game service and player service: the lobby (game, states, players
 * with their cars), the lobby updates, and the network peers (peers.txt) that join a hosted game or host one. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "session.h"

typedef void (*GameLobbyUpdateCallback)(uint32_t size, uint64_t gameId, int32_t state, int32_t hostState,
    int32_t failedReason, uint32_t gameDefinitionId, uint32_t valueToReach, uint32_t isLocalGame,
    uint32_t teamSelectionEnabled, const uint64_t* vehicleConnectionUUID, const uint8_t* connectionState,
    const uint8_t* batteryState, const uint8_t* gamePlayerId, const uint32_t* clientLobbyStates, const uint8_t* teamId);
typedef void (*GameLobbyEventCallback)(int32_t eventType);
typedef void (*NewPlayerDataCallback)(uint8_t gamePlayerId, int32_t type, uint32_t commanderId, const char* playerName,
    const char* bundleVersion, const char* groupId);
typedef void (*ClientIdCallback)(uint8_t myPlayerId);
typedef void (*PlayerConnectionStateChangedCallback)(uint8_t gamePlayerId, int32_t playerConnectionState);
typedef void (*PlayerAvatarIdChangedCallback)(uint8_t gamePlayerId, uint32_t avatarId);

/* N2's catalogue entry point */
uint32_t NativeMetaGameGetGameDefinitionScoreValues(uint32_t def, uint32_t* values, uint32_t arraySize);

#define RH_MAX_PEERS 8
#define RH_MAX_LOBBY_PLAYERS 4

rh_lobby rh_session;
static uint64_t lastGameId = 0x5200;
static GameLobbyUpdateCallback lobbyUpdate;
static GameLobbyEventCallback lobbyEvent;
static NewPlayerDataCallback newPlayerData;
static ClientIdCallback clientId;
static PlayerConnectionStateChangedCallback playerConnection;
static PlayerAvatarIdChangedCallback playerAvatar;

void rh_lobby_forget_callbacks(void) {
  lobbyUpdate = NULL; lobbyEvent = NULL; newPlayerData = NULL; clientId = NULL; playerConnection = NULL; playerAvatar = NULL;
}
static rh_peer peers[RH_MAX_PEERS];
static uint32_t peerCount;
static int peersLoaded;
static int scanning;                 /* our hosted game is choosing its players */
static int askingAgain[RH_MAX_PEERS]; /* guests we sent away, back on their join screens */
static int hostBusy;                 /* the peer that hosts for us runs a game without us */

/* ---- peers ---- */

/* One peer a line: id name avatarId bundleVersion groupId ('#' starts a comment). */
static void peers_load(void) {
  if (peersLoaded) {
    return;
  }
  peersLoaded = 1;
  const char* path = getenv("RUSHHOUR_PEERS");
  FILE* f = fopen(path && *path ? path : RUSHHOUR_SOURCE_DIR "/peers.txt", "r");
  if (!f) {
    return;
  }
  char line[256];
  while (peerCount < RH_MAX_PEERS && fgets(line, sizeof line, f)) {
    rh_peer p = {0};
    unsigned id;
    if (line[0] == '#' || sscanf(line, "%u %31s %u %15s %15s", &id, p.name, &p.avatar, p.bundle, p.group) != 5) {
      continue;
    }
    if (id == 0 || id >= RH_FIRST_AI_ID) {
      continue;                                      /* 0 is the local player, 100 and up are AIs */
    }
    p.id = (uint8_t)id;
    peers[peerCount++] = p;
  }
  fclose(f);
}

static rh_peer* peer_find(uint8_t id) {
  peers_load();
  for (uint32_t i = 0; i < peerCount; i++) {
    if (peers[i].id == id) {
      return &peers[i];
    }
  }
  return NULL;
}

void rh_peers_reset(void) {
  peerCount = 0;
  peersLoaded = 0;
  scanning = 0;
  hostBusy = 0;
  memset(askingAgain, 0, sizeof askingAgain);
}

/* ---- players ---- */

rh_player* rh_player_find(uint8_t id) {
  for (uint32_t i = 0; i < rh_session.count; i++) {
    if (rh_session.players[i].id == id) {
      return &rh_session.players[i];
    }
  }
  return NULL;
}

rh_player* rh_local_player(void) {
  return rh_session.mode == RH_MODE_NONE ? NULL : rh_player_find(rh_session.localId);
}

/* Player service data for one player; connectionState < 0 leaves its connection state unsaid. */
void rh_player_send_data(const rh_player* p, int32_t connectionState) {
  if (newPlayerData) {
    newPlayerData(p->id, p->type, p->commanderId, p->name, p->bundle, p->group);
  }
  if (playerAvatar) {
    playerAvatar(p->id, p->avatar);
  }
  if (playerConnection && connectionState >= 0) {
    playerConnection(p->id, connectionState);
  }
}

static rh_player* player_add(uint8_t id, int32_t type, uint32_t commanderId, const char* name, uint32_t avatar,
                             const char* bundle, const char* group) {
  if (rh_session.count == RH_MAX_PLAYERS) {
    return NULL;
  }
  rh_player* p = &rh_session.players[rh_session.count++];
  memset(p, 0, sizeof *p);
  p->id = id;
  p->type = type;
  p->commanderId = commanderId;
  p->avatar = avatar;
  p->clientState = type == RH_PLAYER_REMOTE ? RH_CLIENT_PRE_LOBBY : RH_CLIENT_NONE;
  snprintf(p->name, sizeof p->name, "%s", name);
  snprintf(p->bundle, sizeof p->bundle, "%s", bundle);
  snprintf(p->group, sizeof p->group, "%s", group);
  return p;
}

static void player_remove(rh_player* p) {
  rh_lobby_release(p);
  uint32_t i = (uint32_t)(p - rh_session.players);
  memmove(p, p + 1, (rh_session.count - i - 1) * sizeof *p);
  rh_session.count--;
}

void rh_lobby_release(rh_player* p) {
  if (p->uuid && p->connection == RH_CAR_CONNECTED) {
    rh_vehicle_set_connected(p->uuid, 0);
  }
  p->uuid = 0;
  p->connection = RH_CAR_UNAVAILABLE;
}

static int car_free(uint64_t uuid) {
  if (!uuid || !rh_vehicle_in_reach(uuid)) {
    return 0;
  }
  for (uint32_t i = 0; i < rh_session.count; i++) {
    if (rh_session.players[i].uuid == uuid && rh_session.players[i].connection >= RH_CAR_CONNECTING) {
      return 0;
    }
  }
  return 1;
}

/* A listed car in reach that no lobby player holds starts connecting; any other fails. */
static void car_connect(rh_player* p, uint64_t uuid) {
  rh_lobby_release(p);
  int ok = car_free(uuid);
  p->uuid = uuid;
  p->connection = ok ? RH_CAR_CONNECTING : RH_CAR_DISCONNECTED;
}

static void car_connected(rh_player* p) {
  p->connection = RH_CAR_CONNECTED;
  rh_vehicle_set_connected(p->uuid, 1);
}

/* A simulated peer takes the first free listed car. */
static void peer_take_car(rh_player* p) {
  uint64_t uuids[32];
  uint32_t n = rh_vehicle_uuids(uuids, 32);
  for (uint32_t i = 0; i < n && i < 32 && !p->uuid; i++) {
    if (car_free(uuids[i])) {
      p->uuid = uuids[i];
      car_connected(p);
    }
  }
}

/* When the host is in the lobby, the guests that joined pick their cars and enter it. */
static void guests_enter_lobby(void) {
  if (rh_session.mode != RH_MODE_HOST || rh_session.hostState < RH_HOST_IN_LOBBY) {
    return;
  }
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->type == RH_PLAYER_REMOTE) {
      if (!p->uuid) {
        peer_take_car(p);
      }
      if (p->clientState < RH_CLIENT_IN_LOBBY) {
        p->clientState = RH_CLIENT_IN_LOBBY;
      }
    }
  }
}

/* Cars that were connecting are connected now; the host whose car connected enters the lobby. */
static void connections_advance(void) {
  for (uint32_t i = 0; i < rh_session.count; i++) {
    if (rh_session.players[i].connection == RH_CAR_CONNECTING) {
      car_connected(&rh_session.players[i]);
    }
  }
  rh_player* local = rh_local_player();
  if (local && local->connection == RH_CAR_CONNECTED && rh_session.mode != RH_MODE_CLIENT &&
      rh_session.hostState < RH_HOST_IN_LOBBY) {
    rh_session.hostState = RH_HOST_IN_LOBBY;
  }
  guests_enter_lobby();
}

/* Before the game, a connected car the vehicles file no longer has in reach (switched off, carried away) drops its
 * connection. */
static void connections_lost(void) {
  rh_vehicles_sense();
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->connection == RH_CAR_CONNECTED && !rh_vehicle_in_reach(p->uuid)) {
      rh_vehicle_set_connected(p->uuid, 0);
      p->connection = RH_CAR_DISCONNECTED;
    }
  }
}

/* ---- lobby ---- */

void rh_lobby_send_update(void) {
  if (rh_session.state == RH_LOBBY_COLLECTING) {
    connections_lost();
  }
  uint64_t uuid[RH_MAX_PLAYERS];
  uint8_t connection[RH_MAX_PLAYERS], battery[RH_MAX_PLAYERS], id[RH_MAX_PLAYERS], team[RH_MAX_PLAYERS];
  uint32_t client[RH_MAX_PLAYERS];
  uint32_t n = rh_session.count;
  for (uint32_t i = 0; i < n; i++) {
    const rh_player* p = &rh_session.players[i];
    uuid[i] = p->uuid;
    connection[i] = p->connection;
    battery[i] = p->uuid ? rh_vehicle_battery(p->uuid) : 0;
    id[i] = p->id;
    client[i] = p->clientState;
    team[i] = p->team;
  }
  for (uint32_t i = 0; i < rh_session.count;) {        /* failed AI connections are listed once */
    if (rh_session.players[i].dropOnUpdate) {
      player_remove(&rh_session.players[i]);
    } else {
      i++;
    }
  }
  if (lobbyUpdate && rh_session.mode != RH_MODE_NONE) {
    lobbyUpdate(n, rh_session.gameId, rh_session.state, rh_session.hostState, rh_session.failedReason,
                rh_session.gameDefinitionId, rh_session.valueToReach, rh_session.mode != RH_MODE_CLIENT,
                rh_session.teamSelectionEnabled, uuid, connection, battery, id, client, team);
  }
}

void rh_lobby_send_event(int32_t eventType) {
  if (lobbyEvent) {
    lobbyEvent(eventType);
  }
}

void rh_lobby_reset(void) {
  if (rh_session.mode == RH_MODE_CLIENT && rh_session.count > 1) {
    hostBusy = 1;                                      /* we left the host's game: it goes on without us */
  }
  rh_race_stop();
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_lobby_release(&rh_session.players[i]);
  }
  memset(&rh_session, 0, sizeof rh_session);
}

static uint32_t score_value(uint32_t gameDefinitionId, int32_t index) {
  uint32_t values[5] = {0};
  uint32_t n = NativeMetaGameGetGameDefinitionScoreValues(gameDefinitionId, values, 5);
  if (n == 0) {
    return 1;
  }
  if (n > 5) {
    n = 5;
  }
  return values[index < 0 ? 0 : (uint32_t)index >= n ? n - 1 : (uint32_t)index];
}

static void game_create(int mode) {
  rh_lobby_reset();
  rh_session.mode = mode;
  rh_session.gameId = ++lastGameId;
  rh_session.state = RH_LOBBY_COLLECTING;
  rh_session.hostState = mode == RH_MODE_HOST ? RH_HOST_PLAYER_SELECTION : mode == RH_MODE_CLIENT ? RH_HOST_NONE
                                                                                               : RH_HOST_GAME_SELECTION;
  if (mode == RH_MODE_TUTORIAL) {
    rh_session.gameDefinitionId = RH_GAME_TUTORIAL;
    rh_session.valueToReach = score_value(RH_GAME_TUTORIAL, 0);
  }
  rh_player* local = player_add(0, mode == RH_MODE_CLIENT ? RH_PLAYER_REMOTE : RH_PLAYER_HOST, 0, rh_profile_name(),
                                rh_profile_avatar(), rh_app_version(), RH_GROUP_ID);
  rh_session.localId = local->id;
  if (clientId) {
    clientId(local->id);
  }
  rh_player_send_data(local, RH_PEER_CONNECTED);
}

/* ---- game service requests ---- */

RH_API void NativeGameServiceSetUpdateCallback(GameLobbyUpdateCallback callback, GameLobbyEventCallback eventUpdate) {
  lobbyUpdate = callback;
  lobbyEvent = eventUpdate;
}

RH_API void NativeGameServiceCreateLocalGame(void) {
  game_create(RH_MODE_LOCAL);
  rh_lobby_send_update();
}

RH_API void NativeGameServiceCreateHostGame(void) {
  game_create(RH_MODE_HOST);
  rh_lobby_send_update();
}

RH_API void NativeGameServiceCreateTutorialGame(void) {
  game_create(RH_MODE_TUTORIAL);
  rh_lobby_send_update();
}

/* The first peer hosts: it is found and takes us in, selects its game and enters its lobby with its car. A host
 * that goes on without us (we left its game, or it left) is not found by the next search, but by the one after. */
RH_API void NativeGameServiceCreateClientGame(void) {
  game_create(RH_MODE_CLIENT);
  peers_load();
  if (peerCount == 0 || hostBusy) {
    hostBusy = 0;
    rh_lobby_send_update();
    return;
  }
  const rh_peer* hostPeer = &peers[0];
  rh_player* host = player_add(hostPeer->id, RH_PLAYER_HOST, 0, hostPeer->name, hostPeer->avatar, hostPeer->bundle,
                               hostPeer->group);
  rh_player_send_data(host, RH_PEER_CONNECTED);
  rh_session.hostState = RH_HOST_PLAYER_SELECTION;
  rh_lobby_send_update();
  rh_session.hostState = RH_HOST_GAME_SELECTION;
  rh_session.gameDefinitionId = RH_GAME_RACE;
  rh_session.valueToReach = score_value(RH_GAME_RACE, 0);
  rh_lobby_send_update();
  peer_take_car(host);
  rh_session.hostState = RH_HOST_IN_LOBBY;
  rh_lobby_send_update();
}

RH_API void NativeGameServiceClearAllLobbies(void) { rh_lobby_reset(); }

RH_API void NativeGameServiceSelectGameType(uint32_t gameTypeId, int32_t index) {
  rh_session.gameDefinitionId = gameTypeId;
  rh_session.valueToReach = score_value(gameTypeId, index);
  rh_lobby_send_update();
}

RH_API void NativeGameServiceConnectVehicleForLocalPlayer(uint64_t vehicleConnectionUUID) {
  rh_player* local = rh_local_player();
  if (local) {
    car_connect(local, vehicleConnectionUUID);
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceDisconnectVehicleForLocalPlayer(void) {
  rh_player* local = rh_local_player();
  if (local) {
    rh_lobby_release(local);
  }
  if (rh_session.mode != RH_MODE_CLIENT && rh_session.hostState == RH_HOST_IN_LOBBY) {
    rh_session.hostState = RH_HOST_GAME_SELECTION;
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceToggleTeamSelectionEnabled(void) {
  rh_session.teamSelectionEnabled = !rh_session.teamSelectionEnabled;
  rh_lobby_send_update();
}

RH_API void NativeGameServiceSetTeamSelectionEnabled(uint32_t teamSelectionEnabled) {
  rh_session.teamSelectionEnabled = teamSelectionEnabled == 1;
  rh_lobby_send_update();
}

RH_API void NativeGameServiceChangePlayerTeamAssignment(uint8_t gamePlayerId, uint8_t teamId) {
  rh_player* p = rh_player_find(gamePlayerId);
  if (p) {
    p->team = teamId;
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceMovePlayerToNextTeam(uint8_t gamePlayerId) {
  rh_player* p = rh_player_find(gamePlayerId);
  if (p) {
    p->team = (uint8_t)((p->team + 1) % 2);
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceAddAI(uint32_t commanderId, uint64_t vehicleConnectionUUID) {
  uint8_t id = RH_FIRST_AI_ID;
  while (rh_player_find(id)) {
    id++;
  }
  rh_player* ai = player_add(id, RH_PLAYER_AI, commanderId, "", 0, rh_app_version(), RH_GROUP_ID);
  if (!ai) {
    return;
  }
  car_connect(ai, vehicleConnectionUUID);
  ai->dropOnUpdate = ai->connection == RH_CAR_DISCONNECTED;
  rh_player_send_data(ai, RH_PEER_CONNECTED);
  rh_lobby_send_update();
}

RH_API void NativeGameServiceRemoveAI(uint8_t gamePlayerId) {
  rh_player* p = rh_player_find(gamePlayerId);
  if (p && p->type == RH_PLAYER_AI) {
    player_remove(p);
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceRemoveAllAiPlayers(void) {
  for (uint32_t i = 0; i < rh_session.count;) {
    if (rh_session.players[i].type == RH_PLAYER_AI) {
      player_remove(&rh_session.players[i]);
    } else {
      i++;
    }
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceSetHostState(int32_t hostState) {
  if (rh_session.mode != RH_MODE_CLIENT) {
    rh_session.hostState = hostState;
  }
  rh_lobby_send_update();
}

/* In a client game the host starts as soon as we are in its lobby with a connected car. */
RH_API void NativeGameServiceSetClientState(int32_t clientState) {
  rh_player* local = rh_local_player();
  if (local) {
    local->clientState = (uint32_t)clientState;
  }
  int hostStarts = rh_session.mode == RH_MODE_CLIENT && clientState == RH_CLIENT_IN_LOBBY && local &&
                   local->connection == RH_CAR_CONNECTED && rh_session.hostState >= RH_HOST_IN_LOBBY;
  if (hostStarts) {
    rh_session.state = RH_LOBBY_INITIALIZING;
    rh_session.hostState = RH_HOST_GAME_READY;
  }
  rh_lobby_send_update();
  if (hostStarts) {
    rh_lobby_send_event(1);                            /* ReceivedHostReadyForGameStart */
  }
}

RH_API void NativeGameServiceRequestLobbyUpdate(uint8_t gamePlayerId) {
  (void)gamePlayerId;
  connections_advance();
  rh_lobby_send_update();
}

RH_API void NativeGameServiceBackToLobby(void) {
  rh_race_stop();
  rh_session.state = RH_LOBBY_COLLECTING;
  rh_session.hostState = RH_HOST_IN_LOBBY;
  rh_lobby_send_update();
}

RH_API void NativeGameServiceReadyForGameStart(void) {
  rh_session.state = RH_LOBBY_INITIALIZING;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->type == RH_PLAYER_REMOTE && p->id != rh_session.localId) {
      p->clientState = RH_CLIENT_GAME_READY;
    }
  }
  if (rh_session.mode != RH_MODE_CLIENT) {
    rh_session.hostState = RH_HOST_GAME_READY;
  }
  rh_lobby_send_update();
}

RH_API void NativeGameServiceStartGame(void) {
  rh_session.state = RH_LOBBY_RUNNING;
  rh_session.hostState = RH_HOST_IN_GAME;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->type == RH_PLAYER_REMOTE && p->id != rh_session.localId) {
      p->clientState = RH_CLIENT_IN_GAME;
    }
  }
  rh_lobby_send_update();
  rh_race_start();
}

RH_API void NativeGameServiceStopGame(void) {
  rh_race_stop();
  rh_session.state = RH_LOBBY_COLLECTING;
  rh_session.hostState = RH_HOST_IN_LOBBY;
  rh_lobby_send_update();
}

/* A rematch is a new game with the same players and cars. */
RH_API void NativeGameServiceRematch(void) {
  if (rh_session.mode == RH_MODE_NONE) {
    return;
  }
  rh_race_stop();
  rh_session.gameId = ++lastGameId;
  rh_session.state = RH_LOBBY_COLLECTING;
  rh_session.hostState = RH_HOST_IN_LOBBY;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->type == RH_PLAYER_REMOTE) {
      p->clientState = p->id == rh_session.localId ? RH_CLIENT_PRE_LOBBY : RH_CLIENT_IN_LOBBY;
    }
  }
  rh_lobby_send_update();
}

/* ---- player service ---- */

RH_API void NativePlayerServiceSetUpdateCallbacks(NewPlayerDataCallback newPlayerDataCallback,
    ClientIdCallback clientIdCallback, PlayerConnectionStateChangedCallback playerConnectionStateChangedCallback,
    PlayerAvatarIdChangedCallback playerAvatarIdChangedCallback) {
  newPlayerData = newPlayerDataCallback;
  clientId = clientIdCallback;
  playerConnection = playerConnectionStateChangedCallback;
  playerAvatar = playerAvatarIdChangedCallback;
}

/* A peer on its join screen reaches for our game: a player who is connecting, until we invite or lose it. */
static void peer_report_waiting(const rh_peer* peer) {
  rh_player p = {0};
  p.id = peer->id;
  p.type = RH_PLAYER_REMOTE;
  p.avatar = peer->avatar;
  snprintf(p.name, sizeof p.name, "%s", peer->name);
  snprintf(p.bundle, sizeof p.bundle, "%s", peer->bundle);
  snprintf(p.group, sizeof p.group, "%s", peer->group);
  rh_player_send_data(&p, RH_PEER_CONNECTING);
}

/* The guests we sent away asked to join again; the host hears them at its next request. */
static void guests_ask_again(void) {
  for (uint32_t i = 0; i < peerCount; i++) {
    if (askingAgain[i] && scanning && !rh_player_find(peers[i].id)) {
      peer_report_waiting(&peers[i]);
    }
    askingAgain[i] = 0;
  }
}

/* Every peer not yet in the lobby waits for a host on its join screen and is found. */
RH_API void NativePlayerServiceStartScanningForGuests(void) {
  peers_load();
  scanning = rh_session.mode == RH_MODE_HOST;
  memset(askingAgain, 0, sizeof askingAgain);
  for (uint32_t i = 0; i < peerCount; i++) {
    if (!rh_player_find(peers[i].id)) {
      peer_report_waiting(&peers[i]);
    }
  }
}

/* The host is done choosing players and goes on to choose the game. */
RH_API void NativePlayerServiceStopScanningForGuests(void) {
  scanning = 0;
  for (uint32_t i = 0; i < peerCount; i++) {
    if (!rh_player_find(peers[i].id) && playerConnection) {
      playerConnection(peers[i].id, RH_PEER_UNAVAILABLE);
    }
  }
  if (rh_session.mode == RH_MODE_HOST && rh_session.hostState < RH_HOST_GAME_SELECTION) {
    rh_session.hostState = RH_HOST_GAME_SELECTION;
    rh_lobby_send_update();
  }
}

RH_API void NativePlayerServiceRequestConnect(uint8_t gamePlayerId) {
  guests_ask_again();
  const rh_peer* peer = peer_find(gamePlayerId);
  if (!peer || rh_session.mode != RH_MODE_HOST || rh_player_find(gamePlayerId) ||
      rh_session.count >= RH_MAX_LOBBY_PLAYERS) {
    return;
  }
  if (playerConnection) {
    playerConnection(peer->id, RH_PEER_CONNECTING);
  }
  rh_player* guest = player_add(peer->id, RH_PLAYER_REMOTE, 0, peer->name, peer->avatar, peer->bundle, peer->group);
  guests_enter_lobby();
  rh_player_send_data(guest, RH_PEER_CONNECTED);
  rh_lobby_send_update();
}

/* A guest sent away goes back to its join screen and asks again (see guests_ask_again). */
RH_API void NativePlayerServiceRequestDisconnect(uint8_t gamePlayerId) {
  guests_ask_again();
  rh_player* p = rh_player_find(gamePlayerId);
  if (!p || p->type != RH_PLAYER_REMOTE || p->id == rh_session.localId) {
    return;
  }
  player_remove(p);
  if (playerConnection) {
    playerConnection(gamePlayerId, RH_PEER_DISCONNECTED);
  }
  const rh_peer* peer = peer_find(gamePlayerId);
  if (peer) {
    askingAgain[peer - peers] = 1;
  }
  rh_lobby_send_update();
}

/* Test hook: the host of our client game disconnects; the lobby fails with HostDisconnected. */
RH_API void RushhourStubHostDisconnects(void) {
  rh_player* host = NULL;
  for (uint32_t i = 0; i < rh_session.count && rh_session.mode == RH_MODE_CLIENT; i++) {
    if (rh_session.players[i].type == RH_PLAYER_HOST) {
      host = &rh_session.players[i];
    }
  }
  if (!host) {
    return;
  }
  uint8_t id = host->id;
  player_remove(host);
  hostBusy = 1;
  rh_race_stop();
  rh_session.state = RH_LOBBY_FAILED;
  rh_session.failedReason = 2;                         /* GameLobbyFailedReasonHostDisconnected */
  if (playerConnection) {
    playerConnection(id, RH_PEER_UNAVAILABLE);
  }
  rh_lobby_send_update();
}

/* Test hook: the game service gives up on the game before it runs (its cars could not join): the lobby fails with
 * GameFailed. */
RH_API void RushhourStubGameFails(void) {
  if (rh_session.mode == RH_MODE_NONE) {
    return;
  }
  rh_session.state = RH_LOBBY_FAILED;
  rh_session.failedReason = 1;                         /* GameLobbyFailedReasonGameFailed */
  rh_lobby_send_update();
}

/* ---- playback ---- */

void rh_lobby_playback(const rh_lobby* recorded) {
  rh_lobby_reset();
  rh_session = *recorded;
  rh_session.gameId = ++lastGameId;
  rh_session.state = RH_LOBBY_DONE;
  rh_session.hostState = RH_HOST_IN_LOBBY;
  for (uint32_t i = 0; i < rh_session.count; i++) {
    rh_player* p = &rh_session.players[i];
    if (p->connection >= RH_CAR_CONNECTING) {
      p->connection = RH_CAR_DISCONNECTED;         /* the cars are not driven by a playback */
    }
    if (p->id == rh_session.localId && clientId) {
      clientId(p->id);
    }
    rh_player_send_data(p, RH_PEER_CONNECTED);
  }
  rh_lobby_send_update();
}
