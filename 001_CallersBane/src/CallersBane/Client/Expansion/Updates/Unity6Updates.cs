using System;
using System.IO;
using System.Threading;
using CallersBane.Client.Expansion.RememberMe;
using CallersBane.Client.Expansion.Updates;
using UnityEngine;

/// <summary>
/// The self-update as the client runs it, made with the client's lasting parts (App). A release
/// build (build_info.txt in the data folder) on the mac or Windows player checks its update
/// location at start, and again where a server names one or a minimum build (ServerInfo); the player
/// is asked, the new build is downloaded and staged in the background, and on his word the swap is
/// started and the game quits. The state is kept under the player's folder (updates/).
/// </summary>
public class Unity6Updates : MonoBehaviour, ICommListener, IOkCancelCallback {
    public const string UpdateNow = "Update";
    public const string Later = "Later";
    public const string Restart = "Restart";

    /// <summary>The updater of this run, or null where updating is off.</summary>
    public Updater Updater { get; private set; }

    private readonly CancellationTokenSource cancel = new CancellationTokenSource();
    private Thread work;
    private UpdateState shown = UpdateState.Idle;

    private void Start() {
        string[] args = Environment.GetCommandLineArgs();
        bool mac = Application.platform == RuntimePlatform.OSXPlayer;
        string data = Unity6PlayerFiles.DataFolder(Application.streamingAssetsPath);
        BuildInfo own = null;
        try {
            own = BuildInfo.Read(Path.Combine(data, "build_info.txt"));
        }
        catch (FormatException e) {
            Log.error("Updates: build_info.txt does not read: " + e.Message);
        }
        UpdateSettings settings = UpdateSettings.From(own, Application.isEditor,
            AutoLogin.IsTestRun(args) || Array.IndexOf(args, "-batchmode") >= 0,
            mac || Application.platform == RuntimePlatform.WindowsPlayer, args);
        if (!settings.Enabled) {
            Log.info("Updates: off (" + settings.Reason + ")");
            return;
        }
        Updater = new Updater(settings, own, InstallLocation.FromDataPath(data, mac),
            Path.Combine(Application.persistentDataPath, "updates"), new WebRequestHttp(), new HostUpdateSystem(mac),
            UpdateKeys.Trusted(), Log.info);
        string failed = Updater.AfterStart();
        if (failed != null) {
            App.Popups.ShowOk(this, "update-failed", "Update", "The update was not installed: " + failed, "Ok");
        }
        App.Communicator.addListener(this);
        Run(() => Updater.Check());
    }

    private void OnDestroy() {
        cancel.Cancel();
        if (App.Communicator != null) App.Communicator.removeListener(this);
    }

    /// <summary>One job at a time on a background thread; a job asked for meanwhile is dropped.</summary>
    private void Run(Action job) {
        if (work != null && work.IsAlive) {
            return;
        }
        work = new Thread(() => job()) { IsBackground = true, Name = "Updates" };
        work.Start();
    }

    private void Update() {
        if (Updater == null) {
            return;
        }
        UpdateStatus status = Updater.Status;
        if (status.State == shown) {
            return;
        }
        shown = status.State;
        if (status.State == UpdateState.Available && status.Kind == UpdateKind.Required) {
            App.Popups.ShowOk(this, "update", "Update", status.Latest.Name + " is needed to play on.", UpdateNow);
        }
        else if (status.State == UpdateState.Available && !Updater.SkippedThisRun) {
            App.Popups.ShowOkCancel(this, "update", "Update", status.Latest.Name + " is out. Update now?", UpdateNow, Later);
        }
        else if (status.State == UpdateState.Ready) {
            App.Popups.ShowOkCancel(this, "restart", "Update", status.Latest.Name + " is ready. Restart the game now?", Restart, Later);
        }
        else if (status.State == UpdateState.Failed || status.State == UpdateState.Unavailable) {
            App.Popups.ShowOk(this, "update-failed", "Update", status.Error, "Ok");
        }
    }

    private void OnGUI() {
        UpdateStatus status = Updater == null ? null : Updater.Status;
        if (status != null && (status.State == UpdateState.Downloading || status.State == UpdateState.Installing)) {
            GUI.Label(new Rect(8f, 8f, 400f, 24f), (status.State == UpdateState.Downloading ? "Downloading the update: " : "Installing the update: ")
                + (int)(status.Fraction * 100f) + "%", GUI.skin.label);
        }
    }

    public void PopupOk(string popupType) {
        if (popupType == "update") {
            Run(() => Updater.Prepare(cancel.Token));
        }
        else if (popupType == "restart") {
            Updater.StartSwap();
            Application.Quit();
        }
    }

    public void PopupCancel(string popupType) {
        if (popupType == "update") {
            Updater.SkipThisRun();
        }
    }

    /// <summary>A server that names an update location or a minimum build is checked against.</summary>
    public void handleMessage(Message msg) {
        ServerInfoMessage info = msg as ServerInfoMessage;
        UpdateState state = Updater.Status.State;
        if (info != null && (info.clientUpdates != null || info.clientMinimum != null)
            && state != UpdateState.Downloading && state != UpdateState.Installing && state != UpdateState.Ready) {
            Run(() => Updater.Check(info.clientUpdates, info.clientMinimum));
        }
    }

    public void onConnect(OnConnectData data) {
    }
}
