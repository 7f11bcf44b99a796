/*
 * Runs the tournament versions of the deck builder scene. It builds a TournamentTable from the
 * hub's state: empty for check-in, and the checked-in deck and sideboard otherwise. It feeds the
 * live table's scrolls into that table every frame and turns drops, button presses and popup
 * answers into hub calls. Begin must be given the scene's table before CheckIn, Ready,
 * AskToCheckIn or the topbar's actions run, since they all use deckBuilder. Layout must run before
 * drops are placed or the zones are drawn. When Passed reports the screen is done, Update leaves
 * once through the hub's panel, and the left flag stops it repeating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gui3D = Gui.Gui3D;

namespace CallersBane.Client.Expansion.Tournament
{
  /// <summary>
  /// The deck builder in a tournament's three shapes. Check-in builds on the collection; the other
  /// two lay the deck you checked in with out in two zones, deck and sideboard.
  /// </summary>
  public sealed class TournamentDeckBuilder : IOkStringCancelCallback, ICancelCallback, IOkStringCallback
  {
    public const string DefaultDeckName = "Tournament deck";

    /// <summary>
    /// Popup type for the name entry; PopupOk checks it so that only this popup's OK starts a
    /// check-in.
    /// </summary>
    private const string NamePopup = "tournamentdeckname";

    /// <summary>
    /// Depth used only while the sideboard frame is drawn; DrawZone restores the previous depth
    /// afterwards.
    /// </summary>
    private const float ZoneFrameDepth = 945f;

    private static readonly Color Caption = new Color(0.8156863f, 0.63529414f, 0.37254903f);

    private readonly ITournamentDeckHub hub;
    private IDeckBuilderTable deckBuilder;
    private TableZones zones;
    /// <summary>
    /// Set by Leave; without it Update would call Leave again on every frame while Passed stays
    /// true.
    /// </summary>
    private bool left;

    private GUIStyle heading, hint, status;

    private readonly GlowButton mainButton = new GlowButton();

    public TournamentDeckBuilder(ITournamentDeckHub hub, TournamentDeckMode mode)
    {
      this.hub = hub ?? throw new ArgumentNullException("hub");
      // The constructor throws when no state has arrived. A missing player record becomes an empty
      // TournamentMe, so deck and sideboard are then null.
      var state = hub.Model.State ?? throw new InvalidOperationException("The tournament's state has not arrived.");
      var me = state.me ?? new TournamentMe();
      // Check-in starts from nothing, while swap and viewing start from the deck and sideboard on
      // record.
      Table = mode == TournamentDeckMode.CheckIn
        ? new TournamentTable(mode, state.minDeck, state.maxSideboard, null, null)
        : new TournamentTable(mode, state.minDeck, state.maxSideboard, me.deck, me.sideboard);
    }

    public TournamentTable Table { get; }
    public TournamentDeckMode Mode => Table.Mode;

    /// <summary>Only check-in browses the collection; the others work from the saved deck alone.</summary>
    public bool UsesCollection => Mode == TournamentDeckMode.CheckIn;

    public int DeckSize => Table.DeckSize;
    public bool CanMoveScrolls => Table.CanMoveScrolls;
    public bool CanReturnScrolls => Table.CanReturnScrolls;

    /// <summary>
    /// Both rects stay at zero until Layout has run.
    /// </summary>
    public Rect DeckStacks => zones != null ? zones.DeckStacks : default(Rect);
    public Rect SideboardStacks => zones != null ? zones.SideboardStacks : default(Rect);

    /// <summary>Whether the screen is done with and can be left.</summary>
    public bool Passed
    {
      get
      {
        var state = hub.Model.State;
        var me = state == null ? null : state.me;
        // With no player record there is nothing left to do here, so the screen counts as passed.
        if (me == null) return true;
        switch (Mode)
        {
          case TournamentDeckMode.CheckIn:
            // Check-in is over once the phase leaves CHECKIN, or the player is not signed up, or
            // has already checked in.
            return state.state != "CHECKIN" || !me.signedUp || me.checkedIn;
          case TournamentDeckMode.Swap:
            // Swapping ends when the tournament stops running or the server no longer offers a
            // swap.
            return !hub.Model.IsRunning || !me.canSwap;
          default:
            // The viewing mode only passes when no deck is on record.
            return me.deck == null;
        }
      }
    }

    /// <summary>Whether this card is in the sideboard.</summary>
    public bool InSideboard(Card card) => Table.InSideboard(card);

    public void Begin(IDeckBuilderTable table)
    {
      deckBuilder = table ?? throw new ArgumentNullException("table");
      // Check-in builds on whatever it kept; the others lay the saved deck out.
      if (!UsesCollection) table.ShowScrolls(Table.Registered.ToList());
    }

    /// <summary>
    /// Recomputed on every call from the table's rect and the card size.
    /// </summary>
    public void Layout(Rect table, Vector2 card) => zones = new TableZones(table, card);

    public void Loaded() => Table.Reset();

    public void Dropped(long cardId, float x)
    {
      // Drops before Layout are ignored; the drop's x decides between the deck and sideboard
      // zones.
      if (zones != null) Table.Place(cardId, zones.InSideboard(x));
    }

    /// <summary>How many scrolls the deck zone holds.</summary>
    public int DeckCount(IEnumerable<Card> table) => Table.Deck(table).Count;

    /// <summary>Called every frame that the builder is on the screen.</summary>
    public void Update()
    {
      // Keeps the table in step with the scene before Passed is checked.
      if (deckBuilder != null) Table.Keep(deckBuilder.TableScrolls);
      // Once there is nothing left to do here, the screen is left.
      if (!left && Passed) Leave();
    }

    #region Check in

    /// <summary>
    /// Saves the live table under the given name and checks in with it; the check-in goes off
    /// once the save has been accepted.
    /// </summary>
    public bool CheckIn(string name)
    {
      var registered = deckBuilder.TableScrolls.ToList();
      // Outside check-in, or with any problem on the table, nothing is sent and the caller gets
      // false.
      if (Mode != TournamentDeckMode.CheckIn || Table.Problems(registered).Count > 0) return false;

      var deck = Table.Deck(registered);
      var sideboard = Table.Sideboard(registered);
      // A blank or all-whitespace name falls back to the default; any other name is trimmed, so "
      // Fire  " becomes "Fire".
      var cardName = string.IsNullOrWhiteSpace(name) ? DefaultDeckName : name.Trim();
      // The deck save covers only the deck zone, and the sideboard goes as id strings. The hub
      // sends the save first and the check-in only after the save is accepted.
      hub.CheckIn(deckBuilder.DeckSave(cardName, deck), cardName, Ids(sideboard));
      return true;
    }

    #endregion
    #region Swap

    /// <summary>
    /// Sends the swaps if the table has changed, then says ready and leaves.
    /// </summary>
    public bool Ready()
    {
      var registered = deckBuilder.TableScrolls.ToList();
      if (Mode != TournamentDeckMode.Swap || Table.Problems(registered).Count > 0) return false;
      // Swaps are only sent when the table differs from what is registered; an unchanged table
      // goes straight to ready.
      if (Table.Changed(registered)) hub.Swap(Ids(Table.Deck(registered)), Ids(Table.Sideboard(registered)));
      hub.Ready();
      // Leaving here sets left, so Update will not leave a second time.
      Leave();
      return true;
    }

    private void Leave()
    {
      left = true;
      hub.OpenPanel();
    }

    private static string[] Ids(IEnumerable<Card> cards)
    {
      // Each card is identified by its id's decimal text.
      return cards.Select(c => c.getId().ToString()).ToArray();
    }

    #endregion
    #region Drawing

    /// <summary>The button group's buttons, in order.</summary>
    public void DrawTopbar(Func<Rect> next)
    {
      // Each call to next gives the rect of the next button, so the order of the calls below is
      // the order on screen.
      if (next == null) throw new ArgumentNullException("next");
      switch (Mode)
      {
        case TournamentDeckMode.CheckIn:
          if (LobbyMenu.drawButton(next(), "Load Deck")) deckBuilder.ShowSavedDecks();
          if (LobbyMenu.drawButton(next(), "Clear Table")) deckBuilder.ClearTable();
          if (LobbyMenu.drawButton(next(), "Add Scrolls")) deckBuilder.AddScrolls();
          // The main button only opens the name popup; the check-in itself waits for the popup's
          // OK.
          if (mainButton.Draw(next(), "Check In")) AskToCheckIn();
          break;
        case TournamentDeckMode.Swap:
          if (LobbyMenu.drawButton(next(), "Undo Swaps"))
            deckBuilder.ShowScrolls(Table.Registered.ToList());
          // Ready only runs on a press. When it refuses, the problems are shown under the button's
          // name.
          if (mainButton.Draw(next(), "Ready") && !Ready())
            ShowProblems("Ready");
          break;
      }
    }

    /// <summary>What still has to be done, with a way back, along the bottom.</summary>
    public void DrawStatus(Rect area)
    {
      MakeStyles();
      var height = area.height;
      // The Back button is 3.2 heights wide and sits at the right edge; with a height of 40 it is
      // 128 wide, starting at xMax - 128.
      var back = new Rect(area.xMax - height * 3.2f, area.y, height * 3.2f, height);
      if (LobbyMenu.drawButton(back, "Back")) hub.OpenPanel();

      Color color;
      var label = StatusLine(out color);
      // The status text fills the space left of Back, less a gap of 0.4 heights.
      ShadowLabel(new Rect(area.x, area.y, back.x - height * 0.4f - area.x, height), label, status, color);
    }

    private string StatusLine(out Color color)
    {
      var model = hub.Model;
      var state = model.State;
      var me = state?.me ?? new TournamentMe();
      var now = Time.realtimeSinceStartup;
      color = Color.white;
      switch (Mode)
      {
        case TournamentDeckMode.CheckIn:
          return state == null ? "" :
            "Check-in closes in " + TournamentModel.Clock(model.SecondsUntil(state.startsAt, now));
        case TournamentDeckMode.Swap:
          // A readyBy of zero or less means there is nothing to wait for, so the line stays empty.
          if (me.readyBy <= 0) return "";
          var left = model.SecondsUntil(me.readyBy, now);
          // Under a minute left, the line turns to the warning colour.
          if (left < 60) color = PanelStyles.Warning;
          return "Be ready within " + TournamentModel.Clock(left) + ", or you forfeit";
        default:
          return (string.IsNullOrEmpty(me.deckName) ? "Your deck" : me.deckName)
            + ": locked for the tournament";
      }
    }

    /// <summary>The frame around the sideboard zone.</summary>
    public void DrawZone(Gui3D gui)
    {
      if (zones == null || gui == null) return;
      var old = gui.getDepth();
      gui.setDepth(ZoneFrameDepth);
      new ScrollsFrame(Frame)
        .SetGui(gui)
        .AddNinePatch(ScrollsFrame.Border.DARK_CURVED, NinePatch.Patches.CENTER)
        .Draw();
      gui.setDepth(old);
    }

    /// <summary>The words on the frame — drawn after the scene's own surface, so they stay on top.</summary>
    public void DrawLabels(Rect collection)
    {
      if (zones == null || deckBuilder == null) return;
      MakeStyles();
      var table = deckBuilder.TableScrolls.ToList();
      var sideboard = Table.Sideboard(table).Count;
      var frame = Frame;
      var titleHeight = heading.fontSize * 1.4f;
      // Going over the limit is only flagged in check-in; the other modes show just the count.
      var over = Mode == TournamentDeckMode.CheckIn && sideboard > Table.MaxSideboard;
      var capacity = Mode == TournamentDeckMode.CheckIn
        ? sideboard + " / " + Table.MaxSideboard
        : sideboard.ToString();
      ShadowLabel(new Rect(frame.x, frame.y + titleHeight * 0.15f, frame.width, titleHeight),
              "Sideboard  " + capacity, heading, over ? PanelStyles.Warning : Color.white);

      if (sideboard == 0)
        ShadowLabel(Inset(frame, 0.12f),
                Mode == TournamentDeckMode.CheckIn
                  ? "Drop up to " + TournamentTable.Scrolls(Table.MaxSideboard) + " here for your sideboard (optional)"
                  : "You checked in without a sideboard.",
                hint, Caption);
      // An empty table in check-in gets a hint across the deck stacks, at the frame's height.
      if (Mode == TournamentDeckMode.CheckIn && table.Count == 0)
        ShadowLabel(Inset(new Rect(DeckStacks.x, frame.y, DeckStacks.width, frame.height), 0.1f),
                "Load a deck, or drag scrolls from your collection onto the table: they make your deck.", hint, Caption);
      if (!UsesCollection)
      {
        var text = Mode == TournamentDeckMode.Swap
          ? "Drag scrolls between your deck and your sideboard: one out of the deck for each one in, so that it keeps its "
            + TournamentTable.Scrolls(DeckSize) + ". Each new series starts again from the deck you checked in with."
          : "The deck and sideboard you play, locked for the tournament. Between the games of a series you can swap scrolls between them, one for one.";
        ShadowLabel(Inset(collection, 0.2f), text, hint, Caption);
      }
    }

    private Rect Frame
    {
      get
      {
        var frame = zones.SideboardFrame;
        // The frame's bottom is held to 92.5% of the screen height; on a 1000-pixel screen yMax is
        // at most 925.
        frame.yMax = Mathf.Min(frame.yMax, Screen.height * 0.925f);
        return frame;
      }
    }

    /// <summary>
    /// Trims the given share of the width from each side; a share of 0.2 on a width of 500 gives x
    /// + 100 and a width of 300.
    /// </summary>
    private static Rect Inset(Rect r, float share) =>
      new Rect(r.x + r.width * share, r.y, r.width * (1f - 2f * share), r.height);

    private void AskToCheckIn()
    {
      var registered = deckBuilder.TableScrolls.ToList();
      if (Table.Problems(registered).Count > 0) { ShowProblems("Check in"); return; }
      var deckSize = Table.Deck(registered).Count;
      // Whatever is not in the deck zone is counted as sideboard.
      var sideboardSize = registered.Count - deckSize;
      var body = "Your deck of " + TournamentTable.Scrolls(deckSize) + " is saved under this name, then checked in "
        + (sideboardSize == 0
          ? "without a sideboard: without one you can't swap scrolls between games."
          : "with a sideboard of " + TournamentTable.Scrolls(sideboardSize) + ".")
        + " Both are locked for the tournament.";
      // Suggests the name of the loaded deck, or the default when none was loaded.
      var suggested = string.IsNullOrEmpty(deckBuilder.LoadedDeckName)
        ? DefaultDeckName : deckBuilder.LoadedDeckName;
      App.Popups.ShowTextEntry(this, NamePopup, "Check in", body, "Check in", "Cancel", suggested);
    }

    private void ShowProblems(string header)
    {
      // Problems are read again here; the popup only appears if there are any.
      var problems = Table.Problems(deckBuilder.TableScrolls);
      if (problems.Count > 0)
        App.Popups.ShowOk(new OkCancelCallback(null, null), "tournamentdeck", header, string.Join("\n", problems), "OK");
    }

    public void PopupOk(string popupType, string choice)
    {
      // The choice is the text entered in the popup; CheckIn's result is not used here.
      if (popupType == NamePopup) CheckIn(choice);
    }

    public void PopupCancel(string popupType) { }

    private void MakeStyles()
    {
      // The styles are made once, and hint and status start as copies of heading.
      if (heading == null)
      {
        heading = new GUIStyle
        {
          font = (Font)ResourceManager.Load("Fonts/HoneyMeadBB_bold", typeof(Font)),
          alignment = TextAnchor.MiddleCenter,
          wordWrap = false
        };
        hint = new GUIStyle(heading) { wordWrap = true };
        status = new GUIStyle(heading) { alignment = TextAnchor.MiddleRight };
      }
      // Font sizes follow the screen height on every call; at 1080 they come out as 32, 28 and 27.
      var size = Screen.height;
      heading.fontSize = Mathf.RoundToInt(size / 34f);
      hint.fontSize = Mathf.RoundToInt(size / 38f);
      status.fontSize = Mathf.RoundToInt(size / 40f);
    }

    private static void ShadowLabel(Rect r, string text, GUIStyle style, Color color)
    {
      // The shadow is offset 1 pixel up to size 30 and 2 above that. A black copy is drawn first,
      // then the coloured text on top, and the style keeps that colour afterwards.
      var shadow = style.fontSize <= 30 ? 1f : 2f;
      style.normal.textColor = Color.black;
      GUI.Label(new Rect(r.x + shadow, r.y + shadow, r.width, r.height), text, style);
      style.normal.textColor = color;
      GUI.Label(r, text, style);
    }

    #endregion
  }
}
