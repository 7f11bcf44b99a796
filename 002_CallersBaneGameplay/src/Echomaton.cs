/*
 * Enchantment that gives the unit +2 attack each time a spell is played for which IsPlayer is
 * false. When the unit is destroyed with at least 3 attack, it adds 1 energy to its player's
 * output.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Echomaton : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncApOnSpellPlayed(unit));
            Add(new EchomatonDeath(unit));
            return new List<Effect>();
        }

        class EchomatonDeath : UnitDestroyedRule
        {
            public EchomatonDeath(Unit unit)
                : base(unit) { }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // Attack is read at destruction time, so bonuses gained from earlier spells count.
                // For example, base 1 plus one +2 reaches 3 and pays out.
                if (Unit().Ap() >= 3)
                {
                    Unit().Player().Output.Inc(ResourceType.ENERGY, 1);
                }
                return new List<Effect>();
            }
        }

        class IncApOnSpellPlayed : CardPlayedRule
        {
            public IncApOnSpellPlayed(Unit unit)
                : base(unit) { }

            protected override bool IsTrigger(CardPlayed e)
            {
                return e.Card.IsSpell() && !IsPlayer(e);
            }

            /// <summary>
            /// Opts this rule into triggering after the unit's death.
            /// </summary>
            public override bool  TriggerAfterDeath()
            {
                return true;
            }

            public override List<Effect> Eval(Effect trigger)
            {
                Unit().ModifyAp(2);
                return new List<Effect>();
            }
        }
    }
}
