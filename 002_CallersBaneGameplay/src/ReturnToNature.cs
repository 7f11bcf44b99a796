/*
 * Gives each creature in a radius-7 area a "Decomposing" enchantment until end of turn: -1 health
 * plus a rule that fires when that unit is destroyed. On a destruction the caster gains 1 growth
 * output. A single UseCounter is created per cast and shared by every enchantment and rule, so it
 * limits the payout across the whole area. The enchantment carries the counter and the receiver
 * into a ReturnToNatureRule attached to each unit.
 */
using CallersBane;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class ReturnToNature : AreaRadius7Spell
	{
        protected override List<Effect> Eval(TileSet targetTiles)
		{
			// Created once per cast, not once per creature, so the growth bonus is counted across
			// all enchanted creatures together.
			UseCounter once = UseCounter.Once();
            List<Effect> effects = new List<Effect>();
            foreach (Unit creature in targetTiles.UnitFilter().Creatures())
			{
				effects.AddRange(EnchantmentRule.BuffUnit(new ReturnToNatureEnchantment(Player(), once), creature, Card()));
			}
            return effects;
		}

        public class ReturnToNatureRule : UnitDestroyedRule
        {
            private readonly Player player;
            /// <summary>
            /// This counter is shared with the other rules made by the same cast.
            /// </summary>
            private readonly UseCounter useCounter;

            public ReturnToNatureRule(Player player, Unit unit, UseCounter useCounter) : base(unit)
            {
                this.player = player;
                this.useCounter = useCounter;
            }
            public override bool IsTrigger(RemoveUnit e)
            {
                // The counter is checked in IsTrigger, so later destructions do not fire once it
                // is used up.
                return base.IsTrigger(e) && useCounter.CanUse();
            }
            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                player.Output.Inc(ResourceType.GROWTH, 1);
                // Use marks the shared counter; e.g. two enchanted creatures destroyed under
                // Once() give 1 growth in total.
                useCounter.Use();
                return new List<Effect>();
            }
        }

        public class ReturnToNatureEnchantment : UntilEndOfTurnEnchantment
        {
            private readonly UseCounter useCounter;
            /// <summary>
            /// The receiver is the caster, not the unit's owner, so the growth goes to the caster
            /// even when an enemy creature is destroyed.
            /// </summary>
            private readonly Player receiver;

            public ReturnToNatureEnchantment(Player receiver, UseCounter useCounter)
            {
                this.useCounter = useCounter;
                this.receiver = receiver;
            }

            protected override List<Effect> Enchant(Unit unit)
            {
                Add(new IncHp(unit, -1));
                Add(new ReturnToNatureRule(receiver, unit, useCounter));
                return new List<Effect>();
            }

            public override EnchantmentInfo GetEnchantmentInfo()
            {
                return new EnchantmentInfo("Decomposing", "This unit's Health is decreased by 1 until end of turn.", GetEnchantmentType());
            }
        }
    }
}
