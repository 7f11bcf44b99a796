using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// What a listener is told when the connection to the server is made.
/// </summary>
public class OnConnectData {
}

/// <summary>
/// A TCP connection to the server. A reader thread decodes what arrives and feeds it to the
/// parser; the listener hears of the end of the connection.
/// </summary>
public class GameSocket {
    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private readonly IMessageParser parser;
    private readonly ISocketListener listener;
    private readonly object sync;
    private bool closed;

    /// <summary>Connects at once; throws when the server cannot be reached.</summary>
    public GameSocket(string host, int port, IMessageParser parser, object sync, ISocketListener listener) {
        this.parser = parser;
        this.sync = sync;
        this.listener = listener;
        client = new TcpClient();
        client.NoDelay = true;
        client.Connect(host, port);
        stream = client.GetStream();
        new Thread(Read) { IsBackground = true, Name = "GameSocket " + host + ":" + port }.Start();
    }

    public bool Connected {
        get { return !closed; }
    }

    public void Send(string text) {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        lock (stream) {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public void Close() {
        if (closed) {
            return;
        }
        closed = true;
        client.Close();
    }

    private void Read() {
        // One decoder for the whole stream keeps a character that is split between two reads whole.
        Decoder decoder = new UTF8Encoding(false).GetDecoder();
        byte[] bytes = new byte[16384];
        char[] chars = new char[16384];
        try {
            int read;
            while ((read = stream.Read(bytes, 0, bytes.Length)) > 0) {
                int count = decoder.GetChars(bytes, 0, read, chars, 0);
                lock (sync) {
                    parser.feed(new string(chars, 0, count));
                }
            }
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException) {
        }
        bool wasOpen = !closed;
        closed = true;
        client.Close();
        if (wasOpen) {
            lock (sync) {
                listener.OnDisconnect(this);
            }
        }
    }
}

/// <summary>
/// The client's line to the server: it connects, sends messages and hands each message that
/// arrives to its listeners, on the engine's thread, in the order they came.
/// </summary>
public class Communicator : MonoBehaviour, ISocketListener {
    /// <summary>Seconds between pings; the server drops a client that is silent for 20.</summary>
    private const float PingSeconds = 8f;

    private readonly object sync = new object();
    private readonly List<ICommListener> listeners = new List<ICommListener>();
    private IMessageParser parser;
    private GameSocket socket;
    private ServerRole roles = ServerRole.LOBBY | ServerRole.GAME;
    private bool disconnected;
    private float lastSent;

    /// <summary>The server last connected to, and the last sign in sent: a battle on another server signs in there.</summary>
    public string Host { get; private set; }
    public int Port { get; private set; }
    public LoginMessage SignIn { get; private set; }

    /// <summary>True while the connection to the server is up.</summary>
    public bool IsConnected {
        get { return socket != null && socket.Connected; }
    }

    /// <summary>
    /// Connects to the server, dropping any earlier connection; false (and logged) when it cannot
    /// be reached. The listeners hear onConnect.
    /// </summary>
    public bool connect(string host, int port) {
        disconnect();
        lock (sync) {
            parser = new MessageParser();
        }
        try {
            socket = new GameSocket(host, port, parser, sync, this);
        }
        catch (SocketException e) {
            Log.error("Could not connect to " + host + ":" + port + ": " + e.Message);
            socket = null;
            return false;
        }
        disconnected = false;
        Host = host;
        Port = port;
        lastSent = Time.realtimeSinceStartup;
        foreach (ICommListener listener in listeners.ToArray()) {
            listener.onConnect(new OnConnectData());
        }
        return true;
    }

    public void disconnect() {
        if (socket != null) {
            socket.Close();
            socket = null;
        }
    }

    public void addListener(ICommListener listener) {
        if (!listeners.Contains(listener)) {
            listeners.Add(listener);
        }
    }

    public void removeListener(ICommListener listener) {
        listeners.Remove(listener);
    }

    /// <summary>
    /// Sends the message; false when there is no connection or the server's roles do not take it.
    /// </summary>
    public bool send(Message message) {
        if (!IsConnected) {
            Log.warning("Not connected; dropped " + message.getName());
            return false;
        }
        if ((message.allowedServerRoles() & roles) == 0) {
            Log.error(message.getName() + " is not for this server (" + roles + ")");
            return false;
        }
        string text = MessageParser.serialize(message);
        if (message.shouldLog()) {
            Log.info("Sending " + text);
        }
        try {
            socket.Send(text + "\n");
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) {
            Log.error("Sending " + message.getName() + " failed: " + e.Message);
            return false;
        }
        lastSent = Time.realtimeSinceStartup;
        if (message is LoginMessage) {
            SignIn = (LoginMessage)message;
        }
        return true;
    }

    /// <summary>
    /// Enters the lobby on the server; with showLobby the lobby's screen is loaded too.
    /// </summary>
    public void joinLobby(bool showLobby) {
        send(new JoinLobbyMessage());
        if (showLobby) {
            SceneLoader.loadScene("_Lobby");
        }
    }

    public void OnDisconnect(GameSocket s) {
        disconnected = true;
    }

    private void Update() {
        List<Message> arrived = new List<Message>();
        lock (sync) {
            for (Message message = parser == null ? null : parser.nextMessage(); message != null; message = parser.nextMessage()) {
                arrived.Add(message);
            }
        }
        foreach (Message message in arrived) {
            handle(message);
        }
        if (disconnected) {
            disconnected = false;
            Log.warning("The connection to the server was lost");
            FailMessage lost = new FailMessage();
            lost.info = "The connection to the server was lost.";
            handle(lost);
        }
        if (IsConnected && Time.realtimeSinceStartup - lastSent > PingSeconds) {
            send(new PingMessage());
        }
    }

    private void handle(Message message) {
        if (message.shouldLog()) {
            Log.info("Received " + message.getName());
        }
        ServerInfoMessage info = message as ServerInfoMessage;
        if (info != null && info.roles != null) {
            roles = ParseRoles(info.roles, roles);
        }
        // A listener may add or remove listeners while it handles the message.
        foreach (ICommListener listener in listeners.ToArray()) {
            try {
                listener.handleMessage(message);
            }
            catch (Exception e) {
                Log.error("Handling " + message.getName() + ": " + e);
            }
        }
    }

    /// <summary>Roles as "LOBBY,GAME"; unknown names are skipped, and none known keeps the old ones.</summary>
    private static ServerRole ParseRoles(string text, ServerRole old) {
        ServerRole found = 0;
        foreach (string part in text.Split(',', ' ', ';')) {
            ServerRole role;
            if (Enum.TryParse(part.Trim(), true, out role)) {
                found |= role;
            }
        }
        return found == 0 ? old : found;
    }

    private void OnDestroy() {
        disconnect();
    }
}
