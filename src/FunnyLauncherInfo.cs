using System;
using System.Collections.Generic;

/// <summary>
/// Launcher state that outlives the panel: the log lines, the current step list and the saved state
/// of the game download (above 0 while a download is unfinished).
/// </summary>
public class FunnyLauncherInfo
{
    public static readonly FunnyLauncherInfo Instance = new FunnyLauncherInfo();

    private const string GameDownloadStateKey = "FunnyLauncher_GameDownloadState";

    private readonly List<string> launcherLogs = new List<string>();
    private LauncherStepType[] steps = new LauncherStepType[0];
    private string[] stepInfos = new string[0];
    private int stepIndex = -1;

    public int GameDownloadState
    {
        get { return LocalSave.GetInt(GameDownloadStateKey, 0); }
    }

    public void TrySaveGameDownloadState(int state)
    {
        if (GameDownloadState != state)
        {
            LocalSave.SetInt(GameDownloadStateKey, state);
        }
    }

    public void AddLauncherLogInfo(string info)
    {
        launcherLogs.Add(info);
    }

    public int GetLauncherLogInfoCount()
    {
        return launcherLogs.Count;
    }

    public string GetLauncherLogInfo(int index)
    {
        return launcherLogs[index];
    }

    public void ClearLauncherLogInfo()
    {
        launcherLogs.Clear();
    }

    public void SetLauncherStepList(LauncherStepType[] stepTypes, string[] infos)
    {
        steps = stepTypes;
        stepInfos = infos;
        stepIndex = -1;
    }

    /// <summary>
    /// True when the step is in the list and is not the current one; it then becomes current.
    /// </summary>
    public bool SetLauncherStep(LauncherStepType step)
    {
        var index = Array.IndexOf(steps, step);
        if (index < 0 || index == stepIndex)
        {
            return false;
        }
        stepIndex = index;
        return true;
    }

    public string GetLauncherStepCountString()
    {
        return string.Format("{0}/{1}", stepIndex + 1, steps.Length);
    }

    public string GetLauncherStepInfo()
    {
        return stepInfos[stepIndex];
    }
}
