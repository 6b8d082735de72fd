/*
 * Drives the game launcher's start screen. It checks the network, the remote game info and the
 * remote build service, then inspects the local install and shows either a Play button or an
 * Update button. Update runs the repairer and updater steps registered on the shared context, with
 * progress shown on the launcher panel. After an update completes, fails with launch-anyway set,
 * or needs a restart, the whole state check runs again on a worker thread. After a server error,
 * Unity's per-frame Update retries the server checks every few seconds until they pass.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Core.Utilities;
using CalviTor.Patch.Launcher.Scripts.Utilities;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

public class FunnySausageLauncher : FunnyLauncherBase
{
    protected override string RemoteServiceUrl => Context.Settings.GetRemoteBuildsIndexUrl();

    private FunnyRepairer _repairer;
    private FunnyUpdater _updater;
    private bool _alreadyTriggeredGameStart;
    private int SceneToLoad = 2;

    protected override void Initialize(FunnyUpdatingContext context)
    {
        // Both steps are registered in this order, so the runner performs the repair step before
        // the update step.
        NetworkChecker = new FunnyNetworkChecker();
        _repairer = new FunnyRepairer(context);
        _updater = new FunnyUpdater(context);

        context.RegisterUpdateStep(_repairer);
        context.RegisterUpdateStep(_updater);

        // After each performed step, a dirty context means files were replaced, so the whole
        // launcher state is checked again.
        context.Runner.PerformedStep += (sender, updater) =>
        {
            if (context.IsDirty(out var filesChanged,out var loadDatas))
            {
                var s = "";
                foreach (var file in filesChanged)
                {
                    s += file + ", ";
                }
                // Drops the trailing ", " left by the loop; for files a and b, "a, b, " becomes
                // "a, b".
                s = s.Substring(0,s.Length - 2);
                context.Logger.Debug($"Context is set to dirty: updater restart required. The files {s} have been replaced.");
                UpdateRestartNeeded();
            }
        };
    }

    protected override void OnStart()
    {
        // Runs on a worker thread because CheckLauncherState blocks on network tasks with
        // Task.WaitAll and would otherwise stall Unity's main thread.
        Task.Run(CheckLauncherState);
    }

    private bool isServerError = false;
    private bool isCheckServer = false;
    private float checkDelay = 1f;
    /// <summary>
    /// Each failed remote check sets isServerError and returns early; the Update loop then polls
    /// until the servers answer. Every local check that fails offers an Update button, and only
    /// when all checks pass is the Play button shown.
    /// </summary>
    private void CheckLauncherState()
    {
        SetLauncherStep(LauncherStepType.CheckNetwork);
        if (!CheckForNetworkAvailability())
        {
            OnFunnyLauncherInfo(FunnyLauncherInfoType.NetworkError, "");
            isServerError = true;
            return;
        }

        // On the first pass the context has no builds index yet, so it is initialized and both
        // remote indexes are fetched synchronously. Later passes only confirm that the remote game
        // info is still reachable.
        if (Context.BuildsIndex == null)
        {
            Context.Initialize();
            SetLauncherStep(LauncherStepType.CheckLocalVersion);
            Context.CheckLocalVersion();

            SetLauncherStep(LauncherStepType.GetGameInfo);
            Task.WaitAll(Context.GetGameInfo());
            SetLauncherStep(LauncherStepType.CheckRemoteVersion);
            Task.WaitAll(Context.GetBuildsIndex());
        }
        else
        {
            SetLauncherStep(LauncherStepType.GetGameInfo);
            if (!CheckForRemoteGameInfoAvailability())
            {
                OnFunnyLauncherInfo(FunnyLauncherInfoType.ServiceError, Context.Settings.RemoteGameInfoUrl);
                isServerError = true;
                return;
            }
        }

        SetLauncherStep(LauncherStepType.CheckRemoteService);
        if (!CheckForRemoteServiceAvailability())
        {
            OnFunnyLauncherInfo(FunnyLauncherInfoType.ServiceError, Context.Settings.RemoteUrl);
            isServerError = true;
            return;
        }

        // Clearing the flag stops the retry polling in Update.
        isServerError = false;
        InitLauncherPanel();

        SetLauncherStep(LauncherStepType.CheckLocalFile);
        // SaveDownloadState(1) in these callbacks marks a download as unfinished before repair
        // starts. If the launcher closes mid-update, IsUnFinishDownload still reports it on the
        // next run.
        if (!Context.LocalVersionExists())
        {
            //Game File Not Found.
            ShowGameVersion("0");
            ShowUpdateBtn(() =>
            {
                SaveDownloadState(1);
                RepairAndUpdateTask();
            });
            return;
        }

        // The local version log exists but could not be read, so "1" is displayed instead.
        var localLastVersion = Context.GetLocalVersion();
        if (null == localLastVersion)
        {
            //Read local version log failed, correct it.
            ShowGameVersion("1");
            ShowUpdateBtn(() =>
            {
                SaveDownloadState(1);
                RepairAndUpdateTask();
            });
            return;
        }
        
        ShowGameVersion(localLastVersion.ToString());
        //Game File exists, check if executable exists.
        if (!Context.FileSystem.FileExists(GameExecutableExePath))
        {
            //Executable missing, recreate.
            ShowUpdateBtn(() =>
            {
                SaveDownloadState(1);
                RepairAndUpdateTask();
            });
            return;
        }
        
        // A local version that is absent from the remote builds index is treated as needing
        // repair.
        if (!Context.BuildsIndex.Contains(localLastVersion))
        {
            //Local version not found, to repair
            ShowUpdateBtn(() =>
            {
                SaveDownloadState(1);
                RepairAndUpdateTask();
            });
            return;
        }
        
        // The local version is older than the version named in the remote game info.
        if (localLastVersion.IsLower(Context.Settings.GameInfoVersion))
        {
            //local version check failed, to repair.
            ShowUpdateBtn(() =>
            {
                SaveDownloadState(1);
                RepairAndUpdateTask();
            });
            return;
        }

        // The state is already above zero here, so the callback skips saving it again.
        if (IsUnFinishDownload())
        {          
            ShowUpdateBtn(() =>
            {
                RepairAndUpdateTask();
            });
            return;
        }

        // The second callback lets the user run a repair even when the install is current.
        ShowPlayBtn(() =>
         {
             StartGame();
         }, () =>
         {
             RepairAndUpdateTask();
         });
    }

    void SaveDownloadState(int saveValue)
    {
        if (null != FunnyLauncherInfo.Instance)
        {
            FunnyLauncherInfo.Instance.TrySaveGameDownloadState(saveValue);
        }
    }

    /// <summary>
    /// Without a FunnyLauncherInfo instance this returns false, so an interrupted download is not
    /// detected.
    /// </summary>
    bool IsUnFinishDownload()
    {
        return null != FunnyLauncherInfo.Instance && FunnyLauncherInfo.Instance.GameDownloadState > 0;
    }
    
    void RepairAndUpdateTask()
    {
        SetLauncherProgressType(LauncherPanel.ProgressType.DownloadSize);
        SetLauncherStepDetailTotal(0);
        ClearLauncherLogInfo();
        ShowLauncherUpdateWarning(false);
        // stepTypes and stepNames are parallel arrays of nine entries each, paired by index in
        // SetLauncherStepList. Both must stay aligned when a step is added or moved.
        LauncherStepType[] stepTypes = new LauncherStepType[]
        {
            LauncherStepType.CheckNetwork,
            LauncherStepType.CheckLocalVersion,
            LauncherStepType.CheckRemoteVersion,
            LauncherStepType.CheckUpdateFile,
            LauncherStepType.CheckPatches,
            LauncherStepType.GameRepairer,
            LauncherStepType.GameRepairerDownload,
            LauncherStepType.GameUpdaterDownload,
            LauncherStepType.GameUpdaterInstall,
        };
		
        string[] stepNames = new string[]
        {
            Language.Get("CheckNetwork"),
            //检查{0}本地版本
            string.Format(Language.Get("CheckLocalVersion"),Language.Get("SausageGame")),
            //检查{0}远端版本
            string.Format(Language.Get("CheckRemoteVersion"),Language.Get("SausageGame")),
            //检查{0}更新文件
            string.Format(Language.Get("CheckUpdateFile"),Language.Get("SausageGame")),
            //检查{0}补丁信息
            string.Format(Language.Get("CheckPatches"),Language.Get("SausageGame")),
            //检查{0}本地文件
            string.Format(Language.Get("CheckLocalFile"),Language.Get("SausageGame")),
            Language.Get("RepairFile"),
            Language.Get("DownloadFile"),
            Language.Get("Installation"),
        };
        SetLauncherStepList(stepTypes,stepNames);
        Task.Run(RepairAndUpdate);
    }

    void RepairAndUpdate()
    {
        // Settings are rebuilt before each update run, so RootPath from OverrideSettings is
        // applied again.
        BaseInitialize(CreateSettings());
        StartUpdate();
    }

    /// <summary>
    /// Each stage waits for the previous one, while tasks inside a single WaitAll run concurrently.
    /// The patch shortest path is computed last, after the indexes, local files and build
    /// definition have loaded.
    /// </summary>
    protected override void OnContextInitialize()
    {
        SetLauncherStep(LauncherStepType.CheckLocalVersion);
        Context.CheckLocalVersion();
        OnFunnyLauncherLog(Language.Get("CleanWorkspace"));
        Context.CleanTempWorkspace();
        SetLauncherStep(LauncherStepType.GetGameInfo);
        Task.WaitAll(Context.GetGameInfo());
        SetLauncherStep(LauncherStepType.CheckRemoteVersion);
        Task.WaitAll(Context.GetBuildsIndex(), Context.GetPatchesIndex());
        SetLauncherStep(LauncherStepType.CheckUpdateFile);
        Task.WaitAll(Context.GetLocalFiles(), Context.GetBuildDefinition());
        SetLauncherStep(LauncherStepType.CheckPatches);
        Task.WaitAll(Context.GetPatchesShortestPath());
    }

    protected override void OverrideSettings(FunnyLauncherSettings settings)
    {
        // Takes the grandparent of the data folder. For example, a data path of /A/B/Launcher_Data
        // gives /A, which becomes both the root and the setup path.
        var baseFolder = Directory.GetParent(Directory.GetParent(ApplicationInfo.DataPath).FullName).FullName;
        
        setupPath = settings.RootPath = FilesManager.SanitizePath(baseFolder);
    }

    protected override void UpdateStarted()
    {
        // The timer calls UpdateDownloadSpeed repeatedly for as long as the update runs.
        Data.StartTimer(UpdateDownloadSpeed);
    }

    /// <summary>
    /// Each tick advances the speed meter, then swaps between a Continue button while paused and a
    /// Pause button once bytes are flowing. Before any speed is measured it shows 0B/s.
    /// </summary>
    protected override void UpdateDownloadSpeed()
    {
        Context.Downloader.DownloadSpeedMeter.Tick();
        if (Context.Downloader.IsPaused)
        {
            //Can Now continue, Downloader Suspend
            ShowContinueBtn(() =>
            {
                Context.Downloader.Resume();
            });
        }
        else
        {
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
    }

    protected override void UpdateCompleted()
    {
        OnFunnyLauncherLog(Language.Get("UpdateProcessCompleted"));
        // Resetting the state to 0 makes IsUnFinishDownload false on the next check.
        SaveDownloadState(0);
        // UI updates and MonoBehaviour.Invoke must run on Unity's main thread, so both go through
        // the dispatcher.
        Data.Dispatcher.Invoke(()=>
        {
            SetLauncherProgress(1.0f);
            SetProgressPercentage("100%");
        });
        
        Data.Dispatcher.Invoke(()=>
        {
            // After 1.5 seconds StartApp re-runs the state check, which now reaches the Play
            // button.
            Invoke(nameof(StartApp),1.5f);
        });
        
    }

    protected override void UpdateFailed(Exception e)
    {
        // When there is an inner exception, its stack trace is logged; otherwise only the outer
        // message is logged.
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
            Task.Run(CheckLauncherState);
        }
    }

    protected override void UpdateRestartNeeded()
    {
        Task.Run(CheckLauncherState);
    }

    protected override void StartApp()
    {
        Task.Run(CheckLauncherState);
    }

    protected override bool CanStartApp()
    {
        return true;
    }

    private void StartGame()
    {
        // The guard ensures repeated clicks start only one game process before the launcher quits.
        if (_alreadyTriggeredGameStart)
        {
            return;
        }

        _alreadyTriggeredGameStart = true;
        
        ApplicationStarter.StartApplication(GameExecutableExePath, "");
        Application.Quit();
    }

    private void OnDestroy()
    {
        // Cancels any active download when the launcher object is destroyed.
        Context.Downloader.Cancel();
    }

    private void Update()
    {
        // isCheckServer keeps retries from overlapping. checkDelay starts at 1, so the first retry
        // comes about one second after an error, and later retries come every 5 seconds.
        if (isServerError && !isCheckServer)
        {
            checkDelay -= Time.deltaTime;
            if (checkDelay < 0)
            {
                checkDelay = 5;
                Task.Run(UpdateCheckServer);
            }
        }
    }

    /// <summary>
    /// Runs on a worker thread. If network, service and game info are all reachable, it
    /// reinitializes and re-runs the full state check. A check that fails again sets isServerError,
    /// so polling continues. The busy flag is cleared only after the nested check finishes.
    /// </summary>
    void UpdateCheckServer()
    {
        isCheckServer = true;
        if (CheckForNetworkAvailability() && CheckForRemoteServiceAvailability() && CheckForRemoteGameInfoAvailability())
        {
            BaseInitialize(CreateSettings());
            CheckLauncherState();
        }
        isCheckServer = false;
    }
}
