using UnityEngine;

/// <summary>
/// Values kept between runs, saved at once.
/// </summary>
public static class LocalSave
{
    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
