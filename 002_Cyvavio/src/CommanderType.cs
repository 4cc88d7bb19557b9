/*
 * Loads commander definitions from the native rushhour library into a static dictionary keyed by
 * commander id, and exposes each one as a read-only CommanderType. GetCommanderTypes fills the
 * cache once: it asks for the id count, fetches the ids, and for each id GetCommanderTypeData
 * makes a series of native calls for numbers, localized strings, image names and per-star
 * challenge data. GetCommanderType uses the same cache and fills it on first use, so both entry
 * points share one set of objects. String values come back through fixed-capacity StringBuilder
 * buffers whose sizes are set by the two constants.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class CommanderType
{
    /// <summary>
    /// Capacity for the name, description, style and image-name buffers; star descriptions use the
    /// larger STAR_DESCRIPTION_STRING_LENGTH.
    /// </summary>
    public const int OUT_STRING_LENGTH = 50;
    public const int STAR_DESCRIPTION_STRING_LENGTH = 128;

    public static uint CommanderDefinitionIdInvalid = 0;

    public uint CommanderId { get; private set; }
    public uint DisplayOrder { get; private set; }
    public uint VehicleLevel { get; private set;}
    public string Style { get; private set; }
    public string Description { get; private set; }
    public uint PreferenceItemId { get; private set; }
    public uint PreferenceVehicleId { get; private set; }
    public uint PreferenceGameDefinitionId { get; private set; }
    public int PreferenceValueToReach { get; private set; }
    public uint NumStarChallenges { get; private set; }
    public string Name { get; private set; }

    /// <summary>
    /// These arrays are indexed by ECommanderImageType or ECommanderStarType values cast to int,
    /// and the constructor sizes them by eCIT_Max and eCST_Max, so any enum value below Max is a
    /// valid index.
    /// </summary>
    private string[] Images;
    /// <summary>
    /// StarDescriptions and StarRewardValues share star indices; slots that GetCommanderTypeData
    /// does not fill keep their defaults, null for strings and 0 for rewards.
    /// </summary>
    private string[] StarDescriptions;
    private uint[] StarRewardValues;

    public CommanderType() 
    {
        Images = new string[(int)ECommanderImageType.eCIT_Max];
        StarDescriptions = new string[(int)ECommanderStarType.eCST_Max];
        StarRewardValues = new uint[(int)ECommanderStarType.eCST_Max];
    }

    /// <summary>
    /// These return whatever GetCommanderTypeData stored; on an instance made by the public
    /// constructor and never filled, they return null.
    /// </summary>
    public string GetImageFullBody() { return Images[(int)ECommanderImageType.eCIT_FullBody]; }
    public string GetImageHead() { return Images[(int)ECommanderImageType.eCIT_Head]; }
    public string GetImageTorso() { return Images[(int)ECommanderImageType.eCIT_Torso]; }
    public string GetImage(ECommanderImageType imageType) { return Images[(int)imageType]; }
    public string GetStarDescription(ECommanderStarType starType) { return StarDescriptions[(int)starType]; }
    public uint GetRewardValue(ECommanderStarType starType) { return StarRewardValues[(int)starType]; }

    /// <summary>
    /// Lists every scalar property and the three image names, then each star description and each
    /// reward value in index order, each one wrapped in brackets.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("CommanderType - Name " 
            + Name + " - CommanderId " 
            + CommanderId + " - DisplayOrder " 
            + DisplayOrder + " - VehicleLevel " 
            + VehicleLevel + " - Style " 
            + Style + " - Description " 
            + Description + " - PreferenceItemId " 
            + PreferenceItemId + " - PreferenceVehicleId " 
            + PreferenceVehicleId + " - PreferenceGameDefinitionId " 
            + PreferenceGameDefinitionId + " - PreferenceValueToReach " 
            + PreferenceValueToReach + " - Images [ " 
            + Images[(int)ECommanderImageType.eCIT_FullBody] + " " 
            + Images[(int)ECommanderImageType.eCIT_Head] + " " 
            + Images[(int)ECommanderImageType.eCIT_Torso] + " ] - StarDescriptions[ ");
        // Covers index 0, which GetCommanderTypeData leaves unfilled, so the first description
        // prints as "[]" because null concatenates as empty, and the first reward prints as "[0]".
        for (int i = 0; i < StarDescriptions.Length; ++i)
        {
            sb.Append("[" + StarDescriptions[i] + "] ");
        }
        sb.Append("]");

        for (int i = 0; i < StarRewardValues.Length; ++i)
        {
            sb.Append("[" + StarRewardValues[i] + "] ");
        }
        sb.Append("]");
        
        return sb.ToString();
    }

    /// <summary>
    /// Null until GetCommanderTypes first runs; after that the same dictionary is returned and is
    /// not refreshed.
    /// </summary>
    private static Dictionary<uint, CommanderType> CommanderTypeDict;

    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetIdCount();
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetIds(uint[] outBuffer, uint outBufferCapacity);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetDisplayOrder(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetVehicleLevel(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetStyleId(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetPreferenceItemId(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetPreferenceVehicleId(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetPreferredGameType(uint commanderId);
    [DllImport("rushhour")]
    static extern private int NativeMetaGameCommanderGetPreferredGameValueToReach(uint commanderId);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetRewardForStar(uint commanderId, ECommanderStarType starType);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetLocalizedNameOut(uint commanderId, [Out]StringBuilder sb, uint size);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetImageNameOut(uint commanderId, ECommanderImageType imageType, [Out]StringBuilder sb, uint size);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetLocalizedDescriptionOut(uint commanderId, [Out]StringBuilder sb, uint size);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetStyleIdOut(uint commanderId, [Out]StringBuilder sb, uint size);
    [DllImport("rushhour")]
    static extern private bool NativeMetaGameCommanderHasStarChallenge(uint commanderId, ECommanderStarType starType);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameCommanderGetLocalizedStarDescriptionOut(uint commanderId, ECommanderStarType starType, [Out]StringBuilder sb, uint size);

    public static Dictionary<uint, CommanderType> GetCommanderTypes()
    {
        if (CommanderTypeDict != null)
        {
            return CommanderTypeDict;
        }

        CommanderTypeDict = new Dictionary<uint, CommanderType>();

        // Allocates one slot more than the reported count; only the count returned by the fill
        // call is used, so unused slots are ignored.
        uint capacity = NativeMetaGameCommanderGetIdCount() + 1;
        uint[] ids = new uint[capacity];
        uint collectedCount = NativeMetaGameCommanderGetIds(ids, capacity);
        for (uint i = 0; i < collectedCount; ++i)
        {
            CommanderType type = new CommanderType();
            type.CommanderId = ids[i];
            GetCommanderTypeData(type);
            // Add throws ArgumentException if the native id list repeats an id.
            CommanderTypeDict.Add(type.CommanderId, type);
        }

        return CommanderTypeDict;
    }

    /// <summary>
    /// Returns null for any id not in the cache, including CommanderDefinitionIdInvalid unless the
    /// native list contains 0.
    /// </summary>
    public static CommanderType GetCommanderType(uint commanderId)
    {
        if (CommanderTypeDict == null)
        {
            GetCommanderTypes();
        }

        if (CommanderTypeDict.ContainsKey(commanderId))
        {
            return CommanderTypeDict[commanderId];
        }

        return null;
    }

    /// <summary>
    /// Fills every field of an instance whose CommanderId is already set; each value comes from its
    /// own native call keyed only by that id, so no call depends on the result of another.
    /// </summary>
    static private void GetCommanderTypeData(CommanderType type)
    {
        type.DisplayOrder = NativeMetaGameCommanderGetDisplayOrder(type.CommanderId);
        type.VehicleLevel = NativeMetaGameCommanderGetVehicleLevel(type.CommanderId);
        type.Style = GetCommanderTypeStyle(type.CommanderId);
        type.Description = GetCommanderTypeDescription(type.CommanderId);
        type.PreferenceItemId = NativeMetaGameCommanderGetPreferenceItemId(type.CommanderId);
        type.PreferenceVehicleId = NativeMetaGameCommanderGetPreferenceVehicleId(type.CommanderId);
        type.PreferenceGameDefinitionId = NativeMetaGameCommanderGetPreferredGameType(type.CommanderId);
        type.PreferenceValueToReach = NativeMetaGameCommanderGetPreferredGameValueToReach(type.CommanderId);
        type.Name = GetCommanderTypeName(type.CommanderId);
        // Fetches one image name for each integer value from 0 up to eCIT_Max - 1, cast to
        // ECommanderImageType.
        for (int i = 0; i < (int)ECommanderImageType.eCIT_Max; ++i)
        {
            type.Images[i] = GetCommanderTypeImageName(type.CommanderId, (ECommanderImageType)i);
        }

        uint count = 0;
        // Starts at 1, so star index 0 is neither counted nor filled. NumStarChallenges counts
        // only stars 1 to eCST_Max - 1 that report a challenge.
        for (int i = (int)ECommanderStarType.eCST_Min; i < (int)ECommanderStarType.eCST_Max; ++i)
        {
            if (NativeMetaGameCommanderHasStarChallenge(type.CommanderId, (ECommanderStarType)i))
            {
                count++;
            }
            // Description and reward are fetched for every star in the range, with or without a
            // challenge; the helpers return an empty string and 0 for stars without one, and each
            // helper asks HasStarChallenge again.
            type.StarDescriptions[i] = GetCommanderTypeStarDescription(type.CommanderId, (ECommanderStarType)i);
            type.StarRewardValues[i] = GetCommanderTypeStarRewards(type.CommanderId, (ECommanderStarType)i);
        }
        type.NumStarChallenges = count;
    }

    /// <summary>
    /// Returns 0 for a star with no challenge, so a caller sees the same 0 whether the star lacks a
    /// challenge or its reward is 0.
    /// </summary>
    private static uint GetCommanderTypeStarRewards(uint commanderId, ECommanderStarType starType)
    {
        if (!NativeMetaGameCommanderHasStarChallenge(commanderId, starType))
        {
            return 0;
        }

        return NativeMetaGameCommanderGetRewardForStar(commanderId, starType);
    }

    /// <summary>
    /// Like the other string getters, this ignores the native return value and converts whatever
    /// the buffer holds, which is an empty string if nothing was written.
    /// </summary>
    private static string GetCommanderTypeName(uint commanderId)
    {
        StringBuilder buff = new StringBuilder(OUT_STRING_LENGTH);
        NativeMetaGameCommanderGetLocalizedNameOut(commanderId, buff, OUT_STRING_LENGTH);
        return buff.ToString();
    }

    private static string GetCommanderTypeImageName(uint commanderId, ECommanderImageType image)
    {
        StringBuilder buff = new StringBuilder(OUT_STRING_LENGTH);
        NativeMetaGameCommanderGetImageNameOut(commanderId, image, buff, OUT_STRING_LENGTH);
        return buff.ToString();
    }

    private static string GetCommanderTypeDescription(uint commanderId)
    {
        StringBuilder buff = new StringBuilder(OUT_STRING_LENGTH);
        NativeMetaGameCommanderGetLocalizedDescriptionOut(commanderId, buff, OUT_STRING_LENGTH);
        return buff.ToString();
    }

    private static string GetCommanderTypeStyle(uint commanderId)
    {
        StringBuilder buff = new StringBuilder(OUT_STRING_LENGTH);
        NativeMetaGameCommanderGetStyleIdOut(commanderId, buff, OUT_STRING_LENGTH);
        return buff.ToString();
    }

    /// <summary>
    /// Uses the larger buffer, and skips the native call for stars without a challenge.
    /// </summary>
    private static string GetCommanderTypeStarDescription(uint commanderId, ECommanderStarType starType)
    {
        if (!NativeMetaGameCommanderHasStarChallenge(commanderId, starType))
        {
            return string.Empty;
        }

        StringBuilder buff = new StringBuilder(STAR_DESCRIPTION_STRING_LENGTH);
        NativeMetaGameCommanderGetLocalizedStarDescriptionOut(commanderId, starType, buff, STAR_DESCRIPTION_STRING_LENGTH);
        return buff.ToString();
    }
}
