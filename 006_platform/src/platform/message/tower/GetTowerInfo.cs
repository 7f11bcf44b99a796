/*
 * Builds the reply listing every non-tutorial tower challenge for the sender. Each level's setup
 * map supplies its gold reward, title, card reward count and whether player one borrows a deck.
 * The sender's unlock records decide isCompleted. The filled ChallengeInfo list is then ordered by
 * difficulty band and sort id, and the message returns itself as the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using java.util;
using platform.model.entity;
using platform.model.entity.challanges;
using platform.service;

namespace platform.message.tower
{
    public class GetTowerInfo : TowerMessage
    {
        /// <summary>
        /// Filled by Handle and sent back as part of this message, since Handle returns this.
        /// </summary>
        public readonly List<ChallengeInfo> levels = new List<ChallengeInfo>();

        public override Message Handle()
        {
            var all = TowerLevelEntity.All();
            // Holds the ids of levels the sender has an unlock record for; membership in this set
            // becomes each level's isCompleted flag.
            var unlocked = new JavaHashSet<int?>();
            foreach (var unlock in TowerUnlockEntity.FindUnlocked(sender))
                unlocked.Add(unlock.LevelId());

            foreach (var level in all)
            {
                // Tutorial levels are skipped here and listed by GetTutorialInfo instead.
                if (level.IsTutorial())
                    continue;
                var pipe = new global::battle.setup.function.SetupMap(level.SetupPipeId());
                // A level counts as borrow-deck when player one's deck setup is a BorrowDeckSetup.
                var borrowDeck = pipe.GetDeckSetup(CallersBane.Gameplay.Target.P1) is CallersBane.Gameplay.BorrowDeckSetup;
                levels.Add(new ChallengeInfo(level, unlocked.Contains(level.Id()), pipe.GetGoldReward(), borrowDeck, pipe.GetTitle(), pipe.GetCardReward().Count));
            }

            ChallengeInfo.Sort(levels);
            return this;
        }

        /// <summary>
        /// Describes one challenge for the client, built from the level entity plus the values its
        /// setup map yields.
        /// </summary>
        public class ChallengeInfo : IComparable<ChallengeInfo>
        {
            public readonly string description;
            public readonly TowerLevelEntity.Difficulty difficulty;
            public readonly string flavour;
            public readonly int id;
            public readonly bool isCompleted;
            public readonly string name;
            public readonly string title;
            public readonly TowerLevelEntity.Type type;
            public readonly bool borrowDeck;
            /// <summary>
            /// Used only to order challenges; marked NonSerialized.
            /// </summary>
            [NonSerialized] private readonly float? sortId;
            public int? goldReward;
            public readonly int cardRewardCount;

            public ChallengeInfo(TowerLevelEntity tle, bool isCompleted, int? goldReward, bool borrowDeck, string title, int cardRewardCount)
            {
                this.goldReward = goldReward;
                id = (int) tle.Id();
                name = tle.Name();
                this.isCompleted = isCompleted;
                description = tle.Description();
                difficulty = tle.LevelDifficulty();
                flavour = tle.Flavour();
                this.borrowDeck = borrowDeck;
                type = tle.GetType_();
                this.title = title;
                sortId = tle.SortId();
                this.cardRewardCount = cardRewardCount;
            }

            public int CompareTo(ChallengeInfo o)
            {
                return FloatCompare(GetSortValue(), o.GetSortValue());
            }

            /// <summary>
            /// Difficulty dominates the order: its numeric value times 10000 is added to the sort
            /// id, or to the id when sortId is null. E.g. sortId 5 at difficulty value 1 gives
            /// 10005, which sorts after a level with id 42, no sortId and difficulty value 0 (value
            /// 42).
            /// </summary>
            private float GetSortValue()
            {
                return (sortId.HasValue ? sortId.Value : id) + (int) difficulty * 10000f;
            }

            /// <summary>
            /// OrderBy is stable, so equal sort values keep their insertion order. The sorted copy
            /// is written back into the same list instance, which callers hold as a readonly field.
            /// </summary>
            internal static void Sort(List<ChallengeInfo> levels)
            {
                var copy = levels.OrderBy(x => x, Comparer<ChallengeInfo>.Create((a, b) => a.CompareTo(b))).ToList();
                levels.Clear();
                levels.AddRange(copy);
            }
        }

        /// <summary>
        /// Orders by value first. Only when neither value is less or greater, meaning equal values
        /// or a NaN, are the raw bit patterns compared as signed ints. Every NaN is first replaced
        /// by float.NaN so any two NaNs compare equal, and -0f (bits int.MinValue) sorts before 0f.
        /// </summary>
        private static int FloatCompare(float f1, float f2)
        {
            if (f1 < f2)
                return -1;
            if (f1 > f2)
                return 1;
            var f1Bits = BitConverter.ToInt32(BitConverter.GetBytes(float.IsNaN(f1) ? float.NaN : f1), 0);
            var f2Bits = BitConverter.ToInt32(BitConverter.GetBytes(float.IsNaN(f2) ? float.NaN : f2), 0);
            if (f1Bits != f2Bits)
                return f1Bits >= f2Bits ? 1 : -1;
            return 0;
        }
    }
}
