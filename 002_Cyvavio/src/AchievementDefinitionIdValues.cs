/// <summary>
/// Achievement definition ids, equal to the ids the native library lists in
/// NativeMetaGameGetAllAchievementDefinitionIds.
/// </summary>
public enum AchievementDefinitionIdValues : ushort
{
    ACHIEVEMENT_DEFINITION_CORAX_UNLOCK = 1,
    ACHIEVEMENT_DEFINITION_FINAL_COMMANDER = 2,
}
