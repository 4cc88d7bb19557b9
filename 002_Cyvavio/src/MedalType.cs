/*
 * Builds and caches medal definitions from the native rushhour library. GetMedalTypes asks for up
 * to 50 medal IDs, then reads the name, description and image text for each one, plus a positional
 * block of numeric data. It stores the results in a static dictionary keyed by ID. GetMedalType
 * looks up that cache and builds it on first use, and GetListFromArrays turns parallel ID and
 * count arrays into MedalData entries for known medals.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class MedalType
{
    public uint MedalId { get; private set; }
    public string Name { get; private set; }
    public string Image { get; private set; }
    public string Description { get; private set; }
    public uint Reward { get; private set; }
    public bool IsTrophy { get; private set; }
    public uint SortOrder { get; private set; }
    public bool IsEnabled { get; private set; }

    /// <summary>
    /// Native flag values. A data slot counts as true only when it equals 1, so any other non-zero
    /// value reads as false.
    /// </summary>
    public static readonly uint UNITY_TRUE = 1;
    public static readonly uint UNITY_FALSE = 0;

    public const int MAX_GAME_TYPE_NAME_LENGTH = 50;
    public const int MAX_GAME_TYPE_ARRAY_LENGTH = 5;
    /// <summary>
    /// Descriptions get a 300-character buffer, while names and image strings use the 50-character
    /// one.
    /// </summary>
    public const int MAX_GAME_TYPE_DESCRIPTION_LENGTH = 300;

    /// <summary>
    /// Null until first built, and afterwards returned as is without further native calls.
    /// </summary>
    private static Dictionary<uint, MedalType> MedalTypeDict;

    public override string ToString()
    {
        string outString = "Medal type [" + this.MedalId;
        outString += "][" + this.Name;
        outString += "]; Description [" + this.Description;
        outString += "]; Image [" + this.Image;
        outString += "]; Reward [" + this.Reward;
        outString += "]; IsTrophy [" + this.IsTrophy;
        outString += "]; SortOrder [" + this.SortOrder;
        outString += "]; IsEnabled [" + this.IsEnabled;
        outString += "];";
        return outString;
    }

    public static Dictionary<uint, MedalType> GetMedalTypes()
    {
        if (MedalTypeDict != null)
        {
            return MedalTypeDict;
        }

        MedalTypeDict = new Dictionary<uint, MedalType>();

        // At most 50 IDs are requested, and the native return value is used as the number of valid
        // entries.
        uint size = 50;
        uint[] medalTypeArray = new uint[50];
        uint retSize = NativeMetaGameGetAllMedalDefinitionIds(medalTypeArray, size);
        for (uint i = 0; i < retSize; i++)
        {
            MedalType medal = new MedalType();
            medal.MedalId = medalTypeArray[i];
            medal.Name = GetMedalTypeName(medalTypeArray[i]);
            medal.Description = GetMedalTypeDescription(medalTypeArray[i]);
            medal.Image = GetMedalTypeImage(medalTypeArray[i]);
            // Must run after MedalId is set, because GetMedalData reads the ID from the object it
            // fills.
            GetMedalData(medal);

            MedalTypeDict.Add(medal.MedalId, medal);
        }

        return MedalTypeDict;
    }

    public static MedalType GetMedalType(uint medalTypeId)
    {
        if (MedalTypeDict == null)
        {
            GetMedalTypes();
        }

        if (!MedalTypeDict.ContainsKey(medalTypeId))
        {
            return null;
        }

        return MedalTypeDict[medalTypeId];
    }

    /// <summary>
    /// The ids and counts arrays are parallel, and both must hold at least size entries. IDs with
    /// no cached definition are skipped, so the list can be shorter than size. For example, ids {7,
    /// 9} with counts {2, 1}, where only 7 is known, give one entry with Count 2.
    /// </summary>
    public static List<MedalData> GetListFromArrays(uint[] ids, uint[] counts, uint size)
    {
        List<MedalData> medals = new List<MedalData>();

        for (uint i = 0; i < size; ++i)
        {
            // Builds the medal cache on the first call if it does not exist yet.
            MedalType medalType = MedalType.GetMedalType(ids[i]);
            if (medalType == null) continue;

            MedalData medal = new MedalData();
            medal.Count = counts[i];
            medal.Type = medalType;

            medals.Add(medal);
        }

        return medals;
    }

	[DllImport("rushhour", EntryPoint="NativeMetaGameGetAllMedalDefinitionIds")]
	private static extern uint NativeMetaGameGetAllMedalDefinitionIds(uint[] list, uint size);

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetMedalDefinitionName")]
    private static extern uint NativeMetaGameGetMedalDefinitionName(uint def, [Out] StringBuilder sb, uint size);
    private static string GetMedalTypeName(uint def)
    {
        StringBuilder sb = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        uint size = (uint)MAX_GAME_TYPE_NAME_LENGTH;

        NativeMetaGameGetMedalDefinitionName(def, sb, size);

        return sb.ToString();
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetMedalDefinitionDescription")]
    private static extern uint NativeMetaGameGetMedalDefinitionDescription(uint def, [Out] StringBuilder sb, uint size);
    private static string GetMedalTypeDescription(uint def)
    {
        StringBuilder sb = new StringBuilder(MAX_GAME_TYPE_DESCRIPTION_LENGTH);
        uint size = (uint)MAX_GAME_TYPE_DESCRIPTION_LENGTH;

        NativeMetaGameGetMedalDefinitionDescription(def, sb, size);

        return sb.ToString();
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetMedalDefinitionImage")]
    private static extern uint NativeMetaGameGetMedalDefinitionImage(uint def, [Out] StringBuilder sb, uint size);
    private static string GetMedalTypeImage(uint def)
    {
        StringBuilder sb = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        uint size = (uint)MAX_GAME_TYPE_NAME_LENGTH;

        NativeMetaGameGetMedalDefinitionImage(def, sb, size);

        return sb.ToString();
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetMedalDefinitionData")]
    private static extern uint NativeMetaGameGetMedalDefinitionData(uint def, uint[] list, uint size);
    /// <summary>
    /// Reads the native data block by position: slot 0 is the reward, 1 the trophy flag, 2 the sort
    /// order and 3 the enabled flag, and slot 4 is allocated but not read. For example, {100, 1, 3,
    /// 0, 0} gives Reward 100, IsTrophy true, SortOrder 3 and IsEnabled false.
    /// </summary>
    private static void GetMedalData(MedalType medal)
    {
        uint[] medalValues = new uint[MAX_GAME_TYPE_ARRAY_LENGTH];
        uint size = (uint)MAX_GAME_TYPE_ARRAY_LENGTH;

        // The native return value is ignored, so any slot left unfilled stays 0, which reads as
        // zero reward and false flags.
        NativeMetaGameGetMedalDefinitionData(medal.MedalId, medalValues, size);

        medal.Reward = medalValues[0];
        medal.IsTrophy = medalValues[1] == UNITY_TRUE;
        medal.SortOrder = medalValues[2];
        medal.IsEnabled = medalValues[3] == UNITY_TRUE;
    }

}
