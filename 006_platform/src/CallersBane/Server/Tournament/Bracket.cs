using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// A single-elimination bracket. The Bracket owns the routing: who plays whom, what the winner
    /// of a match does, and where the tournament stands.
    /// </summary>
    public sealed class Bracket
    {
        private readonly List<BracketMatch> matches = new List<BracketMatch>();

        /// <summary>
        /// Rounds is log2 of the size; for example, a size of 8 gives 3 rounds.
        /// </summary>
        private Bracket(int size)
        {
            Size = size;

            for (int s = size; s > 1; s /= 2)
            {
                ++Rounds;
            }
        }

        /// <summary>The size of the bracket: a power of two, carried by byes when fewer check in.</summary>
        public int Size { get; }

        /// <summary>How many rounds the bracket has, the final included.</summary>
        public int Rounds { get; }

        public IReadOnlyList<BracketMatch> Matches
        {
            get { return matches; }
        }

        /// <summary>The match whose winner is the tournament's victor.</summary>
        public BracketMatch Final
        {
            get { return matches[matches.Count - 1]; }
        }

        public bool IsFinished
        {
            get { return Final.State == MatchState.DONE; }
        }

        /// <summary>
        /// A bracket for <paramref name="players"/>, fixed by lot: the players are shuffled, and the
        /// byes fall on first-round matches picked by lot.
        /// </summary>
        public static Bracket Create(IList<int> players, JavaRandom random, int bestOf, int finalBestOf)
        {
            if (players == null || players.Count < 2)
            {
                throw new ArgumentException("A bracket needs at least two players", "players");
            }

            if (random == null)
            {
                throw new ArgumentNullException("random");
            }

            // The smallest power of two, at least 2, that holds every player; for example, 5
            // players give a size of 8.
            int size = 2;

            while (size < players.Count)
            {
                size *= 2;
            }

            Bracket bracket = new Bracket(size);
            int number = 0;

            // A complete tree: half as many matches per round, down to the final.
            for (int round = 1, count = size / 2; count >= 1; count /= 2, ++round)
            {
                for (int index = 0; index < count; ++index)
                {
                    bracket.matches.Add(new BracketMatch(++number, round, index,
                        count == 1 ? finalBestOf : bestOf));
                }
            }

            List<int> fixture = new List<int>(players);
            Shuffle(fixture, random);

            // the byes go to first-round matches chosen by lot
            List<int> matches = new List<int>();

            for (int match = 0; match < size / 2; ++match)
            {
                matches.Add(match);
            }

            Shuffle(matches, random);
            // size - players.Count byes, at most one per first-round match, because size < 2 *
            // players.Count; for example, 5 players in a size of 8 get 3 byes.
            ISet<int> byes = new HashSet<int>(matches.GetRange(0, size - players.Count));

            int next = 0;

            for (int match = 0; match < size / 2; ++match)
            {
                BracketMatch m = bracket.matches[match];

                // Slot 0 always gets a player, so no first-round match is empty on both sides.
                m.SetPlayer(0, fixture[next++]);
                m.SetPlayer(1, byes.Contains(match) ? BracketMatch.Empty : fixture[next++]);
            }

            // a bye advances its player to the next round, now
            for (int match = 0; match < size / 2; ++match)
            {
                bracket.Settle(bracket.matches[match]);
            }

            return bracket;
        }

        /// <summary>A match by the number it was created under, or null.</summary>
        public BracketMatch Match(int id)
        {
            // Out-of-range ids, 0 included, give null instead of throwing.
            return id < 1 || id > matches.Count ? null : matches[id - 1];
        }

        /// <summary>The match the winner of <paramref name="m"/> plays next, or null for the final.</summary>
        public BracketMatch Next(BracketMatch m)
        {
            if (m.Round >= Rounds)
            {
                return null;
            }

            foreach (BracketMatch next in matches)
            {
                // The winners of index 2k and index 2k+1 meet at index k in the next round.
                if (next.Round == m.Round + 1 && next.Index == m.Index / 2)
                {
                    return next;
                }
            }

            return null;
        }

        /// <summary>The match a player is in and still to play in, or null.</summary>
        public BracketMatch CurrentMatchOf(int profileId)
        {
            foreach (BracketMatch m in matches)
            {
                if (m.State != MatchState.DONE && m.SlotOf(profileId) >= 0)
                {
                    return m;
                }
            }

            return null;
        }

        /// <summary>
        /// Ends the match with this winner (<c>0</c> for nobody) and advances the winner. The match
        /// counts as a walkover when <paramref name="walkover"/> is set or no game was played.
        /// </summary>
        public void Decide(BracketMatch m, int winner, bool walkover)
        {
            if (m == null)
            {
                throw new ArgumentNullException("m");
            }

            if (winner != 0 && m.SlotOf(winner) < 0)
            {
                throw new ArgumentException("Player " + winner + " is not in match " + m.Id, "winner");
            }

            m.Winner = winner;
            // A match decided with no game played counts as a walkover.
            m.Walkover = walkover || m.GamesPlayed == 0;
            m.State = MatchState.DONE;
            m.ClearReady();
            m.GameId = 0;

            BracketMatch next = Next(m);

            if (next == null)
            {
                return;
            }

            // An even index feeds slot 0 of the next match and an odd index slot 1; a match with
            // no winner leaves that slot Empty, which can settle the next match in turn.
            next.SetPlayer(m.Index % 2, winner > 0 ? winner : BracketMatch.Empty);
            Settle(next);
        }

        /// <summary>
        /// Walks a player out of his current match, ending it in the other's favour. The rest of the
        /// bracket plays on regardless.
        /// </summary>
        public void Forfeit(int profileId)
        {
            BracketMatch m = CurrentMatchOf(profileId);

            if (m == null)
            {
                return;
            }

            int slot = m.SlotOf(profileId);

            // With both players present the opponent wins; otherwise the other slot is Unknown or
            // Empty.
            if (m.HasBothPlayers)
            {
                Decide(m, m.Player(1 - slot), false);
            }
            else
            {
                // the other slot holds no player yet, so the player just leaves his slot empty
                m.SetPlayer(slot, BracketMatch.Empty);
                Settle(m);
            }
        }

        /// <summary>
        /// The places a finished tournament reached, 1 through 3. Empty while the tournament still runs.
        /// </summary>
        public Dictionary<int, int> Places()
        {
            Dictionary<int, int> places = new Dictionary<int, int>();

            if (!IsFinished)
            {
                return places;
            }

            if (Final.Winner > 0)
            {
                places[Final.Winner] = 1;

                if (Final.Loser > 0)
                {
                    places[Final.Loser] = 2;
                }
            }

            // the players out in the semi-finals share third
            if (Rounds >= 2)
            {
                foreach (BracketMatch m in matches)
                {
                    if (m.Round != Rounds - 1)
                    {
                        continue;
                    }

                    if (m.Loser > 0)
                    {
                        places[m.Loser] = 3;
                    }
                    else if (m.Winner == 0)
                    {
                        for (int slot = 0; slot < 2; ++slot)
                        {
                            if (m.Player(slot) > 0)
                            {
                                places[m.Player(slot)] = 3;
                            }
                        }
                    }
                }
            }

            return places;
        }

        private void Settle(BracketMatch m)
        {
            if (m.State == MatchState.DONE)
            {
                return;
            }

            int a = m.Player(0);
            int b = m.Player(1);

            // Waits until both slots are fixed; a match with two real players stays open until
            // Decide is called.
            if (a == BracketMatch.Unknown || b == BracketMatch.Unknown)
            {
                return;
            }

            if (a == BracketMatch.Empty && b == BracketMatch.Empty)
            {
                Decide(m, 0, true);
            }
            else if (a == BracketMatch.Empty)
            {
                Decide(m, b, true);
            }
            else if (b == BracketMatch.Empty)
            {
                Decide(m, a, true);
            }
        }

        private static void Shuffle<T>(List<T> list, JavaRandom random)
        {
            // A Fisher–Yates shuffle: every order is equally likely, given the random source.
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = random.NextInt(i + 1);
                T swap = list[i];

                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
