public enum ECommanderStarType
{
    // So we can just do loops and for statements
    eCST_Min = 1,

    /// <summary>
    /// 0 is invalid; eCST_Min shares the value 1 with eCST_1.
    /// </summary>
    eCST_Invalid = 0,

    // Star level 1
    eCST_1 = 1,

    // Star level 2
    eCST_2,

    // Star level 3
    eCST_3,

    // Post addition of new star level values
    // Used to determine point at and above which are invalid star types
    eCST_Max,

    // These are used to determine how many valid star types
    // There are and the last valid star type (eCST_3)
    // These are useful when doing looping and comparison for stars
    eCST_LastValid = eCST_3,

    /// <summary>
    /// Because valid stars start at 1, the count equals the last valid value: 3 stars, so eCST_Max
    /// is 4.
    /// </summary>
    eCST_NumValid = eCST_LastValid,
}
