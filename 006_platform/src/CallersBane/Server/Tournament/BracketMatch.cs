using System;

namespace CallersBane.Server.Tournament
{
    /// <summary>One match of a bracket: two players playing a best-of series.</summary>
    public sealed class BracketMatch
    {
        /// <summary>A slot not fixed yet: the match waits on another to end.</summary>
        public const int Unknown = 0;

        /// <summary>A slot fixed empty: its player is out, or nobody fills him in.</summary>
        public const int Empty = -1;

        /// <summary>
        /// Each slot holds a profile id when above 0, Unknown or Empty otherwise.
        /// </summary>
        private readonly int[] players = new int[2];
        private readonly int[] wins = new int[2];
        private readonly bool[] ready = new bool[2];

        /// <summary>The number of the game to play next, counted across the whole series.</summary>
        public int GameNo { get; internal set; } = 1;

        public BracketMatch(int id, int round, int index, int bestOf)
        {
            Id = id;
            Round = round;
            Index = index;
            BestOf = bestOf;
        }

        /// <summary>The match's number in the bracket, counted upwards from the first round.</summary>
        public int Id { get; }

        /// <summary>One for the first round, increasing towards the final.</summary>
        public int Round { get; }

        /// <summary>The match's place in its round, counted from the top of the bracket.</summary>
        public int Index { get; }

        /// <summary>The number of games the series is played over at most.</summary>
        public int BestOf { get; }

        public MatchState State { get; internal set; }

        /// <summary>The games played so far in the series.</summary>
        public int GamesPlayed { get; internal set; }

        /// <summary>The slot whose player takes the next game's first turn.</summary>
        public int StarterSlot { get; internal set; }

        /// <summary>The Unix millis the current game must have started by, or 0 while not set to play.</summary>
        public long ReadyBy { get; internal set; }

        /// <summary>The Unix millis the current game started at, or 0 before.</summary>
        public long StartedAt { get; internal set; }

        /// <summary>The game of the series under way, or 0.</summary>
        public long GameId { get; internal set; }

        /// <summary>The player who won the series; 0 while undecided or when nobody won.</summary>
        public int Winner { get; internal set; }

        /// <summary>Whether the match was decided without a game played for it.</summary>
        public bool Walkover { get; internal set; }

        /// <summary>The player in this slot, or <see cref="Unknown"/>/<see cref="Empty"/>.</summary>
        public int Player(int slot)
        {
            return players[slot];
        }

        /// <summary>The games this slot's player has won in the series.</summary>
        public int Wins(int slot)
        {
            return wins[slot];
        }

        /// <summary>Whether the slot's player has checked in to play the current game.</summary>
        public bool IsReady(int slot)
        {
            return ready[slot];
        }

        /// <summary>The slot with this player, or -1.</summary>
        public int SlotOf(int profileId)
        {
            // A profile id of 0 or less is never found, so the Unknown and Empty markers match no
            // slot.
            if (profileId > 0)
            {
                for (int slot = 0; slot < 2; ++slot)
                {
                    if (players[slot] == profileId)
                    {
                        return slot;
                    }
                }
            }

            return -1;
        }

        public bool HasBothPlayers
        {
            // Only real players count here; the Unknown and Empty markers do not.
            get { return players[0] > 0 && players[1] > 0; }
        }

        /// <summary>The player who lost the series, or 0 while it is fought over.</summary>
        public int Loser
        {
            get
            {
                // There is no loser for an open match, a match with no winner, or a bye.
                if (State != MatchState.DONE || Winner <= 0 || !HasBothPlayers)
                {
                    return 0;
                }

                return players[1 - SlotOf(Winner)];
            }
        }

        /// <summary>Whether the series went to one of its players with at least one game played.</summary>
        public bool CountsAsSeriesWin
        {
            get { return State == MatchState.DONE && Winner > 0 && GamesPlayed > 0; }
        }

        /// <summary>The number of wins that takes the series.</summary>
        public int WinsNeeded
        {
            // A majority of BestOf: best of 3 needs 2, best of 5 needs 3; an even BestOf of 4 also
            // needs 3.
            get { return BestOf / 2 + 1; }
        }

        internal void SetPlayer(int slot, int profileId)
        {
            players[slot] = profileId;
        }

        internal void SetReady(int slot, bool value)
        {
            ready[slot] = value;
        }

        internal void ClearReady()
        {
            ready[0] = false;
            ready[1] = false;
        }

        /// <summary>
        /// Records a finished game won by this slot; <paramref name="played"/> tells whether it counts as
        /// played. The loser starts the next game, and the game number moves on.
        /// </summary>
        public void RecordGame(int winnerSlot, bool played)
        {
            if (winnerSlot != 0 && winnerSlot != 1)
            {
                throw new ArgumentOutOfRangeException("winnerSlot");
            }

            // A game not counted as played still counts as a win toward the series.
            ++wins[winnerSlot];

            if (played)
            {
                ++GamesPlayed;
            }

            StarterSlot = 1 - winnerSlot;
            ++GameNo;
            GameId = 0;
        }

        /// <summary>
        /// The slot that has won the series, or <see cref="Empty"/> when neither has the wins needed yet.
        /// </summary>
        public int SeriesWinnerSlot
        {
            get
            {
                // Slot 0 is checked first, so if both slots reach WinsNeeded, slot 0 is reported.
                return wins[0] >= WinsNeeded ? 0 : wins[1] >= WinsNeeded ? 1 : Empty;
            }
        }
    }
}
