/*
 * Enchantment for any creature that returns the unit's card to its owner's hand when the unit is
 * destroyed or terminated, unless the unit is a token. On termination with a live attacker, the
 * attacker is also removed from its tile, an UnsummonUnit effect for that tile is emitted, and the
 * attacker's card goes back to its player's hand.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DivineMark : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new DivineMarkEffect(unit));
            return new List<Effect>();
        }

        internal class DivineMarkEffect : UnitTerminatedOrDestroyedRule
        {
            public DivineMarkEffect(Unit unit)
                : base(unit) { }

            public override List<Effect> OnDestroy(RemoveUnit e)
            {
                Pushback(Unit());
                return new List<Effect>();
            }

            public override List<Effect> OnTerminate(TerminateUnit e)
            {
                List<Effect> ret = new List<Effect>();
                Pushback(Unit());
                if (e.AttackerUnit != null && !e.AttackerUnit.IsRemoved())
                {
                    // The tile is read before the unit is removed so that UnsummonUnit can still
                    // name it; RemoveUnit may add its own effects to ret.
                    Tile tile = e.AttackerUnit.Tile();
                    tile.RemoveUnit(ret);
                    ret.Add(new UnsummonUnit(tile));
                    Pushback(e.AttackerUnit);
                }
                return ret;
            }

            private void Pushback(Unit u)
            {
                // Tokens have no card to return, so nothing is moved for them.
                if (!u.IsToken())
                {
                    u.Player().MoveCardToHand(u.Card);
                }
            }
        }
    }
}
