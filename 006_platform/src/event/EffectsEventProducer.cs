/*
 * Turns a list of resolved gameplay effects into stats events by checking each effect's runtime
 * type and forwarding it to the matching EventProducer method, which applies its own simulation
 * and spectate checks.
 */
using System.Collections.Generic;
using battle;
using CallersBane.Gameplay;
using Game = battle.Game;
namespace @event
{
    public class EffectsEventProducer
    {
        public static void Produce(Game game, List<Effect> effects)
        {
            // Effects are handled in list order. The first matching type check wins, and a null
            // entry or an effect of any other type produces no event.
            foreach (Effect effect in effects)
            {
                if (effect is DamageIdol)
                {
                    DamageIdol damageIdol = (DamageIdol)effect;
                    EventProducer.DamageIdol(game, damageIdol);
                }
                else if (effect is DamageUnit)
                {
                    DamageUnit damageUnit = (DamageUnit)effect;
                    EventProducer.DamageUnit(game, damageUnit);
                }
                else if (effect is MoveUnit)
                {
                    MoveUnit moveUnit = (MoveUnit)effect;
                    EventProducer.MoveUnit(game, moveUnit.From, moveUnit.Unit);
                }
                else if (effect is HealUnit)
                {
                    HealUnit healUnit = (HealUnit)effect;
                    EventProducer.HealUnit(game, healUnit);
                }
            }
        }
    }
}
