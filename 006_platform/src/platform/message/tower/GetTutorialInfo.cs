/*
 * Builds the same kind of challenge list as GetTowerInfo but keeps only tutorial levels, reusing
 * its ChallengeInfo type and ordering. Completion again comes from the sender's unlock records,
 * and the message returns itself with levels filled.
 */
using java.util;
using platform.model.entity;
using platform.model.entity.challanges;
using platform.service;

namespace platform.message.tower
{
    public class GetTutorialInfo : TowerMessage
    {
        public readonly System.Collections.Generic.List<GetTowerInfo.ChallengeInfo> levels = new System.Collections.Generic.List<GetTowerInfo.ChallengeInfo>();

        public override Message Handle()
        {
            var all = TowerLevelEntity.All();
            var unlocked = new JavaHashSet<int?>();
            foreach (var unlock in TowerUnlockEntity.FindUnlocked(sender))
                unlocked.Add(unlock.LevelId());

            foreach (var level in all)
            {
                // This is the inverse of GetTowerInfo's filter, so each level appears in exactly
                // one of the two lists.
                if (!level.IsTutorial())
                    continue;
                var pipe = new global::battle.setup.function.SetupMap(level.SetupPipeId());
                var borrowDeck = pipe.GetDeckSetup(CallersBane.Gameplay.Target.P1) is CallersBane.Gameplay.BorrowDeckSetup;
                levels.Add(new GetTowerInfo.ChallengeInfo(level, unlocked.Contains(level.Id()), pipe.GetGoldReward(), borrowDeck, pipe.GetTitle(), pipe.GetCardReward().Count));
            }

            GetTowerInfo.ChallengeInfo.Sort(levels);
            return this;
        }
    }
}
