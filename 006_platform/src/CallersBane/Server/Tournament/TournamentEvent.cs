/*
 * Holds one tournament's state machine: sign-up, check-in, start, the bracket's matches and the
 * finish with its prizes. Player and admin commands change the entrants, the record and the
 * bracket directly and throw TournamentException when refused. Advance is called with the current
 * time to move the phase and settle matches whose time ran out. Each step that moves matches
 * collects what changed in a TournamentChanges. Deck arrangements made between the games of a
 * series live only in this object, while the entrants keep their checked-in decks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Tournament
{
    public sealed class TournamentEvent
    {
        /// <summary>
        /// Signed-up players in order of sign-up; withdrawing or disqualifying before the start
        /// removes them.
        /// </summary>
        private readonly List<EntrantRecord> entrants;
        /// <summary>
        /// Current deck per player inside a series, reset to the checked-in deck at the first game
        /// of each match.
        /// </summary>
        private readonly Dictionary<int, DeckArrangement> arrangements = new Dictionary<int, DeckArrangement>();
        /// <summary>
        /// Profiles removed by Disqualify during sign-up, which CheckSignUpOpen refuses from then
        /// on.
        /// </summary>
        private readonly HashSet<int> disqualified = new HashSet<int>();

        public TournamentEvent(TournamentRecord record, IEnumerable<EntrantRecord> entrants, TournamentSettings settings)
        {
            Record = record ?? throw new ArgumentNullException(nameof(record));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.entrants = new List<EntrantRecord>(entrants ?? Enumerable.Empty<EntrantRecord>());
        }

        public TournamentRecord Record { get; }
        public TournamentSettings Settings { get; }
        public Bracket Bracket { get; private set; } //null until the event starts
        public TournamentPhase Phase { get => Record.Phase; }
        public IReadOnlyList<EntrantRecord> Entrants => entrants;

        public EntrantRecord Entrant(int profileId) => entrants.FirstOrDefault(e => e.ProfileId == profileId);
        public bool IsOpenForSignup => Phase == TournamentPhase.SIGNUP || Phase == TournamentPhase.CHECKIN;
        public int CheckedInCount => entrants.Count(e => e.CheckedIn);

        // --- Sign-up ---

        public EntrantRecord SignUp(int profileId, int fee, long now)
        {
            CheckSignUpOpen(profileId, now);
            var entrant = new EntrantRecord {
                TournamentId = Record.Id,
                ProfileId = profileId,
                SignedUpAt = now,
                FeePaid = fee
            };
            entrants.Add(entrant);
            return entrant;
        }

        public void CheckSignUpOpen(int profileId, long now)
        {
            // Closed once the phase leaves sign-up or check-in, or once the start time is reached
            // even if Advance has not run yet.
            if (!IsOpenForSignup || now >= Record.StartsAt) {
                throw new TournamentException("Sign-up for this tournament is closed.");
            }
            if (Entrant(profileId) != null) {
                throw new TournamentException("You have already signed up.");
            }
            if (disqualified.Contains(profileId)) {
                throw new TournamentException("You were disqualified from this tournament.");
            }
        }

        public EntrantRecord Withdraw(int profileId)
        {
            if (!IsOpenForSignup) {
                throw new TournamentException("The tournament has already started.");
            }
            var entrant = Entrant(profileId)
                ?? throw new TournamentException("You are not signed up.");
            // Returns the removed record, including its FeePaid, to the caller.
            entrants.Remove(entrant);
            return entrant;
        }

        public EntrantRecord CheckIn(int profileId, string deckName, DeckArrangement deck, long now)
        {
            // The check guarantees the entrant exists and is not checked in, so the lookup below
            // is not null.
            CheckCheckinOpen(profileId, now);
            var entrant = Entrant(profileId);
            entrant.CheckedInAt = now;
            entrant.DeckName = deckName;
            entrant.Deck = new List<CardSnapshot>(deck.Deck);
            entrant.Sideboard = new List<CardSnapshot>(deck.Sideboard);
            return entrant;
        }

        /// <summary>A scroll can be in only one deck at the tournament</summary>
        public void CheckScrollsFree(int profileId, IEnumerable<CardSnapshot> cards)
        {
            // Collects card ids from the deck and sideboard of every other checked-in entrant; the
            // player's own earlier entries and entrants not yet checked in are not counted.
            var taken = new HashSet<long>(entrants
                .Where(e => e.CheckedIn && e.ProfileId != profileId)
                .SelectMany(e => e.Deck.Concat(e.Sideboard))
                .Select(c => c.CardId));
            if (cards.Any(c => taken.Contains(c.CardId))) {
                throw new TournamentException("Some of these scrolls were already checked in by another player.");
            }
        }

        public void CheckCheckinOpen(int profileId, long now)
        {
            // Open only from CheckinAt up to but not including StartsAt, and only while sign-up is
            // open.
            if (!IsOpenForSignup || now < Record.CheckinAt || now >= Record.StartsAt) {
                throw new TournamentException("Check-in is not open.");
            }
            if ((Entrant(profileId) ?? throw new TournamentException("Sign up first.")).CheckedIn) {
                throw new TournamentException("You have already checked in.");
            }
        }

        // --- Clock ---

        /// <summary>Opens the check-in, starts the event and settles the matches</summary>
        public TournamentChanges Advance(long now, JavaRandom random)
        {
            var changes = new TournamentChanges();
            // The three steps run in order, so one late call can open check-in, start the event
            // and settle its first matches in the same tick.
            if (Phase == TournamentPhase.SIGNUP && now >= Record.CheckinAt) {
                Record.Phase = TournamentPhase.CHECKIN;
                changes.CheckinOpened = true;
            }
            if (IsOpenForSignup && now >= Record.StartsAt) {
                Start(now, random, changes);
            }
            if (Phase == TournamentPhase.RUNNING) {
                Settle(now, random, changes);
            }
            return changes;
        }

        private void Start(long now, JavaRandom random, TournamentChanges changes)
        {
            var players = entrants.Where(e => e.CheckedIn).Select(e => e.ProfileId).ToList();
            // Only checked-in entrants play; with fewer than MinPlayers, e.g. 3 of 4, the event is
            // cancelled and no bracket is made.
            if (players.Count < Settings.MinPlayers) {
                Cancel($"Fewer than {Settings.MinPlayers} players checked in.", now);
                changes.Cancelled = true;
                return;
            }
            Bracket = Bracket.Create(players, random, Settings.BestOf, Settings.FinalBestOf);
            Record.Phase = TournamentPhase.RUNNING;
            Record.Players = players.Count;
            // The pool is the sum of the fees of checked-in entrants only.
            Record.Pool = entrants.Where(e => e.CheckedIn).Sum(e => e.FeePaid);
            changes.Started = true;
        }

        /// <summary>Starts the ready checks and decides the matches whose time ran out</summary>
        private void Settle(long now, JavaRandom random, TournamentChanges changes)
        {
            // Repeats while a timed-out ready check was decided, since a decision can fill a later
            // match that then needs its own ready check in the same call.
            bool moved = true;
            while (moved) {
                moved = false;
                foreach (var m in Bracket.Matches) {
                    if (m.State == MatchState.WAITING && m.HasBothPlayers) {
                        BeginReadyCheck(m, now, random, changes);
                    } else if (m.State == MatchState.READY_CHECK && now >= m.ReadyBy) {
                        // The ready player wins: if only slot 1 is ready the result is 1 and
                        // Player(1) wins; if neither is ready the winner passed is 0.
                        int waiting = m.IsReady(0) ? 0 : m.IsReady(1) ? 1 : -1;
                        Decide(m, waiting < 0 ? 0 : m.Player(waiting), changes);
                        moved = true;
                    } else if (m.State == MatchState.STARTING && now >= m.StartedAt + Settings.JoinSeconds * 1000L) {
                        BeginReadyCheck(m, now, random, changes);
                    }
                }
            }
            if (Bracket.IsFinished && Phase == TournamentPhase.RUNNING) {
                Finish(now);
                changes.Finished = true;
            }
        }

        private void BeginReadyCheck(BracketMatch m, long now, JavaRandom random, TournamentChanges changes)
        {
            // Only at the first game of a match: the starter slot is drawn as 0 or 1 and both
            // players' arrangements are reset to their checked-in decks.
            if (m.GameNo == 1 && m.State == MatchState.WAITING) {
                m.StarterSlot = random.NextInt(2);
                for (int slot = 0; slot < 2; slot++) {
                    var entrant = Entrant(m.Player(slot));
                    arrangements[entrant.ProfileId] = new DeckArrangement(entrant.Deck, entrant.Sideboard);
                }
            }
            m.State = MatchState.READY_CHECK;
            // ReadySeconds are turned into milliseconds, e.g. 30 s gives a deadline 30000 ms after
            // now.
            m.ReadyBy = now + Settings.ReadySeconds * 1000L;
            // The game id and both ready marks are cleared, so each game needs fresh confirmation.
            m.GameId = 0;
            m.ClearReady();
            changes.ReadyChecks.Add(m);
        }

        private void Decide(BracketMatch m, int winner, TournamentChanges changes)
        {
            Bracket.Decide(m, winner, false);
            // SeriesWon counts only decisions the match reports as series wins; PrizePool pays
            // only players with one.
            if (m.CountsAsSeriesWin) {
                Entrant(m.Winner).SeriesWon++;
            }
            changes.Decided.Add(m);
        }

        private void Finish(long now)
        {
            var places = Bracket.Places();
            foreach (var e in entrants.Where(e => e.CheckedIn)) {
                // Checked-in entrants missing from the bracket's places get no place.
                e.Place = places.TryGetValue(e.ProfileId, out int place) ? place : (int?)null;
            }
            // An unknown profile counts as having no series win, since the null comparison is
            // false; payers are checked-in entrants who paid more than 0.
            var shares = PrizePool.Shares(Record.Pool, places, p => Entrant(p)?.SeriesWon > 0,
                entrants.Where(e => e.CheckedIn && e.FeePaid > 0).Select(e => e.ProfileId).ToList());
            foreach (var share in shares) Entrant(share.Key).Prize = share.Value;
            Record.Phase = TournamentPhase.FINISHED;
            Record.FinishedAt = now;
        }

        /// <summary>Cancels the event and clears the places</summary>
        public void Cancel(string note, long now)
        {
            // Only the phase, note, end time and places change; the entrant list is kept.
            Record.Phase = TournamentPhase.CANCELLED;
            Record.Note = note;
            Record.FinishedAt = now;
            foreach (var e in entrants) {
                e.Place = null;
            }
        }

        // --- Games ---

        /// <summary>The match whose game the player should join now, if any</summary>
        public BracketMatch CurrentMatch(int profileId)
        {
            return Bracket?.CurrentMatchOf(profileId);
        }

        /// <summary>Null until all the players of the game are ready</summary>
        public BracketMatch Ready(int profileId, long now)
        {
            var m = CurrentMatch(profileId);
            if (m == null || m.State != MatchState.READY_CHECK) {
                throw new TournamentException("You have no tournament game waiting.");
            }
            m.SetReady(m.SlotOf(profileId), true);
            // Returns null while the other player has not confirmed; the second confirmation moves
            // the match to STARTING and stamps StartedAt for the join timeout in Settle.
            if (!m.IsReady(0) || !m.IsReady(1)) return null;
            m.State = MatchState.STARTING;
            m.StartedAt = now;
            return m;
        }

        public void Unready(int profileId)
        {
            var m = CurrentMatch(profileId);
            // Does nothing when there is no match in those states; unreadying a STARTING match
            // returns it to READY_CHECK with the same ReadyBy deadline.
            if (m == null || (m.State != MatchState.READY_CHECK && m.State != MatchState.STARTING)) return;
            m.SetReady(m.SlotOf(profileId), false);
            m.State = MatchState.READY_CHECK;
        }

        /// <summary>What the player has arranged in the series so far, else the checked-in deck</summary>
        public DeckArrangement Arrangement(int profileId)
        {
            if (arrangements.TryGetValue(profileId, out var arrangement)) return arrangement;
            var entrant = Entrant(profileId);
            return entrant != null ? new DeckArrangement(entrant.Deck, entrant.Sideboard) : null;
        }

        /// <summary>Swaps scrolls between the games of a series</summary>
        public DeckArrangement Rearrange(int profileId, IList<long> deck, IList<long> sideboard)
        {
            var m = CurrentMatch(profileId);
            // Refused during game 1 and outside a ready check, so swaps happen only between games.
            if (m == null || m.State != MatchState.READY_CHECK || m.GameNo == 1) {
                throw new TournamentException("Scrolls can be swapped only between the games of a series.");
            }
            if (m.IsReady(m.SlotOf(profileId))) {
                throw new TournamentException("You are already ready for the next game.");
            }
            // Builds on the current arrangement, so swaps accumulate over the games of the series.
            var arrangement = Arrangement(profileId).Rearrange(deck, sideboard);
            arrangements[profileId] = arrangement;
            return arrangement;
        }

        public bool GameStarted(int matchId, int gameNo, long gameId)
        {
            var m = Bracket?.Match(matchId);
            // A game may start from READY_CHECK or STARTING, but only for the match's current game
            // number; otherwise false is returned and nothing changes.
            if (m == null || (m.State != MatchState.STARTING && m.State != MatchState.READY_CHECK) || m.GameNo != gameNo) {
                return false;
            }
            m.State = MatchState.PLAYING;
            m.GameId = gameId;
            return true;
        }

        public TournamentChanges GameEnded(int matchId, int gameNo, long gameId, int winnerProfileId,
            bool played, long now, JavaRandom random)
        {
            var m = Bracket?.Match(matchId);
            if (m == null || m.State != MatchState.PLAYING || m.GameNo != gameNo || m.GameId != gameId) {
                return null; //a wrong ending must not close anybody else's series
            }
            // A winner who is not in this match gives slot -1 and the report is ignored.
            int slot = m.SlotOf(winnerProfileId);
            if (slot < 0) return null;
            var changes = new TournamentChanges { Updated = true };
            m.RecordGame(slot, played);
            // With a series winner the match is decided; otherwise the next game of the series
            // begins with a new ready check.
            if (m.SeriesWinnerSlot >= 0) {
                Decide(m, m.Player(m.SeriesWinnerSlot), changes);
            } else {
                BeginReadyCheck(m, now, random, changes);
            }
            // Settling afterward starts ready checks for matches this result filled.
            Settle(now, random, changes);
            return changes;
        }

        /// <summary>The game closed without being told of its end</summary>
        public TournamentChanges GameGone(int matchId, long gameId, long now, JavaRandom random)
        {
            var m = Bracket?.Match(matchId);
            if (m == null || m.State != MatchState.PLAYING || m.GameId != gameId) return null;
            var changes = new TournamentChanges { Updated = true }; //the match is put back to READY_CHECK
            BeginReadyCheck(m, now, random, changes);
            return changes;
        }

        // --- Administration ---

        /// <summary>Removes the player before the start, or makes the player lose the current match</summary>
        public TournamentChanges Disqualify(int profileId, long now, JavaRandom random)
        {
            var changes = new TournamentChanges { Updated = true };
            // Before the start the player is just removed and remembered, so a later sign-up is
            // refused.
            if (IsOpenForSignup) {
                var entrant = Entrant(profileId) ?? throw new TournamentException("That player is not signed up.");
                entrants.Remove(entrant);
                disqualified.Add(profileId);
                return changes;
            }
            if (Phase != TournamentPhase.RUNNING || CurrentMatch(profileId) == null) {
                throw new TournamentException("That player has no match left.");
            }
            var m = CurrentMatch(profileId);
            if (m.HasBothPlayers) {
                Decide(m, m.Player(1 - m.SlotOf(profileId)), changes); //the opponent wins
            } else {
                Bracket.Forfeit(profileId);
            }
            Settle(now, random, changes);
            return changes;
        }

        /// <summary>The player wins the current match</summary>
        public TournamentChanges Award(int profileId, long now, JavaRandom random)
        {
            // Only while RUNNING and only for a match with both players; the awarded player is
            // decided as winner without any game.
            var m = Phase == TournamentPhase.RUNNING ? CurrentMatch(profileId) : null;
            if (m == null || !m.HasBothPlayers) {
                throw new TournamentException("That player has no match to win.");
            }
            var changes = new TournamentChanges { Updated = true };
            Decide(m, profileId, changes);
            Settle(now, random, changes);
            return changes;
        }
    }
}
