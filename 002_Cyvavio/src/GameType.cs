/*
 * Builds and caches the catalogue of game definitions held by the native rushhour library. On
 * first use, GetGameTypes asks the library for every definition ID. For each ID it fetches the
 * name, minimum player count, descriptions, score unit label and score options through the private
 * wrappers, and stores the assembled object in a static dictionary keyed by ID. Later calls to
 * GetGameTypes or GetGameType reuse that dictionary without calling native code again. Each
 * wrapper allocates fixed-size managed buffers that the native side fills, sized by the two MAX
 * constants.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;


public class GameType
{

    /// <summary>
    /// Known definition IDs, with zero marking no valid definition. Other IDs returned by the
    /// native list are loaded just the same.
    /// </summary>
    public const uint GAME_DEFINITION_ID_INVALID = 0;
    public const uint GAME_DEFINITION_ID_BATTLE = 1;
    public const uint GAME_DEFINITION_ID_PRACTICE = 2;
    public const uint GAME_DEFINITION_ID_TUTORIAL = 4;
    public const uint GAME_DEFINITION_ID_RACE = 6;

    /// <summary>
    /// Capacity passed to native calls for each string, and the number of slots offered for
    /// descriptions and for score options.
    /// </summary>
    public const int MAX_GAME_TYPE_NAME_LENGTH = 50;
    public const int MAX_GAME_TYPE_ARRAY_LENGTH = 5;

    public string Name { get; private set; }
    public string ScoreName { get; private set; }
    /// <summary>
    /// Filled in slot order from the native description buffers, with at most
    /// MAX_GAME_TYPE_ARRAY_LENGTH entries.
    /// </summary>
    public List<string> Details;
    public uint GameTypeId { get; private set; }
    public uint MinPlayers { get; private set; }

    public List<uint> ScoreOptions;

    /// <summary>
    /// Lazily built cache that stays null until the first GetGameTypes or GetGameType call and is
    /// never rebuilt afterwards.
    /// </summary>
    private static Dictionary<uint, GameType> GameTypeDict;

    public GameType()
	{
        Details = new List<string>();
        ScoreOptions = new List<uint>();
	}

    /// <summary>
    /// Lists the ID, the name, every description and every score option, each followed by a space
    /// inside its brackets. For example, options 3 and 5 give "score options [3 5 ];".
    /// </summary>
    public override string ToString() {
    string outString = "game type [" + this.GameTypeId + "][" + this.Name + "]; description [";
      foreach (string desc in this.Details)
      {
        outString += desc + " ";
      }
      outString += "]; score label [" + this.ScoreName + "]; score options [";
      foreach (uint score in this.ScoreOptions) 
      {
          outString += score + " ";
      }
      outString += "];";
      return outString;
   }

    public static Dictionary<uint, GameType> GetGameTypes()
    {
        if (GameTypeDict != null)
        {
            return GameTypeDict;
        }

        // Created before the loop, because the cache counts as built as soon as this field is
        // non-null.
        GameTypeDict = new Dictionary<uint, GameType>();

        uint size = 20;
        uint[] gameTypeArray = new uint[20];
        // The return value is taken as the number of valid IDs at the front of the array, and the
        // loop reads exactly that many.
        uint retSize = GetAllGameDefinitions(gameTypeArray, size);
        for (uint i = 0; i < retSize; i++)
        {
            GameType game = new GameType();
            game.GameTypeId = gameTypeArray[i];
            game.Name = GetGameDefinitionName(gameTypeArray[i]);
            game.MinPlayers = GetGameDefinitionMinPlayers(gameTypeArray[i]);
            // These two calls clear and refill the lists the constructor created rather than
            // replacing them.
            GetGameDefinitionDescriptions(gameTypeArray[i], ref game.Details);
            game.ScoreName = GetGameDefinitionScoreUnits(gameTypeArray[i]);
            GetGameDefinitionScoreOptions(gameTypeArray[i], ref game.ScoreOptions);

            GameTypeDict.Add(game.GameTypeId, game);
        }

      return GameTypeDict;
    }

    public static GameType GetGameType(uint gameTypeId)
    {
      // Builds the cache on the first lookup. GetGameTypes also returns early once the cache
      // exists.
      if (GameTypeDict == null)
      {
        GetGameTypes();
      }

      // An unknown ID yields null rather than an exception, and this includes
      // GAME_DEFINITION_ID_INVALID unless the native list contains it.
      if (!GameTypeDict.ContainsKey(gameTypeId))
      {
          return null;
      }

      return GameTypeDict[gameTypeId];
    }
  
	[DllImport("rushhour", EntryPoint="NativeMetaGameGetAllGameDefinitionIds")]
	private static extern uint GetAllGameDefinitions(uint[] list, uint size);

	[DllImport("rushhour", EntryPoint="NativeMetaGameGetGameDefinitionName")]
	private static extern uint NativeMetaGameGetGameDefinitionName(uint def,[Out] StringBuilder sb, uint size);
    /// <summary>
    /// The native return value is ignored, so the result is whatever text the library wrote into
    /// the 50-character buffer.
    /// </summary>
    private static string GetGameDefinitionName(uint def)
    {
        StringBuilder sb = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        uint size = (uint)MAX_GAME_TYPE_NAME_LENGTH;

        NativeMetaGameGetGameDefinitionName(def, sb, size);

        return sb.ToString();
    }

    [DllImport("rushhour", EntryPoint="NativeMetaGameGetGameDefinitionMinPlayers")]
	private static extern uint NativeMetaGameGetGameDefinitionMinPlayers(uint def);
    private static uint GetGameDefinitionMinPlayers(uint def)
    {
        return NativeMetaGameGetGameDefinitionMinPlayers(def);
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetGameDefinitionScoreUnits")]
    private static extern uint NativeMetaGameGetGameDefinitionScoreUnits(uint def, [Out] StringBuilder sb, uint size);
    private static string GetGameDefinitionScoreUnits(uint def)
    {
        StringBuilder sb = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        uint size = (uint)MAX_GAME_TYPE_NAME_LENGTH;

        NativeMetaGameGetGameDefinitionScoreUnits(def, sb, size);

        return sb.ToString();
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetGameDefinitionDescriptions")]
    private static extern uint NativeMetaGameGetGameDefinitionDescriptions(uint def, [Out] System.IntPtr[] sb, uint arraySize, uint stringSize);
    /// <summary>
    /// Bridges the StringBuilder array to the IntPtr[] entry point through StringBuilderArray.Call,
    /// which receives the builders, the per-string size and a lambda that calls the native function
    /// with the buffers it supplies.
    /// </summary>
    private static uint NativeMetaGameGetGameDefinitionDescriptions(uint def, StringBuilder[] sb, uint arraySize, uint stringSize)
    {
        return StringBuilderArray.Call(sb, stringSize, buffers => NativeMetaGameGetGameDefinitionDescriptions(def, buffers, arraySize, stringSize));
    }
    /// <summary>
    /// Returns the raw native count, which can exceed the number of strings added because the copy
    /// loop stops at MAX_GAME_TYPE_ARRAY_LENGTH. For example, a count of 7 adds 5 strings and
    /// returns 7.
    /// </summary>
    private static uint GetGameDefinitionDescriptions(uint def, ref List<string> descriptions)
    {
        descriptions.Clear();

        // Each slot needs its own builder with room for one string before the native call fills
        // it.
        StringBuilder[] sb = new StringBuilder[MAX_GAME_TYPE_ARRAY_LENGTH];
        for (int i = 0;i< MAX_GAME_TYPE_ARRAY_LENGTH; i++)
        {
            sb[i] = new StringBuilder(MAX_GAME_TYPE_NAME_LENGTH);
        }
        uint arraySize = (uint)MAX_GAME_TYPE_ARRAY_LENGTH;
        uint stringSize = (uint)MAX_GAME_TYPE_NAME_LENGTH;

        uint outSize = NativeMetaGameGetGameDefinitionDescriptions(def, sb, arraySize, stringSize);

        for (int i = 0; i < outSize && i < MAX_GAME_TYPE_ARRAY_LENGTH; i++)
        {
            descriptions.Add(sb[i].ToString());
        }

        return outSize;
    }

    [DllImport("rushhour", EntryPoint = "NativeMetaGameGetGameDefinitionScoreValues")]
    private static extern uint NativeMetaGameGetGameDefinitionScoreValues(uint def, [Out] uint[] scoreValues, uint arraySize);
    /// <summary>
    /// Follows the same pattern as the descriptions: clear the list, fetch into a five-slot array,
    /// copy min(count, 5) values and return the raw count. For example, a count of 2 copies
    /// scoreValues[0] and scoreValues[1].
    /// </summary>
    private static uint GetGameDefinitionScoreOptions(uint def, ref List<uint> scoreOptions)
    {
        scoreOptions.Clear();

        uint[] scoreValues = new uint[MAX_GAME_TYPE_ARRAY_LENGTH];
        uint arraySize = (uint)MAX_GAME_TYPE_ARRAY_LENGTH;

        uint outSize = NativeMetaGameGetGameDefinitionScoreValues(def, scoreValues, arraySize);

        for (int i = 0; i < outSize && i < MAX_GAME_TYPE_ARRAY_LENGTH; i++)
        {
            scoreOptions.Add(scoreValues[i]);
        }

        return outSize;
    }

  }
