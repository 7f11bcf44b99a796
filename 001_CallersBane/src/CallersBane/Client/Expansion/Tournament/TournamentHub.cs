using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
  /// <summary>
  /// The client's half of the tournament: the state the server keeps up to date, an invitation
  /// when there is something to decide, and the panel those invitations and the lobby's own
  /// Tournament button both lead to.
  /// </summary>
  public sealed class TournamentHub : MonoBehaviour, ICommListener, ITournamentDeckHub
  {
    public TournamentModel Model { get; } = new TournamentModel();

    private string waiting;
    private bool wasPanelShown;

    /// <summary>Which mode the next run of the deck builder is being opened in.</summary>
    private TournamentDeckMode? deckBuilderMode;
    private bool deckBuilderForTournament;
    private TournamentCheckInMessage checkInAfterSave;

    /// <summary>Whether the lobby should show the tournament panel.</summary>
    public bool PanelOpen { get; set; }

    private readonly HashSet<string> told = new HashSet<string>();

    private void Start()
    {
      App.Communicator.addListener(this);
    }

    private void OnDestroy()
    {
      if (App.Communicator != null) App.Communicator.removeListener(this);
    }

    public void handleMessage(Message msg)
    {
      if (msg is TournamentInfoMessage info)
      {
        // Stamped with the time it arrived, which countdowns are measured from.
        Model.Update(info.tournament, Time.realtimeSinceStartup);
        return;
      }
      // A refused tournament operation.
      if (msg is FailMessage fail && fail.op != null && fail.op.StartsWith("Tournament"))
      {
        // Shown to the player as the server worded it.
        App.Popups.ShowOk(new OkCancelCallback(null, null), "tournament", "Tournament", fail.info, "OK");
        return;
      }
      // The deck saved, so the check-in can go off.
      if (msg is OkMessage ok && ok.isType(typeof(DeckSaveMessage)) && checkInAfterSave != null)
      {
        // Sent once, then cleared, so a later deck save cannot check in again.
        Send(checkInAfterSave);
        checkInAfterSave = null;
        return;
      }
      if (msg is FailMessage refused && refused.isType(typeof(DeckSaveMessage)) && checkInAfterSave != null)
      {
        // Cleared, so a later ordinary save does not trigger a check-in.
        checkInAfterSave = null;
        App.Popups.ShowOk(new OkCancelCallback(null, null), "tournament", "Check in",
                "Your deck could not be saved: " + refused.info, "OK");
      }
    }

    public void onConnect(OnConnectData data) { }

    private void Update()
    {
      if (App.InviteManager == null) return;
      // While the tournament's own screens are up, its invitations are cleared.
      var shown = (SceneLoader.getScene() == "_Lobby" && PanelOpen)
        || (SceneLoader.getScene() == "_DeckBuilderView" && deckBuilderForTournament);
      // Invites are cleared only on the frame the screens appear, not on every frame.
      if (shown && !wasPanelShown) App.InviteManager.clearInviteListTyped(Invite.InviteType.TOURNAMENT);
      wasPanelShown = shown;

      var notice = Model.Notice();
      var key = notice?.Key;
      // Acts only when the notice changes.
      if (key == waiting) return;
      waiting = key;
      App.InviteManager.clearInviteListTyped(Invite.InviteType.TOURNAMENT);
      // told makes each notice an invitation at most once. A notice that arrives while the screens
      // are up is marked as told without being shown.
      if (notice != null && told.Add(notice.Key) && !shown)
        App.InviteManager.addInvite(notice.Label, notice.Text, Invite.InviteType.TOURNAMENT);
    }

    public void OpenPanel()
    {
      PanelOpen = true;
      if (SceneLoader.getScene() != "_Lobby") SceneLoader.loadScene("_Lobby");
    }

    /// <summary>
    /// Sends a message about the tournament, only where the server offers tournaments.
    /// </summary>
    private void Send(Message message)
    {
      if (Model.ServerHasTournaments) App.Communicator.send(message);
    }

    public void SignUp() => Send(new TournamentSignUpMessage());

    public void Withdraw() => Send(new TournamentWithdrawMessage());

    public void Ready() => Send(new TournamentReadyMessage());

    /// <summary>
    /// Saves the deck first, then asks the server to check it in — in that order, so a tournament
    /// never counts a deck the account does not have. The reply to the save, good or refused, is
    /// what sends it on.
    /// </summary>
    public void CheckIn(Message deckSave, string deck, string[] sideboard)
    {
      // Without tournaments on the server, not even the deck is saved.
      if (!Model.ServerHasTournaments) return;
      checkInAfterSave = new TournamentCheckInMessage(deck, sideboard);
      App.Communicator.send(deckSave);
    }

    public void Swap(string[] deck, string[] sideboard) =>
      Send(new TournamentSideboardMessage(deck, sideboard));

    public void SetNecklaceHidden(bool hidden) =>
      App.Communicator.send(new TournamentNecklaceMessage(hidden));

    public void Spectate(long gameId) =>
      App.Communicator.send(new SpectateGameRequestMessage(gameId));

    /// <summary>
    /// Opens the deck builder in one of the three shapes a tournament wants.
    /// </summary>
    public void OpenDeckBuilder(TournamentDeckMode mode)
    {
      if (Model.State == null) return;
      deckBuilderMode = mode;
      SceneLoader.loadScene("_DeckBuilderView");
    }

    /// <summary>
    /// The mode the deck builder's table and buttons should take — taken once, so an ordinary
    /// run of the builder is never borrowed.
    /// </summary>
    public TournamentDeckBuilder TakeDeckBuilder()
    {
      var mode = deckBuilderMode;
      // Cleared, so the mode is used by one run of the builder only.
      deckBuilderMode = null;
      // A mode with no state yet gives an ordinary run.
      deckBuilderForTournament = mode.HasValue && Model.State != null;
      return deckBuilderForTournament ? new TournamentDeckBuilder(this, mode.Value) : null;
    }
  }
}
