/*
 * Reads the language list once, on the first GetKeys or Get, into a key list that keeps the rows'
 * order and a table by key. Both calls run Load first, so either can come first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The languages offered in the language list (Resources/LanguageTypeConfig), in their order.
/// </summary>
public class LanguageTypeConfig
{
    public string content;
    public int langCode;

    private static List<string> keys;
    private static Dictionary<string, LanguageTypeConfig> table;

    public static List<string> GetKeys()
    {
        Load();
        return keys;
    }

    public static LanguageTypeConfig Get(string key)
    {
        Load();
        LanguageTypeConfig config;
        return table.TryGetValue(key, out config) ? config : null;
    }

    private static void Load()
    {
        if (null != table)
        {
            return;
        }
        // Both collections are set before the file is read, so a missing file still counts as
        // loaded. It is never read again, and GetKeys gives an empty list.
        keys = new List<string>();
        table = new Dictionary<string, LanguageTypeConfig>();
        var asset = Resources.Load<TextAsset>("LanguageTypeConfig");
        var rows = null != asset ? asset.text.arrayListFromJson() : null;
        if (null == rows)
        {
            return;
        }
        foreach (Hashtable row in rows)
        {
            var key = (string)row["key"];
            // A duplicate key is listed twice in keys, while the table keeps only the last row for
            // it.
            keys.Add(key);
            // The langCode cast first unboxes a double, so the number must arrive as one; for
            // example, 2.0 becomes 2.
            table[key] = new LanguageTypeConfig { content = (string)row["content"], langCode = (int)(double)row["langCode"] };
        }
    }
}
