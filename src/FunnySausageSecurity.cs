/*
 * Drives a security/patcher update that starts as soon as the component starts. It uses a chunked
 * downloader and a single patcher update step that writes into a subfolder of the install.
 * Completion sets a flag that Update polls, and completion, a restart request, or a failure with
 * launch-anyway set all lead to StartGameScene. StartGameScene reports the security version change
 * and then loads the next scene through the main-thread dispatcher, at most once.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CalviTor.Patch.Core.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Task = System.Threading.Tasks.Task;

public class FunnySausageSecurity : FunnyLauncherBase
{
    protected override string RemoteServiceUrl => Context.Settings.GetRemoteSecurityIndexUrl();

    [SerializeField] private string UpdaterPath = "";
    
    private FunnyPatcherUpdater _patcherUpdater;
    private bool _alreadyTriggeredGameStart;
    private int SceneToLoad = 2;

    protected override void Initialize(FunnyUpdatingContext context)
    {
        // The downloader is replaced before the updater step is created from the same context.
        context.Downloader = new FunnyChunkedDownloader(context);
        NetworkChecker = new FunnyNetworkChecker();
        // Remote file URLs come from the settings' GetRemoteSecurityFileUrl method, passed as a
        // delegate.
        _patcherUpdater = new FunnyPatcherUpdater(context, Context.Settings.GetRemoteSecurityFileUrl);
        context.RegisterUpdateStep(_patcherUpdater);
        
        context.Runner.PerformedStep += (sender, updater) =>
        {
            if (context.IsDirty(out var filesChanged,out var loadDatas))
            {
                var s = "";
                foreach (var file in filesChanged)
                {
                    s += file + ", ";
                }
                s = s.Substring(0,s.Length - 2);
                context.Logger.Debug($"Context is set to dirty: updater restart required. The files {s} have been replaced.");
                UpdateRestartNeeded();
            }
        };
    }

    protected override void OnStart()
    {
        Task.Run(StartUpdate);
    }

    protected override void OnContextInitialize()
    {
        OnFunnyLauncherLog(Language.Get("CleanWorkspace"));
        Context.CleanTempWorkspace();
        SetLauncherStep(LauncherStepType.GetGameInfo);
        Task.WaitAll(Context.GetGameInfo());
        // The security definition is fetched only after game info has finished loading.
        SetLauncherStep(LauncherStepType.GetSecurityInfo);
        Task.WaitAll(Context.GetSecurityDefinition());
    }

    protected override void OverrideSettings(FunnyLauncherSettings settings)
    {
        var baseFolder = Directory.GetParent(Directory.GetParent(ApplicationInfo.DataPath).FullName).FullName;
        // For example, base /A with UpdaterPath "Updater" gives RootPath /A/Updater, while
        // setupPath stays /A. If UpdaterPath is empty, Path.Combine returns the base folder
        // unchanged.
        var updaterFolder = Path.Combine(baseFolder, UpdaterPath);
        
        settings.RootPath = FilesManager.SanitizePath(updaterFolder);
        setupPath = FilesManager.SanitizePath(baseFolder);
    }

    protected override void UpdateStarted()
    {
        Data.StartTimer(UpdateDownloadSpeed);
    }
    /// <summary>
    /// Unlike the launcher, this version has no paused branch; it only shows the Pause button and
    /// the speed.
    /// </summary>
    protected override void UpdateDownloadSpeed()
    {
        Context.Downloader.DownloadSpeedMeter.Tick();
        
        if (Context.Downloader.DownloadSpeedMeter.DownloadSpeed > 0)
        {
            //Can Resume has Speed
            ShowPauseBtn(() =>
            {
                Context.Downloader.Pause();
            });
            SetDownloadSpeed(Context.Downloader.DownloadSpeedMeter.FormattedDownloadSpeed);
        }
        else
        {
            //Download Started
            SetDownloadSpeed("0B/s");
        }
        
    }

    protected override void UpdateCompleted()
    {
        Data.Dispatcher.Invoke(()=>
        {
            SetLauncherProgress(1.0f);
            SetProgressPercentage("100%");
        });
        // Update reads this flag on the main thread and starts the scene load.
        isUpdateCompleted = true;
    }

    private bool isUpdateCompleted = false;
    protected override void StartApp()
    {
        StartGameScene();
    }

    protected override bool CanStartApp()
    {
        return true;
    }
    
    private void StartGameScene()
    {
        // The guard makes the scene load and the version-change notice happen only once, even
        // though several paths call this method.
        if (_alreadyTriggeredGameStart)
        {
            return;
        }

        _alreadyTriggeredGameStart = true;
        
        OnSecurityVersionChange();

        Data.Dispatcher.Invoke(() =>
        {
            SceneManager.LoadScene(SceneToLoad);
        });
    }

    protected override void UpdateFailed(Exception e)
    {
        if (null != e.InnerException)
        {
            OnFunnyLauncherLog(e.InnerException.StackTrace);
        }
        else
        {
            OnFunnyLauncherLog(e.Message);
        }

        if (Data.LaunchAnywayOnError)
        {
            StartGameScene();
        }
    }

    /// <summary>
    /// Any exception while loading the scene is logged and passed to UpdateFailed.
    /// </summary>
    protected override void UpdateRestartNeeded()
    {
        try
        {
            StartGameScene();
        }
        catch (Exception e)
        {
            Context.Logger.Error(null, $"Unable to start the Launcher at {LauncherExecutablePath}.");
            UpdateFailed(e);
        }
    }

    private void Update()
    {
        // Starts the scene once completion has been flagged, unless another path has already
        // started it.
        if (isUpdateCompleted)
        {
            if (!_alreadyTriggeredGameStart)
            {
                StartGameScene();
            }
        }
    }

    private void OnDisable()
    {
        // Cancels downloads when the component is disabled.
        Context.Downloader.Cancel();
    }
}
