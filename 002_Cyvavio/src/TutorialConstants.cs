/// <summary>
/// Shared string keys marking tutorial completion and whether the tutorial sound scene was already
/// seen.
/// </summary>
public class TutorialConstants
{
    public static readonly string TutorialCompletedKey = "TutorialCompleted";
    public static readonly string TutorialSoundSceneKey = "TutorialSoundSceneSeen";
}
