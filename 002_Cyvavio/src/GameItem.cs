/*
 * Loads item definitions from the native rushhour library once and caches them statically, both as
 * a list in native order and as a dictionary keyed by item type. GetGameItemList, GetGameItemDict
 * and GetItem run GetAllItems on first use; GetAllItems fetches the id list and has CreateItem
 * build each GameItem from one native definition call. The two GetItems overloads read the
 * dictionary directly, so one of the other accessors must have run first. Outside code cannot
 * change an item: only the private constructor and CreateItem set its fields.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class GameItem {
    private uint mItemType;
    private string mImageName;
    private string mIconName;
    private string mItemName;
    private string mItemDescription;
    private uint mPrice;
    private float mActivationDelay;
    private string mArmoryMovieName;
    private string mTrait;
    private uint mBayType;
    private bool mIsAvailableInLoadOut;
    
    /// <summary>
    /// Both are built together by GetAllItems; the list keeps native order and can hold more
    /// entries than the dictionary if an id repeats.
    /// </summary>
    private static List<GameItem> mItemList;
    private static Dictionary<uint, GameItem> mItemDict;
    
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameGetAllItemIds([Out] uint[] itemTypes, uint arraySize);
    
    [DllImport("rushhour")]
    static extern private uint NativeMetaGameGetItemDefinition(uint itemType, 
        ref uint price, ref float activationDelay, ref uint bayType, ref uint isAvailableInLoadOut, uint stringSize,
        [Out] StringBuilder imageName, [Out] StringBuilder iconName, [Out] StringBuilder itemName, 
        [Out] StringBuilder armoryMovieName, [Out] StringBuilder trait, uint descriptionSize, 
        [Out] StringBuilder itemDescription);

    private GameItem(uint itemType)
    {
        mItemType = itemType;
    }
    
    public uint ItemType 
    {
        get { return mItemType; }
    }

    public string ImageName
    {
        get { return mImageName; }
    }

    public string IconName
    {
        get { return mIconName; }
    }

    public string ItemName
    {
        get { return mItemName; }
    }

    public string ItemDescription
    {
        get { return mItemDescription; }
    }

    public uint Price
    {
        get { return mPrice; }
    }

    public float ActivationDelay
    {
        get { return mActivationDelay; }
    }

    public string ArmoryMovieName
    {
        get { return mArmoryMovieName; }
    }

    public string Trait
    {
        get { return mTrait; }
    }

    public uint BayType
    {
        get { return mBayType; }
    }

    public bool IsAvailableInLoadOut
    {
        get { return mIsAvailableInLoadOut; }
    }

    /// <summary>
    /// Argument 3, mItemName, comes first in the format string, so the name leads the output
    /// although it is fourth in the argument list.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[GameItem: mItemName={3}, mItemType={0}, mImageName={1}, mIconName={2}, mItemDescription={4}, mPrice={5}, mActivationDelay={6}, mArmoryMovieName={7}, mTrait={8}, mBayType={9}, mIsAvailableInLoadOut={10}]", mItemType, mImageName, mIconName, mItemName, mItemDescription, mPrice, mActivationDelay, mArmoryMovieName, mTrait, mBayType, mIsAvailableInLoadOut);
    }

    public static List<GameItem> GetGameItemList()
    {
        if (mItemList == null)
        {
            GetAllItems();
        }

        return mItemList;
    }

    public static Dictionary<uint, GameItem> GetGameItemDict()
    {
        if (mItemDict == null)
        {
            GetAllItems();
        }

        return mItemDict;
    }
    
    /// <summary>
    /// Uses the indexer, so an unknown item type throws KeyNotFoundException instead of returning
    /// null.
    /// </summary>
    public static GameItem GetItem(uint itemType)
    {
        return GetGameItemDict()[itemType];
    }

    /// <summary>
    /// Unknown types are skipped, so the result can be shorter than the input; order follows the
    /// input, and a repeated type yields the same object twice.
    /// </summary>
    public static List<GameItem> GetItems(List<uint> types)
    {
        List<GameItem> items = new List<GameItem>();
        foreach (uint itemType in types)
        {
            GameItem item;
            mItemDict.TryGetValue(itemType, out item);
            if (item != null)
            {
                items.Add(item);
            }
        }
        return items;
    }

    /// <summary>
    /// Reads types[0] to types[size - 1]; size must not exceed types.Length.
    /// </summary>
    public static List<GameItem> GetItems(uint[] types, uint size)
    {
        List<GameItem> items = new List<GameItem>();
        for (uint i = 0; i < size; ++i)
        {
            GameItem item;
            mItemDict.TryGetValue(types[i], out item);
            if (item != null)
            {
                items.Add(item);
            }
        }
        return items;
    }
    
    private static void GetAllItems()
    {
        mItemDict = new Dictionary<uint, GameItem>();
        mItemList = new List<GameItem>();
        
        // Passed to the native call as the array capacity; the loop then reads as many ids as the
        // returned count says.
        const uint MAX_ITEMS = 20; 
        uint[] itemTypes = new uint[MAX_ITEMS];

        // returns the count of valid items then we create the item and add it to the list.
        uint count = NativeMetaGameGetAllItemIds(itemTypes, MAX_ITEMS);
        for (uint i = 0; i < count; ++i)
        {
            uint itemType = itemTypes[i];
            GameItem item = CreateItem(itemType);
            // Items whose definition call fails are left out of both collections; a repeated type
            // overwrites its dictionary entry but is added to the list again.
            if (item != null)
            {
                mItemDict[itemType] = item;
                mItemList.Add(item);
            }
        }
    }
    
    private static GameItem CreateItem(uint itemType)
    {
        // These sizes are both the StringBuilder capacities and the sizes passed to the native
        // call: one for the five short strings and one for the description.
        const int BUFFER_SIZE = 40;
        const int DESC_BUFFER_SIZE = 140;

        StringBuilder imageName = new StringBuilder(BUFFER_SIZE);
        StringBuilder iconName = new StringBuilder(BUFFER_SIZE);
        StringBuilder itemName = new StringBuilder(BUFFER_SIZE);
        StringBuilder itemDescription = new StringBuilder(DESC_BUFFER_SIZE);
        uint price = 0;
        float activationTime = 0;
        StringBuilder armoryMovie = new StringBuilder(BUFFER_SIZE);
        StringBuilder trait = new StringBuilder(BUFFER_SIZE);
        uint bayType = 0;
        uint isAvailableInLoadOut = 0;
        
        // Calls NativeMetaGameGetItemDefinition returns result (0=fail).
        uint result = NativeMetaGameGetItemDefinition(itemType, ref price, ref activationTime, 
            ref bayType, ref isAvailableInLoadOut, BUFFER_SIZE, imageName, iconName, 
            itemName, armoryMovie, trait, DESC_BUFFER_SIZE, itemDescription);
      
        if (result == 0) // check for error
        {
            return null;
        }

        GameItem newItem = new GameItem(itemType);
        // Converted here and trimmed below; each name loses its last four characters, so a
        // 12-character image name becomes its first 8 characters.
        newItem.mImageName = imageName.ToString();
        newItem.mIconName = iconName.ToString();

        // hack for ios - we need to remove the extension that we get back from the native code
        newItem.mImageName = newItem.mImageName.Substring(0, newItem.mImageName.Length - 4);
        newItem.mIconName = newItem.mIconName.Substring(0, newItem.mIconName.Length - 4);
        
        newItem.mItemName = itemName.ToString();
        newItem.mItemDescription = itemDescription.ToString();
        newItem.mPrice = price;
        newItem.mActivationDelay = activationTime;
        newItem.mArmoryMovieName = armoryMovie.ToString();
        newItem.mTrait = trait.ToString();
        newItem.mBayType = bayType;
        // Only exactly 1 maps to true; 0, 2 or any other value gives false.
        newItem.mIsAvailableInLoadOut = isAvailableInLoadOut == 1;

        return newItem;
    }
}
