using System.Collections.Generic;

/// <summary>
/// One bay of a pad during a race: its items, the one selected, and the item and bay states the
/// game last reported.
/// </summary>
public class GamepadBay
{
    public List<GameItem> Items = new List<GameItem>();
    public int CurrentItemIndex;
    public ItemActionState mItemState;
    public BayActionState mBayState;

    /// <summary>
    /// A new item list starts again at its first item.
    /// </summary>
    public void Reset(List<GameItem> items)
    {
        Items = items;
        CurrentItemIndex = 0;
    }
}
