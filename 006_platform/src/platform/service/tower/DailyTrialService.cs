/*
 * Once per run of the "daily_trial" job, swaps a fresh pre-generated trial into the daily tower
 * level for each of the three difficulties. Init starts the job thread. Execute calls Update for
 * EASY, MEDIUM and HARD in turn. Each Update takes one unused trial, writes its code and
 * description into the daily level, and marks it used.
 */
using platform.model.entity.challanges;
using platform.model.entity.setup;
using platform.service.server;
using platform.util;

namespace platform.service.tower
{
    public class DailyTrialService
    {
        public static void Init()
        {
            new DailyTrialThread().Start();
        }

        private class DailyTrialThread : JobThread
        {
            public DailyTrialThread() : base("daily_trial")
            {
            }

            public override int Execute(int currentState)
            {
                this.Update(TowerLevelEntity.Difficulty.EASY);
                this.Update(TowerLevelEntity.Difficulty.MEDIUM);
                this.Update(TowerLevelEntity.Difficulty.HARD);
                return 0;
            }

            private void Update(TowerLevelEntity.Difficulty difficulty)
            {
                // If no unused trial is left for this difficulty, only an error is logged and the
                // daily level keeps its previous code and description.
                TowerDailyEntity unused = TowerDailyEntity.GetUnused(difficulty);
                if (unused == null)
                {
                    LogUtil.game.Error("Could not find any generated unused trial.");
                    return;
                }
                TowerLevelEntity towerLevel = TowerLevelEntity.Find(TowerLevelEntity.Type.DAILY, difficulty);
                // The trial's code goes into the setup pipe that the daily level points to. The
                // trial is then marked used so a later run does not pick it again.
                SetupPipeEntity.Find(towerLevel.SetupPipeId()!.Value).SetCode(unused.Code());
                unused.SetUsedNow();
                towerLevel.SetDescription(unused.Description());
                // Unlock records for this level are deleted so that progress on the old trial does
                // not carry over to the new one.
                TowerUnlockEntity.DeleteLevel(towerLevel.Id());
            }
        }
    }
}
