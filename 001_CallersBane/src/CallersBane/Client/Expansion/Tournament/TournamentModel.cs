using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Tournament
{
    /// <summary>
    /// The weekly tournaments, as the client holds them: the current state, remembered
    /// between the messages that keep it live.
    ///
    /// A tournament is either open, running or over; open means sign-up or check-in. Its
    /// times arrive as instants on the server's clock in milliseconds, so a countdown here
    /// holds when it was heard and counts the difference off its own clock.
    /// </summary>
    public sealed class TournamentModel
    {
        public const string Signup = "SIGNUP";
        public const string Checkin = "CHECKIN";
        public const string Running = "RUNNING";
        public const string Scheduled = "SCHEDULED";

        /// <summary>On our clock when the last state arrived.</summary>
        private float receivedAt;

        /// <summary>The last state heard, or null until one is.</summary>
        public TournamentState State { get; private set; }

        /// <summary>
        /// The label of every game of the tournaments heard, by game id. Kept apart from
        /// <see cref="State"/> because a later tournament replaces that, and its games
        /// should keep theirs.
        /// </summary>
        private readonly Dictionary<long, string> gameLabels = new Dictionary<long, string>();

        /// <summary>Whether the server reports any tournaments at all.</summary>
        public bool ServerHasTournaments { get; private set; }

        /// <summary>Whether this account has an open tournament to sign up for or wait in.</summary>
        public bool IsOpen => State != null && (State.state == Signup || State.state == Checkin);

        /// <summary>Whether a tournament is in play.</summary>
        public bool IsRunning => State != null && State.state == Running;

        /// <summary>
        /// What this account's place in the running or open tournament is, or null when it
        /// has none.
        /// </summary>
        public TournamentMe Me => State?.me;

        /// <summary>
        /// A one-glance label of the tournament: sign-up, check-in or play; null when there
        /// is none of these.
        /// </summary>
        public string ArenaLine
        {
            get
            {
                if (State == null)
                {
                    return null;
                }

                switch (State.state)
                {
                    case Signup:
                        return "Sign-up open";
                    case Checkin:
                        return "Check-in open";
                    case Running:
                        return "In play";
                    default:
                        return null;
                }
            }
        }

        public void Update(TournamentState state, float now)
        {
            State = state;
            receivedAt = now;
            // Any call marks the server as having tournaments, including one with a null state.
            ServerHasTournaments = true;
            if (state?.matches != null)
            {
                // The label names the round and the game number, which the match already holds.
                foreach (TournamentMatch match in state.matches)
                {
                    if (match.gameId > 0)
                    {
                        // Labels are only ever added or overwritten, never cleared. A game keeps
                        // its label after a later state replaces this tournament or drops the
                        // match. Matches with gameId 0 or less have no game yet and get no label.
                        gameLabels[match.gameId] = "Tournament · " + RoundName(match.round) + " · game " + match.gameNo;
                    }
                }
            }
        }

        /// <summary>The server's clock now, in milliseconds.</summary>
        public long ServerNow(float now)
        {
            // Server time is extrapolated from the last state's serverTime by the seconds elapsed
            // on our clock since it arrived, times 1000. With serverTime 5,000,000 and now 2.5
            // seconds after receipt, this gives 5,002,500. With no state the result is 0.
            return State == null ? 0 : State.serverTime + (long)((now - receivedAt) * 1000f);
        }

        /// <summary>Seconds from now until an instant, rounded up and never negative.</summary>
        public long SecondsUntil(long at, float now)
        {
            // Adding 999 before the integer division rounds up any part of a second. 1 ms left
            // shows as 1 and exactly 2000 ms shows as 2. An instant already past clamps to 0, not
            // a negative count.
            return Math.Max(0L, (at - ServerNow(now) + 999) / 1000);
        }

        /// <summary>
        /// A countdown's text: days and hours, hours and minutes, minutes and seconds as it
        /// nears.
        /// </summary>
        public static string Clock(long seconds)
        {
            if (seconds >= 24 * 3600)
            {
                // Above a day, the minutes are dropped. 90,000 seconds shows as "1d 1h".
                return seconds / (24 * 3600) + "d " + seconds % (24 * 3600) / 3600 + "h";
            }

            if (seconds >= 3600)
            {
                // 3,725 seconds shows as "1h 02m".
                return seconds / 3600 + "h " + (seconds % 3600 / 60).ToString("00") + "m";
            }

            // Under an hour, minutes and seconds are shown. 75 seconds shows as "1:15".
            return seconds / 60 + ":" + (seconds % 60).ToString("00");
        }

        /// <summary>The match with this id, or null.</summary>
        public TournamentMatch Match(int id)
        {
            return State?.matches?.FirstOrDefault(match => match.id == id);
        }

        /// <summary>The match this account is to play its next game in, or null.</summary>
        public TournamentMatch MyMatch => Me != null && Me.match > 0 ? Match(Me.match) : null;

        /// <summary>The number of rounds in this tournament, or 0 with none.</summary>
        public int Rounds =>
            State?.matches == null || State.matches.Length == 0
                ? 0
                : State.matches.Max(match => match.round);

        /// <summary>What a round is called, the final always the final.</summary>
        public string RoundName(int round)
        {
            int rounds = Rounds;
            // Rounds is the highest round among the matches, so the last round is the final
            // whatever the bracket size. With 4 rounds, round 4 is the Final, 3 the Semi-finals, 2
            // the Quarter-finals and 1 is Round 1.
            if (round == rounds)
            {
                return "Final";
            }

            if (round == rounds - 1)
            {
                return "Semi-finals";
            }

            // With only 2 rounds, rounds - 2 is 0, and the check keeps that from naming anything a
            // quarter-final.
            if (round == rounds - 2 && rounds >= 3)
            {
                return "Quarter-finals";
            }

            return "Round " + round;
        }

        /// <summary>Whether a game was played as part of a tournament on this server.</summary>
        public bool IsTournamentGame(long gameId) => gameLabels.ContainsKey(gameId);

        /// <summary>
        /// The tournament label of a game, or null for any other game.
        /// </summary>
        public string GameLabel(long gameId) => gameLabels.TryGetValue(gameId, out string label) ? label : null;

        /// <summary>
        /// Whether this account's next tournament game is open and it has not said ready:
        /// the prompt the Arena shows.
        /// </summary>
        public bool ReadyCheckWaiting => IsRunning && Me != null && Me.readyBy > 0 && !Me.ready;

        /// <summary>
        /// The standing thing this account should be told about, with a key that names it so
        /// the same news is raised once however often the state arrives: a game to be ready
        /// for, a sign-up or check-in to take part in while there is still time. Null when
        /// there is nothing.
        /// </summary>
        public TournamentNotice Notice()
        {
            TournamentMe me = Me;
            if (me == null)
            {
                return null;
            }

            if (ReadyCheckWaiting)
            {
                // The key includes the match, game number and ready deadline. Each new game or
                // deadline raises a fresh prompt, while repeated states for the same one give the
                // same key.
                return new TournamentNotice(
                    "ready:" + State.id + ":" + me.match + ":" + me.gameNo + ":" + me.readyBy,
                    "Your tournament game is ready",
                    "Game " + me.gameNo + " of your weekly tournament match against " +
                    (me.opponent ?? "your opponent") + " is ready. Be ready within " +
                    Math.Max(1, State.readySeconds / 60) + " minutes, or you forfeit the match.");
            }

            // Check-in is only nagged for an account that signed up and has not yet checked in.
            if (State.state == Checkin && me.signedUp && !me.checkedIn)
            {
                return new TournamentNotice(
                    "checkin:" + State.id,
                    "Check in for the tournament",
                    "Check-in for the weekly tournament is open until it starts: check in with your deck and sideboard.");
            }

            // A non-null requirement keeps the sign-up notice from being raised.
            if (IsOpen && !me.signedUp && me.requirement == null)
            {
                return new TournamentNotice(
                    "signup:" + State.id,
                    "Tournament sign-up is open",
                    "Sign-up for the weekly tournament is open: sign up from the Arena.");
            }

            return null;
        }

        /// <summary>The Arena's line for the tournament, from the state at this moment.</summary>
        public string StatusLine(float now)
        {
            if (State == null)
            {
                return "There are no tournaments on this server.";
            }

            switch (State.state)
            {
                case Signup:
                    return "Sign-up is open · check-in opens in " + Clock(SecondsUntil(State.checkinAt, now)) +
                        " · " + State.entrants + " signed up";
                case Checkin:
                    return "Check-in is open · starts in " + Clock(SecondsUntil(State.startsAt, now)) +
                        " · " + State.checkedIn + " of " + State.entrants + " checked in";
                case Running:
                    return "In play · " + State.checkedIn + " players · prize pool " + State.pool + " gold";
                default:
                    if (State.startsAt <= 0)
                    {
                        return "No tournament is scheduled.";
                    }

                    return "Next tournament in " + Clock(SecondsUntil(State.startsAt, now)) +
                        " (sign-up opens " + Clock(SecondsUntil(State.signupAt, now)) + " from now)";
            }
        }

        /// <summary>
        /// How a finished match was decided, from the two players, the wins they took, and
        /// who won: a forfeit by a player named, a walkover for a match given away unplayed,
        /// or a bye in the first round. Null for a match still in play or an ordinary win,
        /// which the table's wins column already says.
        /// </summary>
        public static string HowDecided(TournamentMatch m)
        {
            if (m == null || m.state != "DONE" || m.players == null || m.players.Length != 2)
            {
                return null;
            }

            bool played = !string.IsNullOrEmpty(m.players[0]) && !string.IsNullOrEmpty(m.players[1]);
            if (string.IsNullOrEmpty(m.winner))
            {
                // An empty winner in a match with both seats filled means neither player was
                // ready. An empty winner with a seat empty has nothing to say.
                return played ? "both forfeited" : null;
            }

            if (!played)
            {
                // A finished match with a seat empty was given away unplayed. In round 1 the seat
                // was never filled, so it is a bye.
                return m.round == 1 ? "bye" : "walkover";
            }

            int winner = Array.IndexOf(m.players, m.winner);
            // A winner who reached the majority of bestOf won on games. With bestOf 3 that
            // majority is 3 / 2 + 1 = 2. A winner below it, for example 1 - 0 in a best of 3, can
            // only have won because the other player forfeited. A winner name not among the
            // players, or a wins array that is not a pair, also gives null, since no forfeit can
            // be told.
            if (winner < 0 || m.wins == null || m.wins.Length != 2 || m.wins[winner] >= m.bestOf / 2 + 1)
            {
                // Won on games: no forfeit to say of it.
                return null;
            }

            // The two players sit at 0 and 1, so 1 - winner is the loser's index.
            return m.players[1 - winner] + " forfeited";
        }

        /// <summary>
        /// The match this account lost and is therefore out, for the page that tells it how,
        /// or null for a live account, a champion, or anyone without a name given.
        /// </summary>
        public TournamentMatch LostMatch(string name)
        {
            if (string.IsNullOrEmpty(name) || State?.matches == null)
            {
                return null;
            }

            // The latest round lost is taken, since a player is out after its first loss. A name
            // that never lost, including the champion, gives null.
            return State.matches
                .Where(m => m.state == "DONE" && m.players != null && m.players.Contains(name) && m.winner != name)
                .OrderByDescending(m => m.round)
                .FirstOrDefault();
        }

        /// <summary>
        /// The page that tells why this account is out: who beat it and by what score, that
        /// it forfeited, or that both players of its match forfeited. Null when it has not
        /// been beaten.
        /// </summary>
        public string Knockout(string name)
        {
            TournamentMatch lost = LostMatch(name);
            if (lost == null)
            {
                return null;
            }

            // The opponent is whichever seat is not this name.
            string opponent = lost.players[0] == name ? lost.players[1] : lost.players[0];
            if (string.IsNullOrEmpty(lost.winner))
            {
                return "You and " + opponent + " both forfeited your match: neither of you was ready in time.";
            }

            // Empty winners were handled above, so a non-null HowDecided here is a forfeit. It can
            // only be this account's, since it lost and the forfeit is named on the loser.
            if (HowDecided(lost) != null)
            {
                return "You forfeited your match against " + opponent + ".";
            }

            int i = Array.IndexOf(lost.players, name);
            // Wins are read from each player's side, so the opponent's score comes first. 2 - 1
            // means the opponent took 2 games.
            return opponent + " beat you " + lost.wins[1 - i] + " - " + lost.wins[i] + ".";
        }

        /// <summary>
        /// How it went from this account's point of view: how far it got and any prize, or
        /// null when it has no place.
        /// </summary>
        public string Outcome()
        {
            TournamentMe me = Me;
            if (me == null || me.place <= 0)
            {
                return null;
            }

            // Any place beyond 2 is worded as the semi-finals.
            string place = me.place == 1 ? "You won the tournament" :
                me.place == 2 ? "You reached the final" : "You reached the semi-finals";
            return place + (me.prize > 0 ? " and won " + me.prize + " gold." : ".");
        }
    }

    /// <summary>The standing thing one account should be told about once.</summary>
    public sealed class TournamentNotice
    {
        public TournamentNotice(string key, string label, string text)
        {
            Key = key;
            Label = label;
            Text = text;
        }

        /// <summary>Names it, for the same news not to be raised twice.</summary>
        public string Key { get; }

        public string Label { get; }

        public string Text { get; }
    }
}
