using UnityEngine;

/// <summary>
/// Engine values read once on the main thread and kept, so that worker threads can read them.
/// </summary>
public static class ApplicationInfo
{
    private static string dataPath;

    public static string DataPath
    {
        get { return dataPath ?? (dataPath = Application.dataPath); }
    }
}
