/*
 * Declares rules supplying phase and event rules, tracking removal and reacting at main-phase
 * bounds, plus a battle event consumer.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public interface IRules
    {
        List<PhaseRule> PhaseRules(Phase p);
        List<EventRule> EventRules();
        bool IsRemoved();
        void OnRemove();
        void OnMainBegin(bool isActiveTurn);
        void OnMainEnd(bool isActiveTurn);
    }

    public interface IBattleEventConsumer
    {
        void OnEvent(BattleEvent e);
    }
}
