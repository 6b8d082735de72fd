using System;
using CalviTor.Patch.Launcher.Scripts;
using UnityEngine;

/// <summary>
/// The scene's settings, and a timer that calls its action every second until it is stopped.
/// </summary>
public class FunnyLauncherData : MonoBehaviour
{
    public string RemoteUrl;
    public bool LaunchAnywayOnError;
    public Dispatcher Dispatcher;
    public string GameExecutableName;
    public string LauncherExecutableName;

    private Action timerAction;
    private float timerDelay;

    public void StartTimer(Action action)
    {
        timerDelay = 1f;
        timerAction = action;
    }

    public void StopTimer()
    {
        timerAction = null;
    }

    private void Update()
    {
        var action = timerAction;
        if (null == action)
        {
            return;
        }
        timerDelay -= Time.deltaTime;
        if (timerDelay <= 0f)
        {
            timerDelay = 1f;
            action();
        }
    }
}
