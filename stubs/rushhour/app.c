/* Stand-in for the native game core "rushhour": application services (the build's version, the machine's id and
 * network, store links, application state handlers) and the model's profile and player pool handles. */
#define _POSIX_C_SOURCE 200809L
#include "session.h"
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#ifndef RUSHHOUR_APP_VERSION
#define RUSHHOUR_APP_VERSION "1.0.0"
#endif

const char* rh_app_version(void) { return RUSHHOUR_APP_VERSION; }

/* The first line of a file, without its line end ("" when unreadable). */
static void ReadLine(const char* path, char* out, size_t size)
{
  FILE* file = fopen(path, "r");
  out[0] = '\0';
  if (file == NULL) return;
  if (fgets(out, (int)size, file) == NULL) out[0] = '\0';
  out[strcspn(out, "\r\n")] = '\0';
  fclose(file);
}

/* The stand-in has no pause, resume or quit of its own to hand on: nothing to register. */
RH_API void ApplicationServicesRegisterApplicationStateHandlers(void) {}

RH_API uint32_t ApplicationServicesGetAppVersion(char* sb, uint32_t size) { return rh_strcopy(sb, size, RUSHHOUR_APP_VERSION); }
RH_API uint32_t ApplicationServicesGetAppDisplayVersion(char* sb, uint32_t size) { return rh_strcopy(sb, size, RUSHHOUR_APP_VERSION); }

/* The machine's id, else its host name. */
RH_API uint32_t ApplicationServicesGetDeviceID(char* sb, uint32_t size)
{
  char id[256];
  ReadLine("/etc/machine-id", id, sizeof id);
  if (id[0] == '\0' && gethostname(id, sizeof id - 1) != 0) id[0] = '\0';
  id[sizeof id - 1] = '\0';
  return rh_strcopy(sb, size, id);
}

/* The name of the network interface of the machine's default route ("" when the machine is on no network). */
RH_API uint32_t ApplicationServicesGetWifiSSIDName(char* sb, uint32_t size)
{
  char line[256], name[64] = "";
  unsigned long destination;
  FILE* routes = fopen("/proc/net/route", "r");
  while (routes != NULL && fgets(line, sizeof line, routes) != NULL) {
    if (sscanf(line, "%63s %lx", name, &destination) == 2 && destination == 0) break;
    name[0] = '\0';
  }
  if (routes != NULL) fclose(routes);
  return rh_strcopy(sb, size, name);
}

RH_API void ApplicationServicesOpenAppStoreLink(void)
{
  printf("rushhour app services: would open the store page to update this app (version %s)\n", RUSHHOUR_APP_VERSION);
  fflush(stdout);
}

RH_API void ApplicationServicesOpenOverDriveAppStoreLink(void)
{
  printf("rushhour app services: would open the store page of the companion app that drives OverDrive cars\n");
  fflush(stdout);
}

/* Model: opaque handles C# only passes around. The profile is the local profile (NULL until it has a name), the
 * player pool the session's lobby (NULL when there is none). */
RH_API void* NativeModelGetCurrentUserProfile(void)
{
  const char* name = rh_profile_name();
  return name != NULL && name[0] != '\0' ? (void*)name : NULL;
}

RH_API void* NativeModelGetPlayerPool(void) { return rh_session.mode != RH_MODE_NONE ? (void*)&rh_session : NULL; }
