/// <summary>
/// Declares two enums of emotion events, one for characters and one for vehicles, each counting
/// from zero and ending in a Max entry.
/// </summary>
public enum ECharacterEmotionEvent
{
   CEE_CharacterSelected,
   CEE_CharacterDeselected,

   CEE_CharacterJoinsWithPreferredCar,
   CEE_CharacterJoinsWithOtherCar,
   CEE_CharacterCantJoinNoCars,

   CEE_CharacterCantJoinUpdate,
   CEE_CharacterCantJoinGenericFail,

   CEE_CharacterRemovedFromMatch,
   CEE_CharacterCantEarnStars,

   CEE_CharacterStartCountdown,

   CEE_CharacterKillsPlayer,
   CEE_CharacterGetsKilled,

   CEE_CharacterAboutToWin,
   CEE_CharacterOffTrack,

   CEE_CharacterWinsAsTeammate,
   CEE_CharacterLosesAsTeammate,

   CEE_CharacterWinsAsOpponent,
   CEE_CharacterWinsPlayerNoUpgrades,
   CEE_CharacterLosesAsOpponentPreferredMatchType,
   CEE_CharacterLosesAsOpponentOtherMatchType,
   CEE_CharacterLosesAsOpponentOtherCar,

   CEE_CharacterFinalStarEarned,

   CEE_CharacterPlayerRematch,
   CEE_CharacterPlayerNoRematch,

   CEE_CharacterUnlocked,

   /// <summary>
   /// Max is 25, one past CharacterUnlocked, so it equals the number of character events; adding an
   /// entry above it shifts it.
   /// </summary>
   CEE_Max
}

public enum EVehicleEmotionEvent
{
    VEE_VehicleEnteredGarage,
    VEE_VehicleAddedUpgrade,
    VEE_VehicleRemovedUpgrade,
    VEE_VehicleSelectedByPlayer,

    /// <summary>
    /// Max is 4, the number of vehicle events.
    /// </summary>
    VEE_Max
}
