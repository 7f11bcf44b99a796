using System;
using CallersBane.Client.Expansion.ReleaseServer;
using CallersBane.Client.Expansion.RememberMe;
using UnityEngine;

/// <summary>
/// The client's start and its sign-in screen. It makes the client's lasting parts (App), then
/// signs in to the server whose address is typed, or to the offline server on this machine
/// ("Local (offline)"), and on the server's Ok enters the lobby. A refusal is shown as the server
/// words it. A login kept with "Remember me" signs in again at start on its server; a release build
/// pins the server its shipped list names and connects to it at start.
/// </summary>
public partial class Login : MonoBehaviour, ICommListener, IOkCallback {
    public const string SignIn = "Sign in";
    public const string LocalOffline = "Local (offline)";
    public const string RememberMe = "Remember me";
    public const string SignOut = "Sign out";
    private const int DefaultPort = 8081;

    public string server = "127.0.0.1:" + DefaultPort;
    private readonly GlobalSettings.User account = new GlobalSettings.User();
    private readonly AutoLogin autoLogin = AutoLogin.ForThisClient();
    private ServerPin pin = ServerPin.From(null, false, false);
    private bool remember;
    public string password = "";

    /// <summary>True while a sign in waits for the server's answer.</summary>
    private bool signingIn;
    private bool offlineStarting;
    private string status;

    private void Awake() {
        App.Init();
        SceneLoader.begin("_Login", gameObject);
    }

    private void Start() {
        App.Communicator.addListener(this);
        TextAsset shipped = Resources.Load<TextAsset>(LoginServer.ShippedList);
        pin = ReleasePlayer.Pin(shipped != null ? shipped.text : null);
        if (pin.Pinned) {
            server = pin.Address.ToString();
        }
        RememberedLogin kept = autoLogin.For(server);
        if (kept != null) {
            account.name.value = kept.User;
            Connect(server, kept.User, kept.PasswordHash);
        }
        else if (pin.ConnectsAtStart && !App.Communicator.connect(pin.Address.ip, pin.Address.port)) {
            Refused("Could not connect to " + pin.Name + " (" + server + ").");
        }
    }

    private void OnDestroy() {
        if (App.Communicator != null) App.Communicator.removeListener(this);
    }

    private void OnGUI() {
        float w = Screen.width * 0.3f, x = (Screen.width - w) / 2f, y = Screen.height * 0.3f;
        GUI.Label(new Rect(x, y, w, 24f), "Server (address:port)", GUI.skin.label);
        if (autoLogin.For(server) != null && GUI.Button(new Rect(x, y - 32f, w, 24f), SignOut, GUI.skin.label)) {
            autoLogin.SignOut(account);
        }
        if (pin.Pinned) {
            GUI.Label(new Rect(x, y + 24f, w, 24f), pin.Name + " (" + server + ")", GUI.skin.label);
        }
        else {
            server = GUI.TextField(new Rect(x, y + 24f, w, 24f), server, GUI.skin.textField);
        }
        GUI.Label(new Rect(x, y + 56f, w, 24f), "Name", GUI.skin.label);
        account.name.value = GUI.TextField(new Rect(x, y + 80f, w, 24f), account.name.value, GUI.skin.textField);
        GUI.Label(new Rect(x, y + 112f, w, 24f), "Password", GUI.skin.label);
        password = GUI.TextField(new Rect(x, y + 136f, w, 24f), password, GUI.skin.textField);
        remember = GUI.Toggle(new Rect(x, y + 160f, w, 16f), remember, RememberMe, GUI.skin.toggle);
        GUI.enabled = !signingIn && !offlineStarting;
        if (GUI.Button(new Rect(x, y + 176f, w, 32f), SignIn, GUI.skin.button)) {
            string hash = LoginMessage.hashPassword(password);
            autoLogin.SigningIn(server, account.name.value, hash, remember);
            Connect(server, account.name.value, hash);
        }
        if (GUI.Button(new Rect(x, y + 216f, w, 32f), LocalOffline, GUI.skin.button)) {
            status = "Starting the offline server...";
            bool started = false;
            StartOffline(ref started);
            offlineStarting = started;
            if (!started) {
                Refused("Offline play is not in this build.");
            }
        }
        GUI.enabled = true;
        if (status != null) {
            GUI.Label(new Rect(x, y + 256f, w, 24f), status, GUI.skin.label);
        }
        GUI.Label(new Rect(8f, Screen.height - 24f, w, 24f), ReleasePlayer.Version(), GUI.skin.label);
    }

    /// <summary>Connects and signs in with the password's hash; the answer arrives in handleMessage.</summary>
    private void Connect(string address, string name, string passwordHash) {
        string host = address.Trim();
        int port = DefaultPort;
        int colon = host.LastIndexOf(':');
        if (colon > 0 && int.TryParse(host.Substring(colon + 1), out port)) {
            host = host.Substring(0, colon);
        }
        else {
            port = DefaultPort;
        }
        status = "Connecting to " + host + ":" + port + "...";
        // The connection a pinned server opened at start is the one signed in on.
        bool open = pin.ConnectsAtStart && App.Communicator.IsConnected && address == pin.Address.ToString();
        if (!open && !App.Communicator.connect(host, port)) {
            Refused("Could not connect to " + host + ":" + port + ".");
            return;
        }
        signingIn = true;
        App.Communicator.send(new FirstConnectMessage(name, passwordHash));
    }

    /// <summary>
    /// Starts the offline server and, once it runs, signs in to it through OfflineReady
    /// (Unity6Offline.cs); started stays false in a build without the offline server.
    /// </summary>
    partial void StartOffline(ref bool started);

    /// <summary>Called when the offline server runs (or could not start: port 0 and why).</summary>
    private void OfflineReady(int port, string error, string name, string pass) {
        offlineStarting = false;
        if (error != null) {
            Refused("The offline server could not start: " + error);
            return;
        }
        Connect("127.0.0.1:" + port, name, LoginMessage.hashPassword(pass));
    }

    public void handleMessage(Message msg) {
        if (!signingIn) {
            return;
        }
        if (msg is OkMessage && ((OkMessage)msg).isType(typeof(FirstConnectMessage))) {
            signingIn = false;
            status = null;
            autoLogin.SignedIn();
            App.Communicator.joinLobby(true);
            return;
        }
        FailMessage fail = msg as FailMessage;
        if (fail != null && (fail.op == null || fail.isType(typeof(FirstConnectMessage)))) {
            App.Communicator.disconnect();
            Refused(fail.info);
        }
    }

    private void Refused(string why) {
        signingIn = false;
        status = null;
        App.Popups.ShowOk(this, "login", SignIn, why, "Ok");
    }

    public void onConnect(OnConnectData data) {
    }

    public void PopupOk(string popupType) {
    }
}
