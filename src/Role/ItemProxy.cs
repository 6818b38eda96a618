using System.Collections;
using System.Collections.Generic;
using SDO;
using UnityEngine;

/// <summary>
/// The bag: item counts by item id, from the login reply and the server's item updates.
/// </summary>
public class ItemProxy : Singleton<ItemProxy>
{
    readonly Dictionary<int, int> bag = new Dictionary<int, int>();

    public int GetItemCountByItemID(int itemId)
    {
        int count;
        bag.TryGetValue(itemId, out count);
        return count;
    }

    /// <summary>
    /// Sets the counts the server gives; 0 means gone.
    /// </summary>
    public void SetCounts(List<ItemBase> items)
    {
        foreach (ItemBase item in items)
        {
            bag[item.nItemID] = item.nCount;
        }
    }
}

public class ItemTipsProxy : Singleton<ItemTipsProxy>
{
    /// <summary>
    /// Opens the buy panel for the item.
    /// </summary>
    public void ItemBuyItemPanel(uint itemId)
    {
        ItemData item = ItemReader.instance.GetItem(itemId);
        UIManager.instance.AddPanelStartAsync(UIPath.BuyItemPanel, (GameObject go) =>
        {
            GameUtils.GetComponentInChildrenByName<UILabel>(go, "NameLabel").text = item != null ? item.Name : itemId.ToString();
        });
    }
}

public class LuckyDrawMngProxy : Singleton<LuckyDrawMngProxy>
{
    /// <summary>
    /// Opens the reward panel with the items and waits until it shows them.
    /// </summary>
    public IEnumerator ShowRewardView(List<ItemBase> items)
    {
        bool shown = false;
        UIManager.instance.AddPanelStartAsync(UIPath.RewardPanel, (GameObject go) =>
        {
            List<string> lines = new List<string>();
            foreach (ItemBase item in items)
            {
                ItemData data = ItemReader.instance.GetItem((uint)item.nItemID);
                lines.Add((data != null ? data.Name : item.nItemID.ToString()) + " x" + item.nCount);
            }
            GameUtils.GetComponentInChildrenByName<UILabel>(go, "ItemsLabel").text = string.Join(", ", lines.ToArray());
            shown = true;
        });
        while (!shown)
        {
            yield return null;
        }
    }
}
