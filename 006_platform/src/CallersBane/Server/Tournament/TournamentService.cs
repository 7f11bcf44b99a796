/*
 * Coordinates a recurring tournament over injected store, player, game and clock services, holding
 * the open event in current and the most recently closed one in last. Every state change happens
 * inside lock(gate): the method changes the event, writes through store and calls store.Commit
 * before the lock is released. Messages to players and the Changed event are queued as closures in
 * an after list, with the values they need copied out while the lock was held. Run executes that
 * list only once the lock is released. Step drives the progress that depends on time, the player
 * and admin methods drive the rest, and reports of games starting and ending arrive through
 * GameStarted and GameEnded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using java.lang;
using CallersBane.Gameplay;

namespace CallersBane.Server.Tournament;

/// <summary>
/// Runs the weekly tournament. Changes are saved and committed under the lock; the messages
/// they cause are drawn from the state inside it and sent after the commit.
/// </summary>
public sealed class TournamentService : ITournamentGameHooks
{
    private readonly ITournamentStore store;
    private readonly ITournamentPlayers players;
    private readonly ITournamentGames games;
    private readonly IClock clock;
    /// <summary>
    /// Passed into every event call that takes it: Advance, GameGone, GameEnded, Award and
    /// Disqualify.
    /// </summary>
    private readonly JavaRandom random;
    /// <summary>
    /// Called on each EntryFee read, so the fee follows the multiplier at the moment of sign-up.
    /// </summary>
    private readonly Func<float> goldMultiplier;
    /// <summary>
    /// The open event, or null between events; set by Open or Recover and cleared by Finished and
    /// Cancelled.
    /// </summary>
    private TournamentEvent current;
    /// <summary>
    /// The most recently finished or cancelled event, used by Status and Read, and by OpenScheduled
    /// to avoid reopening the same start.
    /// </summary>
    private TournamentEvent last;
    /// <summary>
    /// Guards current, last, qualified and counted; every method here that reads or changes them
    /// takes it first.
    /// </summary>
    private readonly object gate = new object();
    /// <summary>
    /// Profiles that have met MinRankedWins once; nothing here removes them, so they skip every
    /// later check.
    /// </summary>
    private readonly HashSet<int> qualified = new HashSet<int>();
    /// <summary>
    /// The last ranked-win count read for each profile, with the time it was read; reused for up to
    /// a minute when fresh is false, and dropped once the profile qualifies.
    /// </summary>
    private readonly Dictionary<int, (int wins, long at)> counted = new Dictionary<int, (int wins, long at)>();

    public TournamentService(TournamentSettings settings,
                             ITournamentStore store,
                             ITournamentPlayers players,
                             ITournamentGames games,
                             IClock clock,
                             JavaRandom random,
                             Func<float> goldMultiplier = null)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.players = players ?? throw new ArgumentNullException(nameof(players));
        this.games = games ?? throw new ArgumentNullException(nameof(games));
        this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        this.random = random ?? throw new ArgumentNullException(nameof(random));
        // Without a multiplier the fee stays at the configured amount.
        this.goldMultiplier = goldMultiplier ?? (() => 1f);
        Schedule = new TournamentSchedule(settings);
    }

    public TournamentSettings Settings { get; }

    /// <summary>The entry fee, as the economy has marked it just now.</summary>
    public int EntryFee => (int) System.Math.Round(System.Math.Max(0, Settings.EntryFee) * goldMultiplier());

    public TournamentSchedule Schedule { get; }

    /// <summary>
    /// Raised only after the lock is released, on the thread that made the change.
    /// </summary>
    public event Action Changed;

    // ------------------------------------------------------------ gate-width reads

    /// <summary>
    /// Reads the current and last event together while the lock is held, so the reader
    /// never sees a step half done.
    /// </summary>
    public T Read<T>(Func<TournamentEvent, TournamentEvent, long, T> read)
    {
        if (read == null)
            throw new ArgumentNullException(nameof(read));
        lock (gate)
            return read(current, last, clock.CurrentTimeMillis());
    }

    /// <summary>True while the player's current match is unfinished. They must start nothing else.</summary>
    public bool IsBusy(int profileId)
    {
        lock (gate)
            return current?.Phase == TournamentPhase.RUNNING && current.CurrentMatch(profileId) != null;
    }

    // ------------------------------------------------------------ startup and sweeps

    /// <summary>
    /// After a restart: an open event is put back where it was, or cancelled and refunded if
    /// it was mid-game, since those games were lost with the process.
    /// </summary>
    public void Recover()
    {
        // Collects messages to send once the lock is released.
        var after = new List<Action>();
        lock (gate)
        {
            var record = store.FindOpen();
            if (record == null)
                return;
            var ev = new TournamentEvent(record, store.Entrants(record.Id), Settings);
            // A RUNNING record is cancelled with every entrant refunded; an event in any other
            // phase resumes as current.
            if (record.Phase == TournamentPhase.RUNNING)
            {
                ev.Cancel("The server restarted during the tournament.", clock.CurrentTimeMillis());
                Cancelled(ev, after);
                store.Commit();
            }
            else
                current = ev;
        }
        Run(after);
    }

    /// <summary>
    /// One pass of the clock: open the next event when its time comes, then let the current
    /// one advance. The commit comes last, after every change.
    /// </summary>
    public void Step()
    {
        // A single timestamp serves the whole pass, so opening, advancing and handling lost games
        // agree.
        long now = clock.CurrentTimeMillis();
        var after = new List<Action>();
        lock (gate)
        {
            if (current == null)
                OpenScheduled(now, after);
            // This is a separate test, not an else: an event opened just now is advanced in the
            // same pass.
            if (current != null)
                Apply(current.Advance(now, random), after);
            // LostGames is evaluated once, before the loop; each match still PLAYING whose game
            // the game service no longer holds is reported as gone.
            foreach (var match in LostGames())
                Apply(current.GameGone(match.Id, match.GameId, now, random), after);
            // The commit runs on every pass, even when nothing changed.
            store.Commit();
        }
        Run(after);
    }

    // Matches still marked as playing whose game no longer exists.
    private List<BracketMatch> LostGames() =>
        current?.Bracket?.Matches.Where(m => m.State == MatchState.PLAYING && !games.HasGame(m.GameId)).ToList()
        ?? new List<BracketMatch>();

    /// <summary>
    /// Opens the event for the next scheduled start once its sign-up time has come. It does nothing
    /// if last or the store's last closed record already has that StartsAt, so a slot that finished
    /// or was cancelled is not opened again, even after a restart.
    /// </summary>
    private void OpenScheduled(long now, List<Action> after)
    {
        long start = Schedule.NextStart(now);
        if (now < Schedule.SignupAt(start) || last?.Record.StartsAt == start || store.FindLastClosed()?.StartsAt == start)
            return;
        Open(new TournamentRecord
        {
            SignupAt = Schedule.SignupAt(start),
            CheckinAt = Schedule.CheckinAt(start),
            StartsAt = start,
            Phase = TournamentPhase.SIGNUP
        }, now, after);
    }

    /// <summary>
    /// Inserts the record and makes it current with no entrants, then queues the announcement; the
    /// caller commits.
    /// </summary>
    private void Open(TournamentRecord record, long now, List<Action> after)
    {
        store.Insert(record);
        current = new TournamentEvent(record, null, Settings);
        // Minutes until the start, rounded up: 90,001 ms gives (90,001 + 59,999) / 60,000 = 2. Max
        // keeps the result at least 1 when the start is now or past.
        long minutes = System.Math.Max(1, (record.StartsAt - now + 59_999) / 60_000);
        after.Add(() => players.Announce($"Sign-up for the weekly tournament is open: it starts in {Plural(minutes, "minute")}. Sign up in the Arena."));
        after.Add(OnChanged);
    }

    /// <summary>
    /// Turns one set of flags from the event into store writes and queued messages, in this order:
    /// check-in opening, cancellation, start with refunds for those who did not check in, ready
    /// calls, then finishing. A null or empty set does nothing, not even Changed.
    /// </summary>
    private void Apply(TournamentChanges changes, List<Action> after)
    {
        if (changes == null || !changes.Any)
            return;
        var ev = current;
        if (changes.CheckinOpened)
        {
            store.Update(ev.Record);
            // Copied while the lock is held, so the later message goes to those who were waiting
            // at this moment.
            var waiting = ev.Entrants.Where(x => !x.CheckedIn).Select(x => x.ProfileId).ToList();
            after.Add(() =>
            {
                foreach (int id in waiting)
                    players.Tell(id, $"Check-in for the weekly tournament is open for {Plural(Settings.CheckinMinutes, "minute")}: check in from the Arena with your deck and sideboard.");
            });
        }
        if (changes.Cancelled)
        {
            Cancelled(ev, after);
            // Cancelled closes the event and queues its own Changed, so the remaining steps are
            // skipped.
            return;
        }
        if (changes.Started)
        {
            store.Update(ev.Record);
            int count = ev.Record.Players;
            // Refund gives the gold at once, under the lock; only the messages wait until later.
            var missed = Refund(ev.Entrants.Where(x => !x.CheckedIn));
            after.Add(() =>
            {
                players.Announce($"The weekly tournament has started with {count} players.");
                foreach ((int id, int fee) in missed)
                    players.Tell(id, $"You didn't check in for the weekly tournament, so you aren't playing in it: your entry fee of {fee} gold was refunded.");
            });
        }
        foreach (var match in changes.ReadyChecks)
        {
            // Copied out of the match first, so the closure does not read the match after the lock
            // is released.
            int a = match.Player(0), b = match.Player(1), game = match.GameNo;
            after.Add(() =>
            {
                // Take both players out of any other queue before calling them.
                games.LeaveQueues(a);
                games.LeaveQueues(b);
                players.Tell(a, ReadyText(b, game));
                players.Tell(b, ReadyText(a, game));
            });
        }
        if (changes.Finished)
            Finished(ev, after);
        after.Add(OnChanged);
    }

    /// <summary>
    /// The game number is named only from game 2 on. Seconds round up to whole minutes: 300 gives
    /// 359 / 60 = 5, and 90 gives 149 / 60 = 2.
    /// </summary>
    private string ReadyText(int opponent, int game) =>
        $"Your tournament match against {players.Name(opponent)} is ready" + (game > 1 ? $" for game {game}" : "") +
        $": be ready in the Arena within {Plural((Settings.ReadySeconds + 59) / 60, "minute")}, or you forfeit the match.";

    /// <summary>
    /// Pays each positive prize and saves every entrant. It writes a note naming the final's
    /// winner, or saying nobody won when Winner is 0 or less. The event then moves to last and
    /// current is cleared.
    /// </summary>
    private void Finished(TournamentEvent ev, List<Action> after)
    {
        int winner = ev.Bracket.Final.Winner;
        ev.Record.Note = winner > 0 ? $"Won by {players.Name(winner)}." : "Nobody won the final.";
        foreach (var entrant in ev.Entrants)
        {
            if (entrant.Prize > 0)
                players.GiveGold(entrant.ProfileId, entrant.Prize);
            store.Save(entrant);
        }
        store.Update(ev.Record);
        last = ev;
        current = null;
        // The prize list and the note are copied for the announcement made after the lock is
        // released.
        var prizes = ev.Entrants.Where(x => x.Prize > 0).Select(x => (x.ProfileId, x.Prize)).ToList();
        string note = ev.Record.Note;
        after.Add(() =>
        {
            players.Announce($"The weekly tournament is over. {note}");
            foreach ((int id, int prize) in prizes)
                players.Tell(id, $"Your share of the weekly tournament's prize pool: {prize} gold.");
        });
    }

    // Pays each entrant what is still owed of the fee, marks it refunded and saves every entrant.
    private List<(int id, int gold)> Refund(IEnumerable<EntrantRecord> entrants)
    {
        var paid = new List<(int id, int gold)>();
        foreach (var entrant in entrants)
        {
            // Only the part not yet refunded is paid: FeePaid 500 with Refunded 0 pays 500 and
            // sets Refunded to 500, so a second call pays nothing.
            int owed = entrant.FeePaid - entrant.Refunded;
            if (owed > 0)
            {
                players.GiveGold(entrant.ProfileId, owed);
                entrant.Refunded = entrant.FeePaid;
                paid.Add((entrant.ProfileId, owed));
            }
            // Every entrant is saved, whether or not anything was owed.
            store.Save(entrant);
        }
        return paid;
    }

    /// <summary>
    /// Refunds every entrant, sets the pool to zero and moves the event to last. Every signed-up
    /// player is told, with the refunded amount when there was one.
    /// </summary>
    private void Cancelled(TournamentEvent ev, List<Action> after)
    {
        var refunds = Refund(ev.Entrants);
        ev.Record.Pool = 0;
        store.Update(ev.Record);
        last = ev;
        current = null;
        var signedUp = ev.Entrants.Select(x => x.ProfileId).ToList();
        string note = ev.Record.Note;
        after.Add(() =>
        {
            players.Announce($"The weekly tournament was cancelled. {note}");
            foreach (var id in signedUp)
            {
                // FirstOrDefault gives 0 when this player received no refund, which leaves out the
                // refund sentence.
                int gold = refunds.Where(r => r.id == id).Select(r => r.gold).FirstOrDefault();
                players.Tell(id, $"The weekly tournament was cancelled. {note}" + (gold > 0 ? $" Your entry fee of {gold} gold was refunded." : ""));
            }
        });
        after.Add(OnChanged);
    }

    // ------------------------------------------------------------ player actions

    /// <summary>Sign up, taking the entry fee. Commits the fee and the sign-up together.</summary>
    public void SignUp(int profileId)
    {
        lock (gate)
        {
            if (current == null || !current.IsOpenForSignup)
                throw new TournamentException("There is no tournament to sign up for right now.");
            // MissingRequirement takes gate again; C# locks are re-entrant on the same thread, so
            // this call does not block.
            string missing = MissingRequirement(profileId);
            if (missing != null)
                throw new TournamentException(missing);
            long now = clock.CurrentTimeMillis();
            // The event's own check runs before any gold is taken.
            current.CheckSignUpOpen(profileId, now);
            // The fee is read once, so the check and the charge use the same amount even if the
            // multiplier changes in between.
            int fee = EntryFee;
            if (fee > 0)
            {
                if (players.Gold(profileId) < fee)
                    throw new TournamentException($"Signing up costs {fee} gold.");
                players.TakeGold(profileId, fee);
            }
            // The gold taken and the saved entrant are committed together.
            store.Save(current.SignUp(profileId, fee, now));
            store.Commit();
        }
        OnChanged();
    }

    /// <summary>
    /// Why the player may not enter, or null. A player who has qualified once stays qualified;
    /// otherwise his ranked wins are read afresh, or reused for up to a minute when fresh is false.
    /// </summary>
    public string MissingRequirement(int profileId, bool fresh = true)
    {
        // A MinRankedWins of zero or less admits everyone without taking the lock.
        if (Settings.MinRankedWins <= 0)
            return null;
        lock (gate)
        {
            if (qualified.Contains(profileId))
                return null;
            long now = clock.CurrentTimeMillis();
            int wins;
            // With fresh false, a count read under 60,000 ms ago is reused; otherwise RankedWins
            // is queried and stored with the current time.
            if (!fresh && counted.TryGetValue(profileId, out var seen) && now - seen.at < 60_000)
                wins = seen.wins;
            else
                counted[profileId] = (wins = players.RankedWins(profileId), now);
            // Qualifying is permanent: the profile goes into qualified and its cached count is
            // dropped.
            if (wins >= Settings.MinRankedWins)
            {
                qualified.Add(profileId);
                counted.Remove(profileId);
                return null;
            }
            return $"You need {Plural(Settings.MinRankedWins, "ranked win")} to enter a tournament (you have {wins}).";
        }
    }

    /// <summary>Withdraw, refunding whatever of the fee has not been refunded yet.</summary>
    public void Withdraw(int profileId)
    {
        lock (gate)
        {
            if (current == null)
                throw new TournamentException("You are not signed up.");
            // The stored entry is removed and any fee not yet refunded is paid back, both before
            // the commit.
            var entrant = current.Withdraw(profileId);
            store.Remove(entrant.TournamentId, profileId);
            if (entrant.FeePaid > entrant.Refunded)
                players.GiveGold(profileId, entrant.FeePaid - entrant.Refunded);
            store.Commit();
        }
        OnChanged();
    }

    /// <summary>Check in with a named deck and a sideboard of scrolls the player owns.</summary>
    public void CheckIn(int profileId, string deckName, IList<long> sideboard)
    {
        if (sideboard == null)
            throw new ArgumentNullException(nameof(sideboard));
        lock (gate)
        {
            long now = clock.CurrentTimeMillis();
            if (current == null)
                throw new TournamentException("Check-in is not open.");
            current.CheckCheckinOpen(profileId, now);
            List<CardSnapshot> deck = players.DeckCards(profileId, deckName)
                ?? throw new TournamentException($"You have no deck called {deckName}.");
            List<CardSnapshot> extras = players.OwnedCards(profileId, sideboard);
            // One test catches two faults. Duplicate ids make the distinct count smaller than
            // sideboard.Count, and ids the player doesn't own make OwnedCards return fewer cards.
            // For example, [7, 7] has a distinct count of 1 and a count of 2, so no extras count
            // can equal both.
            if (extras.Count != sideboard.Distinct().Count() || extras.Count != sideboard.Count)
                throw new TournamentException("Your sideboard can hold only your own scrolls, each once.");
            // All problems are reported together, one per line.
            List<string> problems = DeckArrangement.Validate(deck, extras, Settings, players.TypeName);
            if (problems.Count > 0)
                throw new TournamentException(string.Join("\n", problems));
            // The deck and the sideboard are checked together against the event before the
            // check-in is saved.
            current.CheckScrollsFree(profileId, deck.Concat(extras));
            store.Save(current.CheckIn(profileId, deckName, new DeckArrangement(deck, extras), now));
            store.Commit();
        }
        OnChanged();
    }

    /// <summary>Ready for a match the server has called. Starting the game happens outside the gate.</summary>
    public void Ready(int profileId)
    {
        // These carry the result out of the lock, because games.Start runs without it.
        BracketMatch match = null;
        long tournamentId = 0;
        lock (gate)
        {
            if (current?.Phase != TournamentPhase.RUNNING)
                throw new TournamentException("You have no tournament game waiting.");
            if (players.IsInGame(profileId))
                throw new TournamentException("Finish the game you are in first.");
            // A non-null result is the match that should start now.
            match = current.Ready(profileId, clock.CurrentTimeMillis());
            if (match != null)
            {
                // A player who is offline is unreadied and the game is not started.
                foreach (int id in new[] { match.Player(0), match.Player(1) })
                    if (!players.IsOnline(id))
                    {
                        current.Unready(id);
                        match = null;
                    }
            }
            tournamentId = current.Record.Id;
        }
        if (match != null)
        {
            // If starting fails, both players are unreadied under the lock again, listeners are
            // told, and the exception goes on to the caller.
            try
            {
                games.Start(tournamentId, match, Settings.TurnSeconds, Settings.BankSeconds);
            }
            catch (Exception)
            {
                lock (gate)
                {
                    // The event may have closed while the lock was free, hence the null checks.
                    current?.Unready(match.Player(0));
                    current?.Unready(match.Player(1));
                }
                OnChanged();
                throw;
            }
        }
        OnChanged();
    }

    /// <summary>Swap scrolls between two games of a series.</summary>
    public DeckArrangement Rearrange(int profileId, IList<long> deck, IList<long> sideboard)
    {
        DeckArrangement arrangement;
        lock (gate)
        {
            if (current?.Phase != TournamentPhase.RUNNING)
                throw new TournamentException("Scrolls can be swapped only between the games of a series.");
            arrangement = current.Rearrange(profileId, deck, sideboard);
        }
        OnChanged();
        return arrangement;
    }

    /// <summary>The arrangement a starting game is built from, and the event it belongs to.</summary>
    public DeckArrangement CurrentDeck(int profileId, out long tournamentId)
    {
        lock (gate)
        {
            // tournamentId is set to the open event's id, or 0, even when no arrangement is
            // returned.
            tournamentId = current?.Record.Id ?? 0;
            return current?.Phase == TournamentPhase.RUNNING && current.CurrentMatch(profileId) != null
                ? current.Arrangement(profileId)
                : null;
        }
    }

    // ------------------------------------------------------------ game lifecycle

    public void GameStarted(long tournamentId, int matchNo, int gameNo, long gameId)
    {
        lock (gate)
        {
            // The game is recorded and committed for any tournament id, but the event hears of it
            // only when that id is the open one. Changed is raised only if the event accepted the
            // game.
            store.RecordGame(gameId, tournamentId, matchNo, gameNo);
            bool applied = current?.Record.Id == tournamentId && current.GameStarted(matchNo, gameNo, gameId);
            store.Commit();
            if (!applied)
                return;
        }
        OnChanged();
    }

    public void GameEnded(long tournamentId, int matchNo, int gameNo, long gameId, int winnerProfileId, bool played)
    {
        var after = new List<Action>();
        lock (gate)
        {
            // The stored winner is set only for a known tournament game with a positive winner id.
            if (winnerProfileId > 0 && store.IsTournamentGame(gameId))
                store.SetGameWinner(gameId, winnerProfileId);
            // A report for an event that is no longer open only updates the store.
            if (current?.Record.Id == tournamentId)
                Apply(current.GameEnded(matchNo, gameNo, gameId, winnerProfileId, played, clock.CurrentTimeMillis(), random), after);
            store.Commit();
        }
        Run(after);
    }

    // ------------------------------------------------------------ reporting and admin

    public string Status()
    {
        lock (gate)
        {
            long now = clock.CurrentTimeMillis();
            if (current == null)
            {
                long next = Schedule.NextStart(now);
                // Minutes are truncated, so 119,999 ms shows as 1 minute.
                return $"No tournament is open; next one starts in {Plural((next - now) / 60_000, "minute")}."
                    + (last == null ? "" : $" Last: {last.Record.Phase}, {last.Record.Note}");
            }
            // Once the start has passed, Max shows 0 minutes.
            string text = $"Tournament {current.Record.Id}: {current.Phase}, {current.Entrants.Count} signed up, {current.CheckedInCount} checked in, starts in {Plural(System.Math.Max(0, current.Record.StartsAt - now) / 60_000, "minute")}.";
            if (current.Bracket != null)
                foreach (var match in current.Bracket.Matches.Where(m => m.State != MatchState.DONE && m.HasBothPlayers))
                    text += $" Match {match.Id}: {players.Name(match.Player(0))} {match.Wins(0)}-{match.Wins(1)} {players.Name(match.Player(1))} ({match.State}).";
            return text;
        }
    }

    /// <summary>Open an event now, to start in the given number of minutes and take sign-ups.</summary>
    public void OpenNow(int minutes, int checkinMinutes)
    {
        // For example, minutes 30 with checkinMinutes 10 puts check-in 20 minutes from now;
        // checkinMinutes 0 puts it at the start. Sign-up opens at once.
        if (minutes < 1 || checkinMinutes < 0 || checkinMinutes > minutes)
            throw new TournamentException("The start must be at least a minute away, and check-in no longer than that.");
        var after = new List<Action>();
        lock (gate)
        {
            if (current != null)
                throw new TournamentException("A tournament is already open.");
            long now = clock.CurrentTimeMillis();
            // The L suffix keeps the multiplication in long.
            long start = now + minutes * 60_000L;
            Open(new TournamentRecord
            {
                SignupAt = now,
                CheckinAt = start - checkinMinutes * 60_000L,
                StartsAt = start,
                Phase = TournamentPhase.SIGNUP
            }, now, after);
            store.Commit();
        }
        Run(after);
    }

    public void Cancel(string reason)
    {
        var after = new List<Action>();
        lock (gate)
        {
            if (current == null)
                throw new TournamentException("No tournament is open.");
            current.Cancel(reason, clock.CurrentTimeMillis());
            Cancelled(current, after);
            store.Commit();
        }
        Run(after);
    }

    /// <summary>Award a series to the named player.</summary>
    public void Award(string name) => Admin(name, (e, p, now) => e.Award(p, now, random));

    /// <summary>Disqualify the named player; during sign-up his entry is removed as well.</summary>
    public void Disqualify(string name) => Admin(name, (e, p, now) =>
    {
        // Read before Disqualify, since that call may change the phase; the stored entry is
        // deleted only when the player was disqualified during sign-up.
        bool before = e.IsOpenForSignup;
        var changes = e.Disqualify(p, now, random);
        if (before)
            store.Remove(e.Record.Id, p);
        return changes;
    });

    /// <summary>
    /// Resolves the name before taking the lock, where 0 means no such player. It then applies the
    /// event's changes the same way as a clock step and commits.
    /// </summary>
    private void Admin(string name, Func<TournamentEvent, int, long, TournamentChanges> action)
    {
        int profileId = players.IdOf(name);
        if (profileId == 0)
            throw new TournamentException($"No player called {name}.");
        var after = new List<Action>();
        lock (gate)
        {
            if (current == null)
                throw new TournamentException("No tournament is open.");
            Apply(action(current, profileId, clock.CurrentTimeMillis()), after);
            store.Commit();
        }
        Run(after);
    }

    private void OnChanged() => Changed?.Invoke();

    /// <summary>
    /// Runs the queued actions in order; an exception stops the rest.
    /// </summary>
    private static void Run(List<Action> actions)
    {
        foreach (var action in actions)
            action();
    }

    /// <summary>
    /// Uses invariant digits and a plain s: 1 minute, 0 minutes, 5 ranked wins.
    /// </summary>
    private static string Plural(long n, string what) =>
        $"{n.ToString(global::System.Globalization.CultureInfo.InvariantCulture)} {what}{(n == 1 ? "" : "s")}";
}
