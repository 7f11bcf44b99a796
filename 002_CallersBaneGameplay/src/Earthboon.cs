/*
 * Enchantment that raises the unit's attack by 2 for every rule held by either player and lowers
 * its countdown by 1 whenever a Lingering card is played.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Earthboon : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new EarthboonModifier(unit));
            Add(new EarthboonDecCountdown(unit));
            return new List<Effect>();
        }

        class EarthboonDecCountdown : CardPlayedRule
        {
            public EarthboonDecCountdown(Unit unit)
                : base(unit) { }

            public override List<Effect> Eval(Effect trigger)
            {
                // The countdown change is returned as effects, so it becomes part of the trigger's
                // result.
                return Unit().ModifyAc(-1);
            }

            protected override bool IsTrigger(CardPlayed e)
            {
                return e.Card.IsSubType(SubType.Lingering);
            }
        }

        class EarthboonModifier : SelfModifier
        {
            public EarthboonModifier(Unit unit)
                : base(unit) { }

            public override HashSet<ModifierType> Types()
            {
                return ModifierTypes.OnlyAp;
            }

            /// <summary>
            /// The count is read on each evaluation, so the bonus follows the current rule totals.
            /// For example, white holding 2 rules and black holding 1 gives val + 6.
            /// </summary>
            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                return val + 2 *
                    (other.Game.White.Rules().Count +
                    other.Game.Black.Rules().Count);
            }
        }
    }
}
