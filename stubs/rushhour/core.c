/* Stand-in for the native game core "rushhour", core: resets every part's state (test hook). */
#include "session.h"

void rh_session_reset(void) {
  rh_lobby_reset();
  rh_race_reset();
  rh_peers_reset();
  rh_gamelog_reset();
}

/* Test hook: the whole stand-in back to its state at load, with no callback registered. */
RH_API void RushhourStubReset(void) {
  rh_session_reset();
  rh_profile_reset();
  rh_catalogue_reset();
  rh_vehicles_reset();
  rh_lobby_forget_callbacks();
  rh_race_forget_callbacks();
  rh_profile_forget_callbacks();
  rh_audio_forget_callbacks();
}
