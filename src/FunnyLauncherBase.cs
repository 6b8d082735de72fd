/*
 * Ties a scene's FunnyLauncherData to an update. On the engine's Start it reads the data component
 * from the same object, builds the settings (which the subclass may alter), creates the context
 * and wires its progress and step events to the panel, then hands the context to the subclass.
 * StartUpdate runs the subclass hooks and the registered steps as a single run that catches every
 * exception. Each panel helper queues its call on the Dispatcher.
 */
using System;
using System.IO;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.Client.Progresses;
using CalviTor.Patch.Utilities;
using UnityEngine;

/// <summary>
/// Base of the launcher's scenes: makes the settings and the update context, runs the update, and
/// hands each call on the panel to LauncherPanel.Instance through Data.Dispatcher, as the scenes call
/// them from worker threads.
/// </summary>
public abstract class FunnyLauncherBase : MonoBehaviour
{
    /// <summary>
    /// Not assigned in this class; both executable paths combine it with names from Data, so a
    /// subclass must set it before they are read.
    /// </summary>
    protected string setupPath;

    protected FunnyLauncherData Data { get; private set; }
    protected FunnyUpdatingContext Context { get; private set; }
    /// <summary>
    /// No default value here; the three availability checks need a subclass to set it first.
    /// </summary>
    protected FunnyNetworkChecker NetworkChecker { get; set; }

    protected abstract string RemoteServiceUrl { get; }

    protected string GameExecutableExePath
    {
        get { return Path.Combine(setupPath, Data.GameExecutableName); }
    }

    protected string LauncherExecutablePath
    {
        get { return Path.Combine(setupPath, Data.LauncherExecutableName); }
    }

    protected abstract void Initialize(FunnyUpdatingContext context);
    protected abstract void OnStart();
    protected abstract void OnContextInitialize();
    protected abstract void OverrideSettings(FunnyLauncherSettings settings);
    protected abstract void UpdateStarted();
    protected abstract void UpdateDownloadSpeed();
    protected abstract void UpdateCompleted();
    protected abstract void UpdateFailed(Exception e);
    protected abstract void UpdateRestartNeeded();
    protected abstract void StartApp();
    protected abstract bool CanStartApp();

    private void Start()
    {
        // Data has to be read first, as CreateSettings reads Data.RemoteUrl.
        Data = GetComponent<FunnyLauncherData>();
        BaseInitialize(CreateSettings());
        OnStart();
    }

    protected FunnyLauncherSettings CreateSettings()
    {
        var settings = new FunnyLauncherSettings { RemoteUrl = Data.RemoteUrl };
        // Runs after RemoteUrl has been copied, so a subclass can replace that value or add others
        // such as RootPath.
        OverrideSettings(settings);
        return settings;
    }

    protected void BaseInitialize(FunnyLauncherSettings settings)
    {
        var reporter = new ProgressReporter();
        // Every Context.ReportProgress call ends up in OnProgressChanged through this listener.
        reporter.ProgressChanged.AddListener(OnProgressChanged);
        Context = new FunnyUpdatingContext(settings, reporter);
        // Stages that the steps announce through StartStep are passed on to the panel.
        Context.StepStarted += SetLauncherStep;
        Initialize(Context);
    }

    /// <summary>
    /// Runs the update on the calling thread: UpdateStarted, the context's loads, the steps, then
    /// UpdateCompleted, or UpdateFailed with what went wrong.
    /// </summary>
    protected void StartUpdate()
    {
        // The panel is put in its updating state before any work is done. The last two calls undo
        // this whatever the outcome, because the try block catches every exception.
        ToPanel(panel => panel.SetLauncherProgressUpdate(true));
        ToPanel(panel => panel.ShowDownloadSpeed());
        Exception failure = null;
        try
        {
            UpdateStarted();
            // This only creates the RootPath folder; the subclass's OnContextInitialize does the
            // rest of the loading.
            Context.Initialize();
            OnContextInitialize();
            Context.Runner.Run();
        }
        catch (Exception e)
        {
            // An exception from any hook, load or step ends the run, and the steps after it do not
            // run.
            failure = e;
        }
        // Stops the per-second timer on both outcomes, so its action no longer runs after the
        // update.
        Data.StopTimer();
        if (null == failure)
        {
            UpdateCompleted();
        }
        else
        {
            // The failure is logged before the subclass handles it, so it is logged whatever
            // UpdateFailed does.
            Context.Logger.Error(failure, "The update failed.");
            UpdateFailed(failure);
        }
        ToPanel(panel => panel.HideDownloadSpeed());
        ToPanel(panel => panel.SetLauncherProgressUpdate(false));
    }

    protected bool CheckForNetworkAvailability()
    {
        return NetworkChecker.IsNetworkAvailable();
    }

    protected bool CheckForRemoteServiceAvailability()
    {
        return NetworkChecker.IsUrlAvailable(RemoteServiceUrl);
    }

    protected bool CheckForRemoteGameInfoAvailability()
    {
        // Reads the URL from the context's settings, so this works only after Start has built the
        // context.
        return NetworkChecker.IsUrlAvailable(Context.Settings.RemoteGameInfoUrl);
    }

    /// <summary>
    /// Logs the files of the security definition that are now in place.
    /// </summary>
    protected void OnSecurityVersionChange()
    {
        if (null == Context.SecurityDefinition)
        {
            // With no security definition loaded, nothing is logged.
            return;
        }
        foreach (var entry in Context.SecurityDefinition.Entries)
        {
            // Only the entries whose file exists under RootPath are logged; missing ones are
            // skipped silently.
            if (Context.FileSystem.FileExists(Path.Combine(Context.Settings.RootPath, entry.RelativePath)))
            {
                OnFunnyLauncherLog("Installed " + entry.RelativePath);
            }
        }
    }

    private void OnProgressChanged(UpdateProgress progress)
    {
        // The figures are copied here, as the step goes on changing them on its thread.
        var item = progress.CurrentItem;
        var totalItems = progress.TotalItems;
        var bytes = progress.ProcessedBytes;
        var totalBytes = progress.TotalBytes;
        var message = progress.Message;
        ToPanel(panel =>
        {
            panel.SetLauncherStepDetail(item, totalItems);
            // The size text is shown only once a step has set a total. In the check stage the
            // total is 0, so only the item counter and the message change.
            if (totalBytes > 0)
            {
                var sizeText = DownloadSpeedMeter.FormatSize(bytes) + "/" + DownloadSpeedMeter.FormatSize(totalBytes);
                panel.SetSizeProgress(sizeText, bytes, totalBytes);
            }
            panel.ShowLauncherLog(message);
        });
    }

    private void ToPanel(Action<LauncherPanel> call)
    {
        // LauncherPanel.Instance is read inside the queued action, when the dispatcher runs it,
        // not when the call is made.
        Data.Dispatcher.Invoke(() => call(LauncherPanel.Instance));
    }

    protected void SetLauncherStep(LauncherStepType step) { ToPanel(panel => panel.SetLauncherStep(step)); }
    protected void SetLauncherStepList(LauncherStepType[] steps, string[] stepInfos) { ToPanel(panel => panel.SetLauncherStepList(steps, stepInfos)); }
    /// <summary>
    /// Sets the item counter back to 0 of the given total.
    /// </summary>
    protected void SetLauncherStepDetailTotal(int total) { ToPanel(panel => panel.SetLauncherStepDetail(0, total)); }
    protected void SetLauncherProgressType(LauncherPanel.ProgressType type) { ToPanel(panel => panel.SetLauncherProgressType(type)); }
    protected void SetLauncherProgress(float value) { ToPanel(panel => panel.SetProgress(value)); }
    protected void SetProgressPercentage(string percentage) { ToPanel(panel => panel.SetProgressPercentage(percentage)); }
    protected void SetDownloadSpeed(string speed) { ToPanel(panel => panel.SetDownloadSpeed(speed)); }
    protected void ShowLauncherUpdateWarning(bool isShow) { ToPanel(panel => panel.ShowLauncherUpdateWarning(isShow)); }
    protected void OnFunnyLauncherInfo(FunnyLauncherInfoType type, string info) { ToPanel(panel => panel.OnFunnyLauncherInfo(type, info)); }
    protected void OnFunnyLauncherLog(string log) { ToPanel(panel => panel.ShowLauncherLog(log)); }
    protected void ClearLauncherLogInfo() { ToPanel(panel => panel.ClearLauncherLogInfo()); }
    protected void InitLauncherPanel() { ToPanel(panel => panel.InitPanel()); }
    protected void ShowGameVersion(string version) { ToPanel(panel => panel.ShowGameVersion(version)); }
    protected void ShowUpdateBtn(Action onUpdate) { ToPanel(panel => panel.ShowUpdateBtn(onUpdate)); }
    protected void ShowPlayBtn(Action onPlay, Action onRepair) { ToPanel(panel => panel.ShowPlayBtn(onPlay, onRepair)); }
    protected void ShowPauseBtn(Action onPause) { ToPanel(panel => panel.ShowPauseBtn(onPause)); }
    protected void ShowContinueBtn(Action onContinue) { ToPanel(panel => panel.ShowContinueBtn(onContinue)); }
}
