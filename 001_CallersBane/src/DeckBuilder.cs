using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CallersBane.Client.Expansion.Campaign;
using CallersBane.Client.Expansion.DeckFilters;
using CallersBane.Client.Expansion.SubTypeHelp;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

/// <summary>
/// The deck builder (scene "_DeckBuilderView"): the player's scrolls (the collection, from the server's LibraryView)
/// on the left, searched by name and by the filter dropdown, and the table with the deck being built on the right.
/// A click moves a scroll between the two. A tournament's or a road's builder, when one waits for this run, takes the
/// top bar, the status line and the collection; a road's deck to view is laid on the table.
/// </summary>
public class DeckBuilder : MonoBehaviour, IDeckBuilderTable, ICommListener, IOkStringCancelCallback {
    private const string SavePopup = "savedeck";
    private const float Row = 26f;

    private readonly DeckSearch search = new DeckSearch();
    private readonly List<Card> table = new List<Card>();
    private readonly Gui.Gui3D zoneGui = new Gui.Gui3D();
    private List<Card> collection = new List<Card>();
    private TournamentDeckBuilder tournament;
    private RoadKeepBuilder keep;
    /// <summary>The saved decks to choose from while Load Deck is open, else null.</summary>
    private List<DeckInfo> decks;
    private string loadedDeckName, savingAs;
    private bool filtersOpen, statsOpen;
    private Rect filterPanel;
    private Vector2 collectionScroll, tableScroll;

    public DeckSearch Search {
        get { return search; }
    }

    /// <summary>The counts of the statistics grid while it is open, else null.</summary>
    public GraphData<ResourceType> Statistics { get; private set; }

    public IEnumerable<Card> TableScrolls {
        get { return table; }
    }

    public string LoadedDeckName {
        get { return loadedDeckName; }
    }

    /// <summary>Whether the collection is shown: not while a tournament's builder works from the saved deck alone.</summary>
    private bool Browsing {
        get { return tournament == null || tournament.UsesCollection; }
    }

    private void Start() {
        App.LobbyMenu.SetEnabled(true);
        App.Communicator.addListener(this);
        tournament = TournamentHooks.TakeDeckBuilder();
        keep = CampaignHooks.TakeKeepBuilder();
        DeckCardsMessage roadDeck = CampaignHooks.TakeRoadDeck();
        if (keep != null) {
            keep.Begin(this);
        }
        else if (roadDeck == null && Browsing) {
            App.Communicator.send(new LibraryViewMessage());
        }
        if (tournament != null) {
            tournament.Begin(this);
        }
        if (roadDeck != null) {
            loadedDeckName = roadDeck.deck;
            ShowScrolls(roadDeck.cards ?? new Card[0]);
        }
    }

    private void OnDestroy() {
        App.Communicator.removeListener(this);
    }

    private void Update() {
        if (tournament != null) {
            tournament.Update();
        }
    }

    public void handleMessage(Message msg) {
        FailMessage fail = msg as FailMessage;
        if (msg is LibraryViewMessage) {
            ShowCollection(((LibraryViewMessage)msg).cards ?? new List<Card>());
            App.AssetLoader.PrefetchCardImages(collection.Where(c => c.isValid()).Select(c => c.getCardImage()));
        }
        else if (msg is DeckListMessage) {
            decks = ((DeckListMessage)msg).decks ?? new List<DeckInfo>();
        }
        else if (msg is DeckCardsMessage) {
            loadedDeckName = ((DeckCardsMessage)msg).deck;
            ShowScrolls(((DeckCardsMessage)msg).cards ?? new Card[0]);
            if (tournament != null) {
                tournament.Loaded();
            }
        }
        else if (msg is OkMessage && ((OkMessage)msg).isType(typeof(DeckSaveMessage)) && savingAs != null) {
            loadedDeckName = savingAs;
            savingAs = null;
        }
        else if (fail != null && (fail.isType(typeof(DeckSaveMessage)) && savingAs != null || fail.isType(typeof(DeckCardsMessage)))) {
            savingAs = null;
            App.Popups.ShowOk(new OkCancelCallback(null, null), "deckbuilder", "Deck builder", fail.info, "OK");
        }
    }

    public void onConnect(OnConnectData data) {
    }

    #region IDeckBuilderTable

    public void ShowSavedDecks() {
        App.Communicator.send(new DeckListMessage());
    }

    public void ClearTable() {
        table.Clear();
    }

    /// <summary>Puts every scroll the search shows on the table.</summary>
    public void AddScrolls() {
        table.AddRange(ShownCollection());
    }

    public void ShowScrolls(IList<Card> scrolls) {
        table.Clear();
        table.AddRange(scrolls);
    }

    public void ShowCollection(IList<Card> scrolls) {
        collection = new List<Card>(scrolls);
    }

    public Message DeckSave(string name, IEnumerable<Card> scrolls) {
        return new DeckSaveMessage(name, scrolls.Select(c => c.getId().ToString()).ToArray());
    }

    #endregion

    /// <summary>The collection's scrolls that are not on the table and meet the search, by name.</summary>
    public List<Card> ShownCollection() {
        HashSet<long> onTable = new HashSet<long>(table.Select(c => c.getId()));
        CardFilter filter = new CardFilter(search.SearchString);
        return collection.Where(c => c.isValid() && !onTable.Contains(c.getId()) && filter.isIncluded(c)).OrderBy(c => c.getName()).ToList();
    }

    /// <summary>The scrolls counted by kind (rows) and by the resource they are paid with (columns).</summary>
    public static GraphData<ResourceType> KindsByResource(IEnumerable<Card> scrolls) {
        GraphData<ResourceType> data = new GraphData<ResourceType>();
        foreach (CardType.Kind kind in new[] { CardType.Kind.CREATURE, CardType.Kind.STRUCTURE, CardType.Kind.SPELL, CardType.Kind.ENCHANTMENT }) {
            data[kind] = new Dictionary<ResourceType, int>();
            foreach (ResourceType resource in Enum.GetValues(typeof(ResourceType))) {
                if (resource.isResource()) {
                    data[kind][resource] = 0;
                }
            }
        }
        foreach (Card card in scrolls) {
            CardType type = card.getCardType();
            if (type != null && type.getResource().isResource()) {
                data[type.kind][type.getResource()]++;
            }
        }
        return data;
    }

    private void OnGUI() {
        float top = LobbyMenu.getMenuRect().yMax + 6f;
        int slot = 0;
        Func<Rect> next = () => new Rect(10f + 150f * slot++, top, 140f, 30f);
        if (tournament != null) {
            tournament.DrawTopbar(next);
        }
        else if (keep != null) {
            keep.DrawTopbar(next);
        }
        else {
            DrawTopbar(next);
        }

        Rect book = new Rect(10f, top + 40f, Screen.width * 0.45f, Screen.height - top - 100f);
        Rect tableArea = new Rect(book.xMax + 20f, book.y, Screen.width - book.xMax - 30f, book.height);
        if (tournament != null) {
            tournament.Layout(tableArea, new Vector2(Row * 6f, Row));
            tournament.DrawZone(zoneGui);
        }
        if (Browsing) {
            DrawCollection(book);
        }
        DrawTable(tableArea);
        if (tournament != null) {
            tournament.DrawLabels(book);
        }

        Rect status = new Rect(10f, Screen.height - 50f, Screen.width - 20f, 36f);
        if (tournament != null) {
            tournament.DrawStatus(status);
        }
        else if (keep != null) {
            keep.DrawStatus(status);
        }
        else {
            GUI.Label(status, (loadedDeckName ?? "New deck") + ": " + TournamentTable.Scrolls(table.Count), GUI.skin.label);
        }
    }

    private void DrawTopbar(Func<Rect> next) {
        if (LobbyMenu.drawButton(next(), "Load Deck")) {
            ShowSavedDecks();
        }
        if (LobbyMenu.drawButton(next(), "Clear Table")) {
            ClearTable();
        }
        if (LobbyMenu.drawButton(next(), "Add Scrolls")) {
            AddScrolls();
        }
        if (LobbyMenu.drawButton(next(), "Save Deck")) {
            App.Popups.ShowTextEntry(this, SavePopup, "Save deck", "The deck is saved under this name.", "Save", "Cancel", loadedDeckName);
        }
        if (LobbyMenu.drawButton(next(), "Statistics")) {
            statsOpen = !statsOpen;
        }
    }

    /// <summary>The search line with the filter dropdown, the scrolls it shows, and the plaques of the active filters.</summary>
    private void DrawCollection(Rect book) {
        Rect name = new Rect(book.x, book.y, book.width - 130f, Row);
        search.Query.Name = GUI.TextField(name, search.Query.Name, GUI.skin.textField);
        Rect anchor = new Rect(name.xMax + 10f, book.y, 120f, Row);
        if (LobbyMenu.drawButton(anchor, "Filters")) {
            filtersOpen = !filtersOpen;
        }

        // Nothing under the open dropdown takes the mouse; the dropdown is drawn over the list.
        Rect cover = filtersOpen ? filterPanel : new Rect();
        Rect list = new Rect(book.x, anchor.yMax + 8f, book.width, book.height - Row * 3f);
        List<Card> shown = ShownCollection();
        GUI.enabled = !cover.Contains(Event.current.mousePosition);
        collectionScroll = GUI.BeginScrollView(list, collectionScroll, new Rect(0f, 0f, list.width - 20f, shown.Count * Row));
        for (int i = 0; i < shown.Count; i++) {
            if (CardRow(new Rect(0f, i * Row, list.width - 20f, Row - 2f), shown[i], "")) {
                table.Add(shown[i]);
            }
        }
        GUI.EndScrollView();
        GUI.enabled = true;

        Rect scrollbar = new Rect(book.center.x - book.width * 0.15f, book.yMax - 12f, book.width * 0.3f, 12f);
        search.DrawPlaques(book, scrollbar, cover);
        if (filtersOpen) {
            filterPanel = search.DrawPanel(anchor);
        }
    }

    private void DrawTable(Rect area) {
        if (decks != null) {
            for (int i = 0; i < decks.Count; i++) {
                if (LobbyMenu.drawButton(new Rect(area.x, area.y + i * Row, area.width * 0.6f, Row - 2f), decks[i].name)) {
                    App.Communicator.send(new DeckCardsMessage(decks[i].name));
                    decks = null;
                    return;
                }
            }
            if (LobbyMenu.drawButton(new Rect(area.x, area.y + decks.Count * Row, area.width * 0.6f, Row - 2f), "Cancel")) {
                decks = null;
            }
            return;
        }
        Rect list = new Rect(area.x, area.y, area.width, statsOpen ? area.height * 0.6f : area.height);
        bool moves = tournament != null && tournament.CanMoveScrolls;
        bool returns = tournament == null || tournament.CanReturnScrolls;
        tableScroll = GUI.BeginScrollView(list, tableScroll, new Rect(0f, 0f, list.width - 20f, table.Count * Row));
        Card[] scrolls = table.ToArray();
        for (int i = 0; i < scrolls.Length; i++) {
            Card card = scrolls[i];
            Rect row = new Rect(0f, i * Row, list.width - 20f - (moves && returns ? Row : 0f), Row - 2f);
            bool sideboard = tournament != null && tournament.InSideboard(card);
            if (CardRow(row, card, sideboard ? "  [sideboard]" : "")) {
                if (moves) {
                    // Dropped on the other zone: a deck scroll goes to the sideboard, a sideboard scroll to the deck.
                    tournament.Dropped(card.getId(), (sideboard ? tournament.DeckStacks : tournament.SideboardStacks).center.x);
                }
                else if (returns) {
                    table.Remove(card);
                }
            }
            if (moves && returns && GUI.Button(new Rect(row.xMax, row.y, Row, row.height), "x", GUI.skin.button)) {
                table.Remove(card);
            }
        }
        GUI.EndScrollView();

        Statistics = statsOpen && tournament == null && keep == null ? KindsByResource(table) : null;
        if (Statistics != null) {
            new TypeDistTable(GUI.skin, new Rect(area.x, list.yMax + 10f, area.width, area.yMax - list.yMax - 10f), Statistics).Draw();
        }
    }

    /// <summary>A scroll's line: its picture, and a button with its name and cost; its tooltip shows while the mouse is over it.</summary>
    private static bool CardRow(Rect rect, Card card, string note) {
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.height * 1.4f, rect.height), App.AssetLoader.LoadCardImage(card.getCardImage()), ScaleMode.ScaleAndCrop);
        Rect button = new Rect(rect.x + rect.height * 1.5f, rect.y, rect.width - rect.height * 1.5f, rect.height);
        if (button.Contains(Event.current.mousePosition)) {
            App.Tooltip.setText(Describe(card.getCardType()));
        }
        return GUI.Button(button, card.getName() + "  (" + card.getCostTotal() + ")" + note, GUI.skin.button);
    }

    /// <summary>A scroll's tooltip: its name, kind and sub types, its text, and a help box for each sub type the server explains.</summary>
    public static string Describe(CardType type) {
        StringBuilder text = new StringBuilder(type.name).Append('\n').Append(type.kind);
        if (!string.IsNullOrEmpty(type.subTypesStr)) {
            text.Append(": ").Append(type.subTypesStr);
        }
        text.Append('\n').Append(type.description);
        foreach (KeywordDescription box in SubTypeKeywords.For(type.name, type.subTypesStr, MappedStringManager.getInstance().get)) {
            text.Append("\n\n").Append(box.keyword).Append(": ").Append(box.description);
        }
        return text.ToString();
    }

    public void PopupOk(string popupType, string choice) {
        if (popupType == SavePopup && !string.IsNullOrWhiteSpace(choice)) {
            savingAs = choice.Trim();
            App.Communicator.send(DeckSave(savingAs, table));
        }
    }

    public void PopupCancel(string popupType) {
    }
}

/// <summary>The player's scrolls: asked for with no fields, answered with every scroll the player owns.</summary>
public class LibraryViewMessage : LobbyMessage {
    [ServerToClient]
    public List<Card> cards;
}
