/*
 * Enchantment for the player's creatures that, when the unit is destroyed, deals 1 damage to every
 * idol of the unit's opponent, with the enchantment card as the source.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class FaithChains : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new FaithChainsEffect(unit, Card()));
            return new List<Effect>();
        }

        internal class FaithChainsEffect : UnitDestroyedRule
        {
            internal Player opponent;
            internal Card card;

            public FaithChainsEffect(Unit unit, Card card) : base(unit)
            {
                // The opponent is worked out once, at construction, rather than when the unit is
                // destroyed.
                opponent = GameUtil.OpponentFor(unit);
                this.card = card;
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                List<Effect> effects = new List<Effect>();
                foreach (Idol idol in opponent.Board.Idols)
                {
                    // The effects of each idol are collected into one list; with 5 idols, five
                    // damage calls are made.
                    effects.AddRange(idol.Damage(1, card));
                }
                return effects;
            }
        }
    }
}
