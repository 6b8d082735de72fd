/*
 * Drives the launcher screen. Other code reports steps, progress, download sizes, logs and errors
 * through the public setters, which mostly store a value and raise a change flag; Update applies
 * these to the UI on the next frame. Button layout goes through a requested ShowBtnType, which
 * UpdateShowBtn applies once and then clears, while play, update, pause, continue and repair
 * clicks invoke the actions stored by the Show*Btn methods. Log lines are shortened, queued, and
 * then handed to FunnyLauncherInfo, which the EnhancedScroller delegate methods read to build
 * rows. A language panel builds its items on first open and applies the chosen language only when
 * it is confirmed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;

public class LauncherPanel : MonoBehaviour, IEnhancedScrollerDelegate{

    /// <summary>
    /// Awake sets this to the most recently awakened panel, and nothing here clears it.
    /// </summary>
    public static LauncherPanel Instance;

    [SerializeField] private Image logoGo;
    [SerializeField] private Sprite logoSprite;
    [SerializeField] private Sprite logoSpriteGlobal;
    [SerializeField] private GameObject repairBtnGo;
    [SerializeField] private GameObject downInfoGo;
    [SerializeField] private GameObject pauseBtnGo;
    [SerializeField] private GameObject continueBtnGo;
    [SerializeField] private GameObject runningTipGo;
    [SerializeField] private Slider progressBar;
    [SerializeField] private Text stepCountText;
    [SerializeField] private Text stepInfoText;
    [SerializeField] private Text stepDetailText;
    [SerializeField] private Text progressPercentageText;
    [SerializeField] private Text sizeProgressText;
    [SerializeField] private Text speedValueText;
    [SerializeField] private GameObject downBtnGo;
    [SerializeField] private GameObject playBtnGo;
    [SerializeField] private GameObject updateBtnGo;
    [SerializeField] private Text deviceIdText;
    [SerializeField] private Text versionText;
    [SerializeField] private GameObject languageBtnGo;
    [SerializeField] private GameObject languageInfoGo;
    [SerializeField] private Button closeLanguageBtn;
    [SerializeField] private Transform languageItemRoot;
    [SerializeField] private GameObject languageItemGo;
    [SerializeField] private Button changeLanguageBtn;
    [SerializeField] private Button logBtn;
    [SerializeField] private GameObject logInfoGo;
    [SerializeField] private EnhancedScroller logScrollRect;
    [SerializeField] private EnhancedScrollerCellView logTextPrefab;
    [SerializeField] private Scrollbar logScrollBar;

    /// <summary>
    /// Extra detail appended to network or service error text; SetLauncherStepInfo sets it to null
    /// whenever the step info changes.
    /// </summary>
    private string launcherInfo = "";
    private FunnyLauncherInfoType launcherInfoType = FunnyLauncherInfoType.None;
    private string deviceId = "";
    /// <summary>
    /// Maps each input string to its lowercase hex MD5, filled by GetMD5; entries are never
    /// removed.
    /// </summary>
    private Dictionary<string, string> mD5ContentDic = new Dictionary<string, string>(16);
    private LanguageItem[] languageItems;
    /// <summary>
    /// Desired visibility of the download info area; Update swaps it with the download button
    /// whenever this differs from the object's actual state.
    /// </summary>
    private bool isShowDownInfo = false;
    private bool isShowDownloadSpeed = false;
    /// <summary>
    /// Last raw log passed to ShowLauncherLog, kept so that an immediate repeat can be dropped.
    /// </summary>
    private string lastLog;
    /// <summary>
    /// Shortened log lines waiting for Update to forward them to the scroller.
    /// </summary>
    private List<string> logList = new List<string>();
    /// <summary>
    /// Scratch values that ShowLauncherLog overwrites on every call.
    /// </summary>
    private string[] logStarts;
    private string[] logEnds;
    private string showLog;
    private bool isUpdateTipText = false;

    private System.Action onRepairCall;
    private System.Action onPlayCall;
    private System.Action onUpdateCall;
    private System.Action onPauseCall;
    private System.Action onContinueCall;
    /// <summary>
    /// Pending button layout request, where None means there is nothing to apply; UpdateShowBtn
    /// applies it and resets it to None.
    /// </summary>
    private ShowBtnType showBtnType = ShowBtnType.None;
    private bool changeGameVersion = false;
    private string curVersion;

    private bool initLanguageInfo = false;
    /// <summary>
    /// Language picked in the panel but not yet applied; only OnChangeLanguageBtn applies it.
    /// </summary>
    private LanguageType changeLanguage;

    private bool isShowLogBottom = false;
    /// <summary>
    /// Countdown in seconds; once it falls below zero, Update snaps the log scrollbar to 0.
    /// </summary>
    private float showLogBottomTime = 0f;

    /// <summary>
    /// Each is*Change flag pairs with a show* value: a setter writes the value and raises the flag,
    /// and Update copies the value to its Text and lowers the flag.
    /// </summary>
    private bool isStepChange = false;
    private string showStepCount;

    private string showStepInfo;
    private bool isStepInfoChange = false;

    private bool isStepDetailChange = false;
    private string showStepDetail;

    private bool isShowProgressChange = false;
    private float showProgressValue;
    private string showProgressPercentage;
    /// <summary>
    /// When false, neither detail counts nor download sizes move the bar, though the detail and
    /// size texts still update.
    /// </summary>
    private bool isUpdateProgress = false;
    private bool showUpdateWarning = false;
    /// <summary>
    /// Chooses what drives the bar: detail counts through SetLauncherStepDetail, or byte sizes
    /// through SetSizeProgress.
    /// </summary>
    private ProgressType showProgressType = ProgressType.StepDetailCount;

    public enum ProgressType {
        StepDetailCount,
        DownloadSize,
    }

    enum ShowBtnType {
        None,
        PlayBtn,
        UpdateBtn,
        PauseBtn,
        ContinueBtn,
        RunningTip,
    }

    /// <summary>
    /// Wires each assigned button to its handler and fills in the device id and app version. The
    /// panel starts with download info shown and no pending button layout.
    /// </summary>
    private void Awake() {
        Instance = this;

        if (null != logoGo) {
            logoGo.sprite = logoSprite;
            logoGo.SetNativeSize();
        }

        Button btn;
        if (null != playBtnGo) {
            btn = playBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnPlayBtn);
            }
        }
        if (null != updateBtnGo) {
            btn = updateBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnUpdateBtn);
            }
        }
        if (null != pauseBtnGo) {
            btn = pauseBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnPauseBtn);
            }
        }
        if (null != continueBtnGo) {
            btn = continueBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnContinueBtn);
            }
        }
        if (null != repairBtnGo) {
            btn = repairBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnRepairBtn);
            }
        }
        if (null != deviceIdText) {
            InitDeviceId();
            deviceIdText.text = deviceId;
        }
        if (null != versionText) {
            versionText.text = Application.version;
        }
        if (null != languageBtnGo) {
            btn = languageBtnGo.GetComponent<Button>();
            if (null != btn) {
                btn.onClick.AddListener(OnLanguageBtn);
            }
        }
        if (null != closeLanguageBtn) {
            closeLanguageBtn.onClick.AddListener(OnCloseLanguageBtn);
        }
        if (null != changeLanguageBtn) {
            changeLanguageBtn.onClick.AddListener(OnChangeLanguageBtn);
        }
        if (null != logBtn) {
            logBtn.onClick.AddListener(SwitchLogInfo);

            // The scroller is set up and given this delegate only when a log button is assigned;
            // the delegate methods near the end supply its rows.
            logScrollRect.Init();
            logScrollRect.Delegate = this;
        }

        isShowDownInfo = true;

        showBtnType = ShowBtnType.None;
    }

    /// <summary>
    /// Clears the stored error kind and detail, so UpdateTipText writes nothing until
    /// OnFunnyLauncherInfo reports again.
    /// </summary>
    public void InitPanel() {
        launcherInfoType = FunnyLauncherInfoType.None;
        launcherInfo = "";
    }

    /// <summary>
    /// Runs a hidden cmd.exe, sends a wmic query for the product UUID and then exit, and reads the
    /// output. After the line starting with UUID, it discards one line and takes the next, trimmed.
    /// If an exception is thrown, the id text turns red and the uuid stays empty.
    /// </summary>
    private void InitDeviceId() {

        string uuid = string.Empty;
        try {
            var p = new Process {
                StartInfo =
                {
                    CreateNoWindow = true,
                    FileName = @"cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            p.Start();
            p.StandardInput.WriteLine("wmic csproduct get 'UUID'");
            p.StandardInput.WriteLine("exit");
            // The first output line is read and dropped before the scan begins.
            string line = p.StandardOutput.ReadLine();
            while (!p.StandardOutput.EndOfStream) {
                line = p.StandardOutput.ReadLine();
                if (line.Length > 4 && line.Substring(0, 4).Equals("UUID")) {
                    p.StandardOutput.ReadLine();
                    uuid = p.StandardOutput.ReadLine().Trim();
                    break;
                }
            }
            p.Close();
        } catch {
            if (null != deviceIdText) {
                deviceIdText.color = Color.red;
            }
        }
        
        // An empty uuid, whether from an error or no match, makes GetMD5 return an empty string,
        // so the shown id is blank.
        deviceId = GetMD5(uuid);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes into 32 lowercase hex characters and caches the result per input.
    /// Null or empty input returns an empty string. If hashing throws, the exception message is
    /// returned in place of a hash and is not cached.
    /// </summary>
    public string GetMD5(string content) {
        if (string.IsNullOrEmpty(content)) {
            return "";
        }
        string md5;
        try {
            if (!mD5ContentDic.TryGetValue(content, out md5))
            {
                StringBuilder sb = new StringBuilder();
                byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(content));
                for (int i = 0; i < hash.Length; i++) {
                    // The x2 format writes each byte as two lowercase hex digits; for example,
                    // byte 10 becomes 0a.
                    sb.Append(hash[i].ToString("x2"));
                }
                md5 = sb.ToString();
                mD5ContentDic.Add(content, md5);
            }
        } catch (System.Exception e) {
            return e.Message;
        }
        return md5;
    }

    /// <summary>
    /// Applies pending changes once per frame in this order: step texts, progress, queued logs,
    /// error tip, version suffix, download info area, button layout, delayed log scroll, and speed
    /// visibility.
    /// </summary>
    private void Update() {
        if (isStepChange) {
            if (null != stepCountText) {
                stepCountText.text = showStepCount;
            }
            isStepChange = false;
        }
        if (isStepInfoChange) {
            if (null != stepInfoText) {
                stepInfoText.text = showStepInfo;
            }
            isStepInfoChange = false;
        }
        if (isStepDetailChange) {
            if (null != stepDetailText) {
                stepDetailText.text = showStepDetail;
            }
            isStepDetailChange = false;
        }
        if (isShowProgressChange) {
            SetProgress(showProgressValue);
            SetProgressPercentage(showProgressPercentage);
            isShowProgressChange = false;
        }

        // Queued logs are forwarded only while a log panel object is assigned, but the queue is
        // cleared either way, so logs that arrive without one are dropped.
        if (logList.Count > 0) {
            if (null != logInfoGo) {
                for (int i = 0; i < logList.Count; i++) {
                    AddLogInfo(logList[i]);
                }
            }
            logList.Clear();
        }

        if (isUpdateTipText) {
            UpdateTipText();
            isUpdateTipText = false;
        }

        // Shows the hashed id and the game version joined by a hyphen.
        if (changeGameVersion && null != deviceIdText) {
            deviceIdText.text = deviceId + "-" + curVersion;
            changeGameVersion = false;
        }

        if (null != downInfoGo && isShowDownInfo != downInfoGo.activeSelf) {
            ShowDownInfoGo(isShowDownInfo);
        }

        if (showBtnType != ShowBtnType.None) {
            UpdateShowBtn();
        }

        // Counts down the delay set by ShowLogBottom and snaps the scrollbar once, but only if the
        // log panel is open at that moment.
        if (isShowLogBottom) {
            showLogBottomTime -= Time.deltaTime;
            if (showLogBottomTime < 0f) {
                if (logInfoGo.activeSelf) {
                    logScrollBar.value = 0f;
                }
                isShowLogBottom = false;
            }
        }

        // The speed and size texts share one flag and must both be assigned. On the frame they
        // turn on, the update warning replaces the step info if it is enabled.
        if (isShowDownloadSpeed != speedValueText.gameObject.activeSelf) {
            if (isShowDownloadSpeed && showUpdateWarning) {
                SetLauncherStepInfo(Language.Get("LauncherUpdateWarning"));
            }
            speedValueText.gameObject.SetActive(isShowDownloadSpeed);
            sizeProgressText.gameObject.SetActive(isShowDownloadSpeed);
        }
    }

    /// <summary>
    /// Download info and the download button are shown exclusively; downBtnGo must be assigned
    /// whenever downInfoGo is.
    /// </summary>
    private void ShowDownInfoGo(bool isShow) {
        if (isShow) {
            downInfoGo.SetActive(true);
            downBtnGo.SetActive(false);
        } else {
            downInfoGo.SetActive(false);
            downBtnGo.SetActive(true);
        }
    }

    public void SetProgress(float value) {
        progressBar.value = value;
    }

    public void SetProgressPercentage(string percentage) {
        progressPercentageText.text = percentage;
    }

    /// <summary>
    /// The size text updates at once; the bar moves only when progress updates are on and the type
    /// is DownloadSize. For example, 30 of 120 gives 0.25 and 25%. A curSize of 0 or less gives 0,
    /// and a curSize at or above the total gives 1, so a total of 0 never reaches the division.
    /// </summary>
    public void SetSizeProgress(string sizeText, long curSize, long totalSize) {
        sizeProgressText.text = sizeText;

        if (isUpdateProgress && showProgressType == ProgressType.DownloadSize) {
            if (curSize <= 0) {
                showProgressValue = 0;
            } else if (curSize >= totalSize) {
                showProgressValue = 1f;
            } else {
                showProgressValue = (float)curSize / totalSize;
            }
            // The cast truncates, so 0.999 shows as 99%.
            showProgressPercentage = string.Format("{0}%", (int)(showProgressValue * 100));

            isShowProgressChange = true;
        }
    }

    /// <summary>
    /// Empty strings are ignored. While the speed text is hidden, a new speed also asks Update to
    /// redraw the error tip.
    /// </summary>
    public void SetDownloadSpeed(string speed) {
        if (!string.IsNullOrEmpty(speed)) {
            speedValueText.text = speed;
            if (!speedValueText.gameObject.activeSelf) {
                isUpdateTipText = true;
            }
        }
    }

    public void ShowDownloadSpeed() {
        isShowDownloadSpeed = true;
    }

    public void HideDownloadSpeed() {
        isShowDownloadSpeed = false;
    }

    /// <summary>
    /// Records the kind and detail; the next Update rewrites the step text, but only for network or
    /// service errors.
    /// </summary>
    public void OnFunnyLauncherInfo(FunnyLauncherInfoType type, string info) {
        launcherInfoType = type;
        launcherInfo = info;
        isUpdateTipText = true;
    }

    /// <summary>
    /// Skips empty logs and exact repeats of the previous one. A log containing '/' is cut to its
    /// first space-separated word plus the text after the last '/'; for example, 'Load
    /// a/b/file.txt' becomes 'Load file.txt'.
    /// </summary>
    public void ShowLauncherLog(string log) {
        if (string.IsNullOrEmpty(log) || (!string.IsNullOrEmpty(lastLog) && lastLog.Equals(log))) {
            return;
        }
        lastLog = log;

        logEnds = log.Split('/');
        if (logEnds.Length > 1) {
            logStarts = log.Split(' ');
            showLog = logStarts[0] + " " + logEnds[logEnds.Length - 1];
        } else {
            showLog = log;
        }
        logList.Add(showLog);
    }

    /// <summary>
    /// Returns the base text, followed by ' : ' and launcherInfo when that is non-empty.
    /// </summary>
    private string GetStageError(string errorInfo) {
        if (string.IsNullOrEmpty(launcherInfo)) {
            return errorInfo;
        }
        return errorInfo + " : " + launcherInfo;
    }

    /// <summary>
    /// Writes stepInfoText directly without touching showStepInfo, so the next SetLauncherStepInfo
    /// with different text replaces it. Other info types leave the text unchanged.
    /// </summary>
    private void UpdateTipText() {
        if (launcherInfoType == FunnyLauncherInfoType.NetworkError) {
            stepInfoText.text = GetStageError(Language.Get("NotAvailableNetwork"));
        } else if (launcherInfoType == FunnyLauncherInfoType.ServiceError) {
            stepInfoText.text = GetStageError(Language.Get("NotAvailableServers"));
        }
    }

    /// <summary>
    /// Switches to download info and the running tip before invoking the repair action stored by
    /// ShowPlayBtn.
    /// </summary>
    private void OnRepairBtn() {
        isShowDownInfo = true;
        ShowRunningTip();
        onRepairCall?.Invoke();
    }

    /// <summary>
    /// Requests the play layout; UpdateShowBtn also shows the repair button, fills the bar and sets
    /// the ready text.
    /// </summary>
    public void ShowPlayBtn(System.Action onPlay, System.Action onRepair) {
        isShowDownInfo = false;

        showBtnType = ShowBtnType.PlayBtn;

        onPlayCall = onPlay;
        onRepairCall = onRepair;
    }

    private void OnPlayBtn() {
        onPlayCall?.Invoke();
    }

    public void ShowUpdateBtn(System.Action onUpdate) {
        isShowDownInfo = false;

        showBtnType = ShowBtnType.UpdateBtn;
        
        onUpdateCall = onUpdate;
    }

    private void OnUpdateBtn() {
        isShowDownInfo = true;
        ShowRunningTip();
        onUpdateCall?.Invoke();
    }

    /// <summary>
    /// Pause and continue requests leave the download info visibility unchanged.
    /// </summary>
    public void ShowPauseBtn(System.Action onPause) {
        showBtnType = ShowBtnType.PauseBtn;

        onPauseCall = onPause;
    }

    /// <summary>
    /// Swaps pause for continue right away rather than through showBtnType, and hides the speed
    /// readout.
    /// </summary>
    private void OnPauseBtn() {
        onPauseCall?.Invoke();
        continueBtnGo.SetActive(true);
        pauseBtnGo.SetActive(false);
        HideDownloadSpeed();
    }

    public void ShowContinueBtn(System.Action onContinue) {
        showBtnType = ShowBtnType.ContinueBtn;

        onContinueCall = onContinue;
    }

    /// <summary>
    /// Mirrors OnPauseBtn: it shows pause again and turns the speed readout back on.
    /// </summary>
    private void OnContinueBtn() {
        onContinueCall?.Invoke();
        continueBtnGo.SetActive(false);
        pauseBtnGo.SetActive(true);
        ShowDownloadSpeed();
    }

    private void ShowRunningTip() {
        showBtnType = ShowBtnType.RunningTip;
    }

    /// <summary>
    /// Each button case acts only when its target is inactive, so a repeated request does not reset
    /// the step text or the other buttons; RunningTip is applied every time. The request is cleared
    /// in every case.
    /// </summary>
    private void UpdateShowBtn() {
        switch (showBtnType)
        {
            case ShowBtnType.PlayBtn:
                if (null != playBtnGo && !playBtnGo.activeSelf) {
                    SetProgress(1f);
                    stepInfoText.text = Language.Get("ReadyPlay");
                    HideAllBtn();
                    playBtnGo.SetActive(true);
                }
                if (null != repairBtnGo && !repairBtnGo.activeSelf) {
                    repairBtnGo.SetActive(true);
                }
                break;
            case ShowBtnType.UpdateBtn:
                if (null != updateBtnGo && !updateBtnGo.activeSelf) {
                    stepInfoText.text = Language.Get("NeedUpdate");
                    HideAllBtn();
                    updateBtnGo.SetActive(true);
                }
                break;
            case ShowBtnType.PauseBtn:
                if (null != pauseBtnGo && !pauseBtnGo.activeSelf) {
                    HideAllBtn();
                    pauseBtnGo.SetActive(true);
                }
                break;
            case ShowBtnType.ContinueBtn:
                if (null != continueBtnGo && !continueBtnGo.activeSelf) {
                    HideAllBtn();
                    continueBtnGo.SetActive(true);
                }
                break;
            case ShowBtnType.RunningTip:
                if (null != runningTipGo) {
                    HideAllBtn();
                    runningTipGo.SetActive(true);
                }
                break;
        }
        showBtnType = ShowBtnType.None;
    }

    /// <summary>
    /// Also hides the language button, which no method here shows again. The bare object checks
    /// treat destroyed objects as absent.
    /// </summary>
    private void HideAllBtn() {
        if (playBtnGo) {
            playBtnGo.SetActive(false);
        }
        if (updateBtnGo) {
            updateBtnGo.SetActive(false);
        }
        if (pauseBtnGo) {
            pauseBtnGo.SetActive(false);
        }
        if (continueBtnGo) {
            continueBtnGo.SetActive(false);
        }
        if (repairBtnGo) {
            repairBtnGo.SetActive(false);
        }
        if (languageBtnGo) {
            languageBtnGo.SetActive(false);
        }
        if (runningTipGo) {
            runningTipGo.SetActive(false);
        }
    }

    /// <summary>
    /// Stored for Update, which appends it to the device id text.
    /// </summary>
    public void ShowGameVersion(string version) {
        curVersion = version;
        changeGameVersion = true;
    }

    /// <summary>
    /// Builds the items on first use. Then it resets the pending choice to the current language and
    /// marks that entry, so reopening the panel discards an unconfirmed pick.
    /// </summary>
    private void OnLanguageBtn() {
        if (!initLanguageInfo) {
            InitLanguageInfo();
        }
        
        changeLanguage = Language.CurrentLanguage;
        for (int i = 0, count = languageItems.Length; i < count; i++) {
            languageItems[i].ResetButtonState(changeLanguage);
        }
        languageInfoGo.SetActive(true);
    }

    /// <summary>
    /// The template object itself becomes the first entry, and clones placed under languageItemRoot
    /// become the rest. A slot stays null when its object has no LanguageItem.
    /// </summary>
    private void InitLanguageInfo() {
        var keys = LanguageTypeConfig.GetKeys();
        int count = keys.Count;
        languageItems = new LanguageItem[count];
        for (int i = 0; i < count; i++) {
            GameObject go;
            if (i == 0) {
                go = languageItemGo;
            } else {
                go = GameObject.Instantiate(languageItemGo, languageItemRoot);
            }
            if (null != go) {
                var item = go.GetComponent<LanguageItem>();
                if (null != item) {
                    // Every item reports to OnClickLanguageItem, which only updates the pending
                    // choice and the button states.
                    item.Init(LanguageTypeConfig.Get(keys[i]), OnClickLanguageItem);
                    languageItems[i] = item;
                }
            }
        }

        initLanguageInfo = true;
    }

    private void OnClickLanguageItem(LanguageType languageType) {
        changeLanguage = languageType;
        for (int i = 0, count = languageItems.Length; i < count; i++) {
            languageItems[i].ResetButtonState(languageType);
        }
    }

    private void OnCloseLanguageBtn() {
        languageInfoGo.SetActive(false);
    }

    /// <summary>
    /// Calls ChangeLanguage only when the pick differs from the current language and discards its
    /// out value; the panel closes either way.
    /// </summary>
    private void OnChangeLanguageBtn() {
        if (changeLanguage != Language.CurrentLanguage) {
            Language.ChangeLanguage(changeLanguage, out _);
        }
        OnCloseLanguageBtn();
    }

    /// <summary>
    /// Opening the panel schedules a snap to the bottom, and closing it cancels any pending snap.
    /// </summary>
    private void SwitchLogInfo() {
        if (logInfoGo.activeSelf) {
            logInfoGo.SetActive(false);
            isShowLogBottom = false;
        } else {
            logInfoGo.SetActive(true);
            ShowLogBottom();
        }
    }

    /// <summary>
    /// Snaps at once if the panel is open and the previous countdown has elapsed, then restarts a
    /// 0.1 second countdown so that Update snaps again.
    /// </summary>
    private void ShowLogBottom() {
        isShowLogBottom = true;
        if (logInfoGo.activeSelf && showLogBottomTime >= 0f) {
            logScrollBar.value = 0f;
        }
        showLogBottomTime = 0.1f;
    }

    /// <summary>
    /// Row count and contents come from FunnyLauncherInfo, which AddLogInfo fills.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller) {
        return FunnyLauncherInfo.Instance.GetLauncherLogInfoCount();
    }

    /// <summary>
    /// Every log row has a fixed size of 27.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return 27f;
    }

    /// <summary>
    /// Gets a cell built from logTextPrefab; the cast requires that prefab to carry a LogTextPrefab
    /// component.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        LogTextPrefab textPrefab = scroller.GetCellView(logTextPrefab) as LogTextPrefab;
        textPrefab.SetLogInfo(FunnyLauncherInfo.Instance.GetLauncherLogInfo(dataIndex));
        return textPrefab;
    }

    /// <summary>
    /// Stores the line, reloads the scroller with 1 as its argument, then schedules the bottom
    /// snap.
    /// </summary>
    private void AddLogInfo(string info) {
        FunnyLauncherInfo.Instance.AddLauncherLogInfo(info);
        logScrollRect.ReloadData(1f);
        ShowLogBottom();
    }

    public void ClearLauncherLogInfo() {
        FunnyLauncherInfo.Instance.ClearLauncherLogInfo();
        logScrollRect.ReloadData(1f);
    }

    public void SetLauncherStepList(LauncherStepType[] steps, string[] stepInfos) {
        FunnyLauncherInfo.Instance.SetLauncherStepList(steps, stepInfos);
    }

    /// <summary>
    /// Ignores the call when FunnyLauncherInfo has no instance. Only when it accepts the step are
    /// the count string and step info refreshed.
    /// </summary>
    public void SetLauncherStep(LauncherStepType step) {
        if (null == FunnyLauncherInfo.Instance) {
            return;
        }
        if (FunnyLauncherInfo.Instance.SetLauncherStep(step)) {
            showStepCount = FunnyLauncherInfo.Instance.GetLauncherStepCountString();
            SetLauncherStepInfo(FunnyLauncherInfo.Instance.GetLauncherStepInfo());
            isStepChange = true;
        }
    }

    /// <summary>
    /// Identical text is ignored. New text clears the error detail, is also logged through
    /// ShowLauncherLog, and reaches the screen on the next Update.
    /// </summary>
    private void SetLauncherStepInfo(string info) {
        if (showStepInfo == info) {
            return;
        }
        launcherInfo = null;
        showStepInfo = info;
        ShowLauncherLog(showStepInfo);
        isStepInfoChange = true;
    }

    /// <summary>
    /// A negative current value or a non-positive total blanks the detail and resets the bar to 0
    /// with no percentage in any mode. Otherwise, for example, 3 of 4 gives '(3/4)', and in
    /// StepDetailCount mode with updates on it gives 0.75 and 75%.
    /// </summary>
    public void SetLauncherStepDetail(int detailCur, int detailTotal) {
        if (detailCur < 0 || detailTotal <= 0) {
            showStepDetail = "";

            showProgressValue = 0;
            showProgressPercentage = "";
            isShowProgressChange = true;
        } else {
            showStepDetail = string.Format("({0}/{1})", detailCur, detailTotal);

            if (isUpdateProgress && showProgressType == ProgressType.StepDetailCount) {
                if (detailCur == 0) {
                    showProgressValue = 0;
                } else if (detailCur >= detailTotal) {
                    showProgressValue = 1f;
                } else {
                    showProgressValue = (float)detailCur / detailTotal;
                }
                showProgressPercentage = string.Format("{0}%", (int)(showProgressValue * 100));

                isShowProgressChange = true;
            }
        }
        isStepDetailChange = true;
    }

    /// <summary>
    /// These settings take effect on the next size or detail report, not immediately.
    /// </summary>
    public void SetLauncherProgressUpdate(bool isUpdate) {
        isUpdateProgress = isUpdate;
    }

    /// <summary>
    /// Read only on the frame the speed readout turns on.
    /// </summary>
    public void ShowLauncherUpdateWarning(bool isShow) {
        showUpdateWarning = isShow;
    }

    public void SetLauncherProgressType(ProgressType progressType) {
        showProgressType = progressType;
    }
}
