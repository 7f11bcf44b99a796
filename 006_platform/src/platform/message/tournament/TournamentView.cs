/*
 * Builds the tournament snapshot sent to a client: the current or upcoming event, its bracket
 * matches, and, for a given profile, that player's own status. For goes through service.Read,
 * whose callback receives the current event, the last event and the current time, and Build
 * assembles the view from them. Player ids become names through a per-call cache, so each profile
 * is looked up once per view. When no event is current, times come from the schedule's next start
 * and the state is reported as SCHEDULED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Server.Tournament;
using platform.model.entity;

namespace platform.message.tournament
{
    public class TournamentView
    {
        /// <summary>
        /// State reported when no event is current and the times come from the schedule.
        /// </summary>
        public const string Scheduled = "SCHEDULED";
        public long id;
        public string state;
        public long serverTime;
        public long signupAt;
        public long checkinAt;
        public long startsAt;
        public int entrants;
        public int checkedIn;
        public int entryFee;
        public int minRankedWins;
        public int pool;
        public int minPlayers;
        public int minDeck;
        public int maxSideboard;
        public int readySeconds;
        public string note;
        public TournamentMatchView[] matches;
        public TournamentPlayerView me;

        public static TournamentView For(TournamentService service, int profileId)
        {
            // The cache lives only for this call, so names are fetched at most once per view and
            // are not shared between requests.
            var names = new Dictionary<int, string>();
            return service.Read((current, last, now) => Build(service, current, last, now, profileId, id => Name(names, id)));
        }

        private static TournamentView Build(TournamentService service, TournamentEvent current, TournamentEvent last, long now,
            int profileId, Func<int, string> name)
        {
            var settings = service.Settings;
            var view = new TournamentView
            {
                serverTime = now,
                entryFee = service.EntryFee,
                minRankedWins = settings.MinRankedWins,
                minPlayers = settings.MinPlayers,
                minDeck = settings.MinDeck,
                maxSideboard = settings.MaxSideboard,
                readySeconds = settings.ReadySeconds
            };
            // Note and bracket come from the current event, or from the last one when none is
            // current, so a finished bracket stays visible.
            var shown = current ?? last;
            if (current != null)
            {
                view.id = current.Record.Id;
                view.state = current.Phase.ToString();
                view.signupAt = current.Record.SignupAt;
                view.checkinAt = current.Record.CheckinAt;
                view.startsAt = current.Record.StartsAt;
                view.entrants = current.Entrants.Count;
                view.checkedIn = current.CheckedInCount;
                // While running, the pool is the recorded figure; before that it is the sum of
                // fees paid so far, e.g. three entrants paying 100 each show 300.
                view.pool = current.Phase == TournamentPhase.RUNNING ? current.Record.Pool : current.Entrants.Sum(e => e.FeePaid);
            }
            else
            {
                // Upcoming times derive from the next scheduled start after now; id, counts and
                // pool stay at their zero defaults.
                var next = service.Schedule.NextStart(now);
                view.state = Scheduled;
                view.signupAt = service.Schedule.SignupAt(next);
                view.checkinAt = service.Schedule.CheckinAt(next);
                view.startsAt = next;
            }
            if (shown != null)
            {
                view.note = shown.Record.Note;
                if (shown.Bracket != null) view.matches = shown.Bracket.Matches.Select(m => Match(m, name)).ToArray();
            }
            // A profile id of zero or below gets no player view, and me stays null.
            if (profileId > 0) view.me = Me(service, current, last, profileId, name);
            return view;
        }

        /// <summary>
        /// Flattens a bracket match. The players and wins arrays are indexed by slot 0 and 1,
        /// winner is a name only for a positive id, and readyBy is zero outside the ready check.
        /// </summary>
        private static TournamentMatchView Match(BracketMatch m, Func<int, string> name) => new TournamentMatchView
        {
            id = m.Id,
            round = m.Round,
            players = new[] { Slot(m.Player(0), name), Slot(m.Player(1), name) },
            wins = new[] { m.Wins(0), m.Wins(1) },
            bestOf = m.BestOf,
            gameNo = m.GameNo,
            state = m.State.ToString(),
            gameId = m.GameId,
            winner = m.Winner > 0 ? name(m.Winner) : null,
            readyBy = m.State == MatchState.READY_CHECK ? m.ReadyBy : 0L
        };

        /// <summary>
        /// A positive id becomes a name, -1 becomes an empty string and any other value becomes
        /// null, so clients can tell those two non-player cases apart.
        /// </summary>
        private static string Slot(int player, Func<int, string> name)
        {
            if (player > 0) return name(player);
            return player == -1 ? "" : null;
        }

        private static TournamentPlayerView Me(TournamentService service, TournamentEvent current, TournamentEvent last, int profileId, Func<int, string> name)
        {
            var view = new TournamentPlayerView();
            var entrant = current?.Entrant(profileId);
            // Not entered in the current event, or none is current: report any unmet requirement
            // while signups are open, and the place and prize from the last event only when no
            // event is current.
            if (entrant == null)
            {
                if (current != null && current.IsOpenForSignup) view.requirement = service.MissingRequirement(profileId, false);
                var done = last?.Entrant(profileId);
                if (done != null && current == null)
                {
                    // A null place is sent as 0.
                    view.place = done.Place ?? 0;
                    view.prize = done.Prize;
                }
                return view;
            }
            view.signedUp = true;
            view.checkedIn = entrant.CheckedIn;
            view.deckName = entrant.DeckName;
            var match = current.CurrentMatch(profileId);
            if (match != null)
            {
                // slot is this player's index, 0 or 1, so 1 - slot is the opponent; wins and
                // losses are read from the two slots' win counters.
                var slot = match.SlotOf(profileId);
                var opponent = match.Player(1 - slot);
                view.match = match.Id;
                view.opponent = opponent > 0 ? name(opponent) : null;
                view.readyBy = match.State == MatchState.READY_CHECK ? match.ReadyBy : 0L;
                view.ready = match.IsReady(slot);
                view.opponentReady = match.IsReady(1 - slot);
                view.gameNo = match.GameNo;
                view.wins = match.Wins(slot);
                view.losses = match.Wins(1 - slot);
                view.startsFirst = match.StarterSlot == slot;
                // Swapping is offered only during a ready check after the first game and before
                // this player has confirmed ready.
                view.canSwap = match.State == MatchState.READY_CHECK && match.GameNo > 1 && !match.IsReady(slot);
            }
            else if (current.Phase == TournamentPhase.RUNNING)
            {
                // With no current match while running, a checked-in entrant is reported as
                // eliminated.
                view.eliminated = entrant.CheckedIn;
            }
            // Deck and sideboard are sent only once the entrant has checked in.
            if (entrant.CheckedIn)
            {
                var arrangement = current.Arrangement(profileId);
                view.deck = arrangement.Deck.Select(c => new TournamentCardView(c)).ToArray();
                view.sideboard = arrangement.Sideboard.Select(c => new TournamentCardView(c)).ToArray();
            }
            return view;
        }

        /// <summary>
        /// Misses are cached too: a profile that is not found is stored as null and not looked up
        /// again within the same view.
        /// </summary>
        private static string Name(Dictionary<int, string> names, int profileId)
        {
            string name;
            if (!names.TryGetValue(profileId, out name)) names[profileId] = name = Profile.FindById(profileId)?.name;
            return name;
        }
    }
}
