using System.Runtime.InteropServices;

/// <summary>
/// Requests that change a commander's state for the local player in the native library.
/// </summary>
public static class CommanderSender
{
    [DllImport("rushhour")]
    static extern private void NativeMetaGameCommanderSetStars(uint commanderId, ECommanderStarType starType);

    /// <summary>
    /// Sets the star rank the local player holds for the commander; eCST_Invalid clears it.
    /// </summary>
    public static void SetStars(uint commanderId, ECommanderStarType starType)
    {
        NativeMetaGameCommanderSetStars(commanderId, starType);
    }
}
