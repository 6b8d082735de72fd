/*
 * Holds the current UI language as a static value, loaded lazily from LocalSave and saved back
 * whenever it changes. Get looks up localized text by key in LanguageConfig, and subscribers to
 * onLanguageChangeEvent are notified on each real change.
 */
using System;
using UnityEngine;

public class Language
{
    private static LanguageType currentLanguage = LanguageType.NONE;
    private static string saveLanguageKey => "SausageMan_LanguageType";
    public static LanguageType CurrentLanguage
    {
        get
        {
            // NONE marks "not loaded yet", so the first read falls back to the stored value, with
            // 0 as the default.
            if (currentLanguage == LanguageType.NONE)
            {
                currentLanguage = (LanguageType)LocalSave.GetInt(saveLanguageKey, 0);
            }

            return currentLanguage;
        }
        set
        {
            // Setting the same language again neither saves nor raises events.
            if (currentLanguage != value)
            {
                currentLanguage = value;
                LocalSave.SetInt(saveLanguageKey, (int) currentLanguage);

                onLanguageChangeEvent?.Invoke();
                onLanguageChange?.Invoke();
            }
        }
    }

    /// <summary>
    /// 语言改变事件
    /// </summary>
    public static event Action onLanguageChangeEvent;


    private static Action onLanguageChange;

    /// <summary>
    /// 根据Key寻找当前语言的文本内容
    /// </summary>
    /// <param name="key">键</param>
    /// <returns></returns>
    public static string Get(string key)
    {
        // A null or empty key and a key with no config entry both return an empty string.
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        var config = LanguageConfig.Get(key);
        if (config != null)
        {
            return config.content;
        }
        else
        {
            return string.Empty;
        }

    }

    /// <summary>
    /// 根据 语言标识 设置语言
    /// 0 改变成功
    /// 1 已经是当前语言
    /// </summary>
    /// <param name="to">目标语言类型</param>
    /// <param name="error">错误信息</param>
    /// <returns>改变是否成功</returns>
    public static bool ChangeLanguage(LanguageType to, out int error)
    {
        if (CurrentLanguage == to)
        {
            error = 1;
            return false;
        }
        else
        {
            error = 0;
            // The config is reset before the setter raises change events, so listeners calling Get
            // read from the reset config.
            LanguageConfig.Reset();

            CurrentLanguage = to;             //修改全局粒度的语言设置
            return true;
        }
    }

    public static void SetDeviceLanguage(LanguageType languageType, Action onChange)
    {
        // Both arguments are ignored, the language is set to CH, and onChange is never invoked.
        CurrentLanguage = LanguageType.CH;
    }


    public static string GetLanguageConfigSign(LanguageType type)
    {
        // MN shares the TW config sign; every other type uses its own enum name.
        if (type == LanguageType.MN)
        {
            return LanguageType.TW.ToString();
        }
        else
        {
            return type.ToString();
        }
    }

}
