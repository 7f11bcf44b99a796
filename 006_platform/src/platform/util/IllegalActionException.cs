/*
 * Unchecked exception for a battle action that is not allowed. The two-argument form builds the
 * message "action=<action's runtime type name> state=<phase's JavaClassName()>".
 */
using battle.phase;
using platform.message.battle.action;

namespace platform.util {
    using GamePhase = battle.phase.GamePhase;
    using RuntimeException = java.lang.RuntimeException;

    public class IllegalActionException : RuntimeException {
        public IllegalActionException(GamePhase handler, BattleAction action)
            : base("action=" + action.GetType().Name + " state=" + handler.JavaClassName()) { }

        public IllegalActionException(string message) : base(message) { }
    }
}
