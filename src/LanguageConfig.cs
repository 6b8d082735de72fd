/*
 * Gives the text for a key from a table read, on the first Get, from the Resources JSON of the
 * current language. Reset drops the table, so the next Get reads the file of whatever language is
 * current by then. A missing file, or one that yields no table, leaves an empty table, so every
 * Get gives null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One text of the current language's table (Resources/LanguageConfig_&lt;sign&gt;), read once and kept
/// until Reset.
/// </summary>
public class LanguageConfig
{
    public string content;

    private static Dictionary<string, LanguageConfig> table;

    public static LanguageConfig Get(string key)
    {
        var current = table ?? (table = Load());
        LanguageConfig config;
        return current.TryGetValue(key, out config) ? config : null;
    }

    public static void Reset()
    {
        table = null;
    }

    private static Dictionary<string, LanguageConfig> Load()
    {
        var result = new Dictionary<string, LanguageConfig>();
        var asset = Resources.Load<TextAsset>("LanguageConfig_" + Language.GetLanguageConfigSign(Language.CurrentLanguage));
        var texts = null != asset ? asset.text.hashtableFromJson() : null;
        if (null != texts)
        {
            foreach (DictionaryEntry entry in texts)
            {
                // A value that is not a string still adds the key, but with a null content.
                result[(string)entry.Key] = new LanguageConfig { content = entry.Value as string };
            }
        }
        return result;
    }
}
