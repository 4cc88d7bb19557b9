/// <summary>
/// Commander image kinds: Invalid is zero, and Max is one past Torso.
/// </summary>
public enum ECommanderImageType
{
    eCIT_Invalid = 0,

    eCIT_FullBody,
    eCIT_Head,
    eCIT_Torso,

    eCIT_Max,
}
