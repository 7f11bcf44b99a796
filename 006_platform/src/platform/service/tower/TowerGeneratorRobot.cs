/*
 * Wraps a TowerRobot as the platform AI player used in tower generation. The outer class passes
 * CoreRobot and RespondTo on to the inner robot. The inner robot aborts any game that runs past
 * turn 150.
 */
using CallersBane.Gameplay;

namespace platform.service.tower
{
    public class TowerGeneratorRobot : battle.ai.profile.AiRobot
    {
        public TowerGeneratorRobot(platform.model.entity.Profile robotProfile, AiDifficulty difficulty, AiModules aiModules) :
            base(robotProfile, difficulty, aiModules)
        {
            // The inner robot is built from the same profile id, name, difficulty and modules as
            // the wrapper.
            robot = new TowerRobot(robotProfile.Id().Value, robotProfile.name, difficulty, aiModules);
        }

        private readonly TowerRobot robot;

        public override Robot CoreRobot()
        {
            return robot;
        }

        public override System.Collections.Generic.List<Effect> RespondTo(System.Collections.Generic.List<Effect> effects)
        {
            return robot.RespondTo(effects);
        }

        public class TowerRobot : AiRobot
        {
            public TowerRobot(int profileId, string name, AiDifficulty difficulty, AiModules aiModules) :
                base(profileId, name, difficulty, aiModules) { }

            protected override void MainState(Message msg)
            {
                // Throwing here ends generation. TowerGenerator.IsValid turns this into false,
                // while in a played measurement it propagates to the service's logging.
                if (GetGame().Turn > 150)
                {
                    throw new System.InvalidOperationException("Generation seems to be stuck, breaking");
                }
                base.MainState(msg);
            }
        }
    }
}
