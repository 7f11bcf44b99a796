/*
 * Action that ends the current phase, or, during the Init phase, marks the sender as ready. Phase
 * holds the phase the sender expects to be current. CheckAllowed rejects the action when Phase
 * differs from the game's phase, except during Init, where any value passes, and when Phase is
 * null. Timeout is set only by NewTimeout.
 */
namespace CallersBane.Gameplay
{
    public sealed class EndPhase: BattleAction
    {
        public GamePhaseType? Phase;
        public bool Timeout;

        public EndPhase()
        {
        }

        private EndPhase(GamePhaseType phase)
        {
            Phase = phase;
        }

        public static EndPhase NewInit()
        {
            return new EndPhase(GamePhaseType.Init);
        }

        public static EndPhase NewMain()
        {
            return new EndPhase(GamePhaseType.Main);
        }

        public static EndPhase NewPreMain()
        {
            return new EndPhase(GamePhaseType.PreMain);
        }

        public static EndPhase NewTimeout(GamePhaseType phase)
        {
            return new EndPhase(phase) { Timeout = true };
        }

        protected override void CheckAllowed()
        {
            // Unlike the default check, this one also lets the non-active player send the action.
            Game.CheckAllowedFor(allowUncontestedSender: false, allowOtherForAction: true, allowMulligan: false);
            var type = Game.PhaseType;
            if (Phase != null && type != GamePhaseType.Init && type != Phase)
                throw new IllegalActionException("Phase name doesn't match. Msg phase: " + Phase + " actual: " + type);
        }

        protected override void DoHandle()
        {
            // The branch depends on the game's actual phase, not on the Phase field.
            if (Game.PhaseType == GamePhaseType.Init)
                Game.Ready(Sender.Color);
            else
                Game.EndPhase();
        }

        public override string ToString()
        {
            // Any Phase other than Init, including null, prints "end". Init prints "ready" plus
            // the sender's color, matching the forms Parse accepts.
            return Phase != GamePhaseType.Init ? "end" : "ready " + ColorName(Sender);
        }
    }
}
