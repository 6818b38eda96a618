/*
 * Loads the JSON config tables from Resources/Config and looks up their rows. Load parses a whole
 * table into a string-keyed dictionary of T, and Get turns any key into its string form, so
 * numeric ids and enum values index the same tables; a missing row gives default(T). Each reader
 * is a Singleton whose field initializer loads its table the first time its instance is used.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The config tables in Resources/Config: one JSON object each, its rows keyed by id or name.
/// </summary>
public static class ConfigTable
{
    public static Dictionary<string, T> Load<T>(string name)
    {
        return JsonMapper.ToObject<Dictionary<string, T>>(Resources.Load<TextAsset>("Config/" + name).text);
    }

    public static T Get<T>(Dictionary<string, T> rows, object key)
    {
        T row;
        // key.ToString() makes the lookup key: item id 1001 becomes "1001", and
        // VIPConfigType.BigSpeakerSkinCount becomes "BigSpeakerSkinCount". A missing key leaves
        // row at default: null for classes, 0 for ints, false for bools.
        rows.TryGetValue(key.ToString(), out row);
        return row;
    }
}

public class ItemData
{
    public string Name;
    public string Icon;
    public uint SuitID;
    public string kind;

    /// <summary>
    /// Each speaker check compares kind exactly, case included.
    /// </summary>
    public bool isSmallSpeaker { get { return kind == "SmallSpeaker"; } }
    public bool isBigSpeaker { get { return kind == "BigSpeaker"; } }
    public bool isUSpeaker { get { return kind == "USpeaker"; } }
    public bool isLBSpeaker { get { return kind == "LBSpeaker"; } }
    public bool isLSSpeaker { get { return kind == "LSSpeaker"; } }
}

public class ItemReader : Singleton<ItemReader>
{
    /// <summary>
    /// The table is read once, when ItemReader.instance is first created.
    /// </summary>
    readonly Dictionary<string, ItemData> items = ConfigTable.Load<ItemData>("Item");

    public ItemData GetItem(uint itemId)
    {
        return ConfigTable.Get(items, itemId);
    }
}

/// <summary>
/// The goods sold in the store, by item id.
/// </summary>
public class GoodsData
{
}

public class GoodsReader : Singleton<GoodsReader>
{
    readonly Dictionary<string, GoodsData> goods = ConfigTable.Load<GoodsData>("Goods");

    public GoodsData GetItem(uint itemId)
    {
        return ConfigTable.Get(goods, itemId);
    }
}

public enum VIPConfigType { BigSpeakerSkinCount }

public class VIPReader : Singleton<VIPReader>
{
    readonly Dictionary<string, Dictionary<string, int>> levels = ConfigTable.Load<Dictionary<string, int>>("VIP");

    public static int GetVipValue(VIPConfigType type, int vipLevel)
    {
        // The lookup has two levels: the VIP level's text finds the level's row, then the config
        // type's name finds the value; a missing level or entry gives 0.
        Dictionary<string, int> level = ConfigTable.Get(instance.levels, vipLevel);
        return level == null ? 0 : ConfigTable.Get(level, type);
    }
}

public class StringTableReader : Singleton<StringTableReader>
{
    readonly Dictionary<string, string> strings = ConfigTable.Load<string>("StringTable");

    /// <summary>
    /// The text for key, or the key itself when the table lacks it.
    /// </summary>
    public string GetItem(string key)
    {
        // A missing key gives null from Get, so ?? returns the key itself.
        return ConfigTable.Get(strings, key) ?? key;
    }
}

public static class LanguageManager
{
    public static string Get(string key)
    {
        return StringTableReader.instance.GetItem(key);
    }
}

public class GameSkillReader : Singleton<GameSkillReader>
{
    public class TInfo
    {
        public string name;
    }

    readonly Dictionary<string, TInfo> skills = ConfigTable.Load<TInfo>("Skill");

    public TInfo GetItem(int skillId)
    {
        return ConfigTable.Get(skills, skillId);
    }
}

public class ModuleToggleReader : Singleton<ModuleToggleReader>
{
    readonly Dictionary<string, bool> modules = ConfigTable.Load<bool>("ModuleToggle");

    public bool GetItem(string module)
    {
        // A module missing from the table gives false.
        return ConfigTable.Get(modules, module);
    }
}
