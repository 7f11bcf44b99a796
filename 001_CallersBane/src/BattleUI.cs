using System;
using System.Collections.Generic;
using CallersBane.Client.Expansion.BattlePace;
using CallersBane.Client.Expansion.GenericCosts;
using CallersBane.Client.Expansion.SacrificeReminder;
using CallersBane.Client.Expansion.TimeBank;
using UnityEngine;

/// <summary>
/// The battle's heads-up display: the players and their idols, the resources (a click on one of the player's
/// converts it to a wild), the turn's clock with the time banks, End Turn, and a banner for reminders.
/// </summary>
public class BattleUI {
    private static readonly ResourceType[] Shown = {
        ResourceType.GROWTH, ResourceType.ENERGY, ResourceType.ORDER, ResourceType.DECAY, ResourceType.SPECIAL
    };

    public readonly TimeBankClock bank = new TimeBankClock();
    private readonly IBattleModeUICallback callback;
    private readonly int[][] idols = { new int[5], new int[5] };
    private ResourceGroup left = new ResourceGroup(), right = new ResourceGroup();
    private TileColor leftColor = TileColor.white;
    private string leftName = "", rightName = "";
    /// <summary>What the game is called: its type, or its round and game in a tournament.</summary>
    private string gameName = "";
    private int turn;
    private int secondsLeft = -1;
    private float turnStarted;
    private string banner;
    private float bannerUntil;
    private TimeBankView bankView;
    private GUIClock clock;

    public BattleUI(IBattleModeUICallback callback) {
        this.callback = callback;
    }

    public ResourceGroup GetLeftPlayerResources() {
        return left;
    }

    /// <summary>The banner shown, or null.</summary>
    public string Banner {
        get { return Time.realtimeSinceStartup < bannerUntil ? banner : null; }
    }

    public void ShowBanner(string text) {
        banner = text;
        bannerUntil = Time.realtimeSinceStartup + EndTurnReminder.BannerSeconds;
    }

    /// <summary>The player is on the left.</summary>
    public void SetPlayers(GameInfoMessage info) {
        leftColor = info.color;
        leftName = info.color == TileColor.black ? info.black : info.white;
        rightName = info.color == TileColor.black ? info.white : info.black;
        gameName = CallersBane.Client.Expansion.Tournament.TournamentHooks.GameTypeName(info.getGameType(), info.gameId);
        bank.Start(info.turnSeconds, info.whiteBankSeconds, info.blackBankSeconds);
        foreach (List<IdolInfo> side in new[] { info.whiteIdols, info.blackIdols }) {
            foreach (IdolInfo idol in side ?? new List<IdolInfo>()) {
                SetIdol(idol);
            }
        }
    }

    public void SetResources(ResourceGroup left, ResourceGroup right) {
        this.left = left ?? this.left;
        this.right = right ?? this.right;
    }

    public void SetIdol(IdolInfo idol) {
        if (idol != null && idol.position >= 0 && idol.position < 5) {
            idols[idol.color == leftColor ? 0 : 1][idol.position] = idol.hp;
        }
    }

    public void TurnBegins(int turn, int secondsLeft) {
        this.turn = turn;
        this.secondsLeft = secondsLeft;
        turnStarted = Time.realtimeSinceStartup;
    }

    public void Draw(string status) {
        GUISkin skin = GUI.skin;
        float now = Time.realtimeSinceStartup;
        if (bankView == null) {
            bankView = new TimeBankView(skin, new GUIStyle(skin.box));
            clock = new GUIClock(new GUIStyle(skin.label) { alignment = TextAnchor.MiddleCenter });
        }
        if (bank.IsOn) {
            bankView.DrawClock(clock, turn, bank, now);
            bankView.DrawBanks(bank, leftColor, true, leftName, rightName, now);
        }
        else {
            int left = secondsLeft < 0 ? 0 : Mathf.Max(0, secondsLeft - (int)(now - turnStarted));
            clock.renderTime(turn, left, null, Color.white, secondsLeft >= 0 && left < TimeBankClock.UrgentSeconds, true);
        }
        GUI.Label(new Rect(Screen.width * 0.35f, 30f, Screen.width * 0.3f, 24f), gameName, skin.label);
        DrawSide(10f, leftName, this.left, idols[0], true);
        DrawSide(Screen.width - 210f, rightName, right, idols[1], false);
        if (status != null) {
            GUI.Label(new Rect(Screen.width * 0.4f, Screen.height * 0.15f, Screen.width * 0.2f, 24f), status, skin.label);
        }
        if (Banner != null) {
            GUI.Box(new Rect(Screen.width * 0.2f, Screen.height * 0.2f, Screen.width * 0.6f, 48f), Banner, skin.box);
        }
        GUI.enabled = callback.allowEndTurn();
        if (GUI.Button(new Rect(Screen.width - 130f, Screen.height * 0.5f, 120f, 40f), "End Turn", skin.button)
            && callback.endturnPressed() == EndTurnPress.Remind) {
            ShowBanner(EndTurnReminder.BannerFor(true, true));
        }
        GUI.enabled = true;
    }

    private void DrawSide(float x, string name, ResourceGroup resources, int[] idolHps, bool own) {
        GUISkin skin = GUI.skin;
        GUI.Label(new Rect(x, 60f, 200f, 24f), name + "  idols " + string.Join(" ", idolHps), skin.label);
        for (int i = 0; i < Shown.Length; i++) {
            Rect rect = new Rect(x, 90f + i * 28f, 200f, 24f);
            string text = Shown[i] + " " + GenericCostRule.Shown(resources, Shown[i]);
            if (own && Shown[i].isResource()) {
                if (GUI.Button(rect, text, skin.button)) {
                    callback.resourceClicked(Shown[i]);
                }
            }
            else {
                GUI.Label(rect, text, skin.label);
            }
        }
    }
}

/// <summary>The player's hand as card views, and the card picked from it.</summary>
public class HandManager {
    private readonly GameObject owner;
    private List<CardView> views = new List<CardView>();
    private CardView selected;

    public HandManager(GameObject owner) {
        this.owner = owner;
    }

    public List<CardView> GetCardViewsInHand() {
        return new List<CardView>(views);
    }

    public CardView GetSelectedCard() {
        return selected;
    }

    public void Select(CardView card) {
        selected = card;
    }

    /// <summary>Keeps the view of each card still in hand, makes views for new cards and drops the rest.</summary>
    public void SetHand(List<Card> cards) {
        List<CardView> kept = new List<CardView>();
        foreach (Card card in cards ?? new List<Card>()) {
            CardView view = views.Find(v => v.getCardInfo().getId() == card.getId());
            if (view == null) {
                GameObject body = new GameObject("Card " + card.getId());
                body.transform.SetParent(owner.transform, false);
                view = body.AddComponent<CardView>();
            }
            view.updateGraphics(card);
            kept.Add(view);
        }
        foreach (CardView view in views) {
            if (!kept.Contains(view)) {
                UnityEngine.Object.Destroy(view.gameObject);
            }
        }
        views = kept;
        if (selected != null && !views.Contains(selected)) {
            selected = null;
        }
    }

    /// <summary>A card the resources cannot pay for, its generic cost included, is shown disabled.</summary>
    public void UpdateEnabled(ResourceGroup pool) {
        foreach (CardView view in views) {
            CardType type = view.getCardInfo().getCardType();
            view.renderAsEnabled(type != null && GenericCostRule.CanAfford(pool, type.getResource(), type.getCost(), type.costGeneric), 0f);
        }
    }
}

/// <summary>The tiles a card is played on: one is picked from each of its sets in turn.</summary>
public class TileSelector {
    private List<TilePosition[]> sets = new List<TilePosition[]>();
    private readonly List<TilePosition> picked = new List<TilePosition>();

    public void Begin(List<TilePosition[]> sets) {
        this.sets = sets;
        picked.Clear();
    }

    public void Clear() {
        Begin(new List<TilePosition[]>());
    }

    public TilePosition[] getChoiceTiles() {
        return picked.Count < sets.Count ? sets[picked.Count] : new TilePosition[0];
    }

    public bool hasPickedAll() {
        return picked.Count >= sets.Count;
    }

    /// <summary>False for a tile that is not a choice now.</summary>
    public bool pick(TilePosition tile) {
        if (Array.IndexOf(getChoiceTiles(), tile) < 0) {
            return false;
        }
        picked.Add(tile);
        return true;
    }

    public List<TilePosition> getPicked() {
        return new List<TilePosition>(picked);
    }
}

/// <summary>The game server that runs a game the player asked to watch (SpectateGameRequest).</summary>
public class SpectateRedirectMessage : BattleRedirectMessage {
    public long gameId;
}

/// <summary>Starts watching the game on its server; the server answers with GameInfo and the game's state.</summary>
public class SpectateGameMessage : Message {
    public long gameId;

    public SpectateGameMessage(long gameId) {
        this.gameId = gameId;
    }
}

/// <summary>Stops watching.</summary>
public class SpectateLeaveGameMessage : Message {
}

/// <summary>
/// Takes the player into the battle a BattleRedirect names, or to the game a SpectateRedirect names to watch it. A
/// battle on another server is joined there: the client connects and signs in again, and goes back to the lobby's
/// server when it leaves.
/// </summary>
public class BattleLauncher : ICommListener {
    public static readonly BattleLauncher instance = new BattleLauncher();

    private string lobbyHost;
    private int lobbyPort;

    /// <summary>The game to watch, when the last redirect was to watch one.</summary>
    public SpectateRedirectMessage Spectated { get; private set; }

    public void handleMessage(Message msg) {
        BattleRedirectMessage redirect = msg as BattleRedirectMessage;
        if (redirect == null) {
            return;
        }
        Spectated = redirect as SpectateRedirectMessage;
        Communicator communicator = App.Communicator;
        if (redirect.ip != communicator.Host || redirect.port != communicator.Port) {
            if (lobbyHost == null) {
                lobbyHost = communicator.Host;
                lobbyPort = communicator.Port;
            }
            if (!moveTo(redirect.ip, redirect.port)) {
                return;
            }
        }
        SceneLoader.loadScene(BattleMode.Scene);
    }

    public void backToLobbyServer() {
        if (lobbyHost != null) {
            string host = lobbyHost;
            lobbyHost = null;
            moveTo(host, lobbyPort);
        }
    }

    private static bool moveTo(string host, int port) {
        LoginMessage signIn = App.Communicator.SignIn;
        if (!App.Communicator.connect(host, port)) {
            App.Popups.ShowOk(new OkCancelCallback(null, null), "battle", "Battle", "Could not connect to " + host + ":" + port + ".", "Ok");
            return false;
        }
        if (signIn != null) {
            App.Communicator.send(new ConnectMessage(signIn.email, signIn.password));
        }
        return true;
    }

    public void onConnect(OnConnectData data) {
    }
}

/// <summary>
/// The lobby's quick match against the computer, played with the player's first valid deck, and the "Speed vs AI"
/// setting under it.
/// </summary>
public class QuickMatchButton : ICommListener {
    public const string Label = "Quick match vs AI";
    /// <summary>The computer opponent, a system profile of the server.</summary>
    public const string Robot = "RobotMedium";

    private static BattleSpeedDropdown speed;
    private static Communicator speedFor;
    private bool asking;

    public void Draw(Rect rect) {
        // One setting's dropdown for as long as the client runs.
        if (speed == null || speedFor != App.Communicator) {
            speed = new BattleSpeedDropdown(BattleMode.Speed, GUI.skin);
            speedFor = App.Communicator;
        }
        GUI.enabled = !asking;
        if (LobbyMenu.drawButton(rect, Label)) {
            asking = true;
            App.Communicator.addListener(this);
            App.Communicator.send(new DeckListMessage());
        }
        GUI.enabled = true;
        speed.Draw(new Rect(rect.x, rect.yMax + 4f, rect.width / 2f, 24f), new Rect(rect.center.x, rect.yMax + 4f, rect.width / 2f, 24f));
    }

    public void handleMessage(Message msg) {
        FailMessage fail = msg as FailMessage;
        if (msg is DeckListMessage) {
            List<DeckInfo> decks = ((DeckListMessage)msg).decks ?? new List<DeckInfo>();
            DeckInfo deck = decks.Find(d => d.valid != false);
            if (deck == null) {
                done("You have no valid deck to play with.");
            }
            else {
                App.Communicator.send(new PlaySinglePlayerQuickMatchMessage(deck.name, Robot));
            }
        }
        else if (msg is BattleRedirectMessage) {
            done(null);
        }
        else if (fail != null && (fail.isType(typeof(DeckListMessage)) || fail.isType(typeof(PlaySinglePlayerQuickMatchMessage)))) {
            done(fail.info);
        }
    }

    private void done(string why) {
        asking = false;
        App.Communicator.removeListener(this);
        if (why != null) {
            App.Popups.ShowOk(new OkCancelCallback(null, null), "quickmatch", Label, why, "Ok");
        }
    }

    public void onConnect(OnConnectData data) {
        asking = false;
    }
}
