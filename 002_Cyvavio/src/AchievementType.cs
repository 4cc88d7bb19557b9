/*
 * Builds a static cache that maps each achievement definition id reported by the native rushhour
 * library to an AchievementType holding that id and its native name, and answers lookups from that
 * cache. Every public lookup fills the cache on first use through AchievementTypes, which asks for
 * the id list and then for one name per id. Later calls reuse the same dictionary, so its entries
 * do not change after the first fill.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class AchievementType
{
    public const int MAX_GAME_TYPE_NAME_LENGTH = 50;
    public const int MAX_GAME_TYPE_ARRAY_LENGTH = 5;

    public string Name;

    public AchievementDefinitionIdValues AchievementTypeId;

    /// <summary>
    /// Null until the first fill; after that it is returned as is and is not rebuilt or cleared.
    /// </summary>
    static private Dictionary<AchievementDefinitionIdValues, AchievementType> AchievementTypeDict;

    [DllImport("rushhour")]
    static extern private uint NativeMetaGameGetAllAchievementDefinitionIds(ushort[] list, uint size);
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameGetAchievementDefinitionName(ushort def, [Out] StringBuilder sb, uint size);

    public override string ToString()
    {
        return
            "Achievement type ["
            + AchievementTypeId + "]["
            + Name + "];";
    }

    public static List<AchievementType> GetListFromArray(ushort[] ids, uint size)
    {
        if (AchievementTypeDict == null)
        {
            AchievementTypes();
        }
        List<AchievementType> types = new List<AchievementType>();
        // Reads ids[0] to ids[size - 1], so size must not exceed ids.Length; ids with no cache
        // entry are skipped, so three ids with one unknown yield two types.
        for (uint i = 0; i < size; ++i)
        {
            AchievementType type;
            AchievementTypeDict.TryGetValue((AchievementDefinitionIdValues)ids[i], out type);
            if (type != null)
            {
                types.Add(type);
            }
        }
        return types;
    }

    // build list of achievement types from the native interface
    public static Dictionary<AchievementDefinitionIdValues, AchievementType> AchievementTypes()
    {
        if (AchievementTypeDict != null)
        {
            return AchievementTypeDict;
        }

        // Assigned before the native calls, so an empty native list still counts as built and
        // later calls get an empty dictionary.
        AchievementTypeDict = new Dictionary<AchievementDefinitionIdValues, AchievementType>();

        DAS.Event("AchievementType", "Getting achievementTypes");
        const uint MaxAchievements = 20;
        ushort[] ids = new ushort[MaxAchievements];

        // The loop reads as many ids as this returned count says.
        uint count = NativeMetaGameGetAllAchievementDefinitionIds(ids, MaxAchievements);
        DAS.Event("AchievementType", "Returned " + count + " Achievements");

        for (uint i = 0; i < count; ++i)
        {
            AchievementType type = new AchievementType();
            type.AchievementTypeId = (AchievementDefinitionIdValues)ids[i];
            type.Name = GetAchievementName(ids[i]);
            // Add throws ArgumentException if the native list repeats an id.
            AchievementTypeDict.Add(type.AchievementTypeId, type);
            DAS.Event("AchievementType", "got " + type.ToString());
        }

        return AchievementTypeDict;
    }

    // return achievement type from a type id
    public static AchievementType GetAchievementType(AchievementDefinitionIdValues achievementTypeId)
    {
        if (AchievementTypeDict == null)
        {
            AchievementTypes();
        }

        if (!AchievementTypeDict.ContainsKey(achievementTypeId))
        {
            return null;
        }

        return AchievementTypeDict[achievementTypeId];
    }

    private static string GetAchievementName(ushort def)
    {
        StringBuilder buff = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        NativeMetaGameGetAchievementDefinitionName(def, buff, MAX_GAME_TYPE_NAME_LENGTH);
        return buff.ToString();
    }
}
