/*
 * Enchantment that, after the unit damages an idol, arms a one-shot modifier that makes the next
 * countdown reset come out as 0. The Pillage rule calls Act through IAction, which sets pending.
 * While pending is set, the modifier applies; when the attribute marks a reset, it returns 0 and
 * clears pending. Any other countdown evaluation passes the value through unchanged.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class JarlUrhald : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            ResetAcModifier resetAcModifier = new ResetAcModifier(unit, 0);
            Add(resetAcModifier);
            Add(new JarlPillageRule(unit, resetAcModifier));
            return new List<Effect>();
        }

        class ResetAcModifier : SelfModifier, ILateEvaluation, IAction
        {
            private bool pending;
            private readonly int value;

            internal ResetAcModifier(Unit unit, int value)
                : base(unit)
            {
                this.value = value;
            }

            public override HashSet<ModifierType> Types()
            {
                return ModifierTypes.OnlyAc;
            }

            public override bool AppliesTo(Unit p)
            {
                // Applies only while pending is set, so an unarmed modifier has no effect.
                return base.AppliesTo(p) && pending;
            }
            
            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                // The cast assumes that countdown attributes are BaseAcAttr. Example: a base of 3
                // at the first reset after pillaging yields 0 once; later resets are left alone
                // until the next pillage.
                if (((BaseAcAttr) attr).IsReset)
                {
                    pending = false;
                    return 0;
                }
                return val;
            }

            public void Act()
            {
                pending = true;
            }
        }

        class JarlPillageRule : Pillage
        {
            private readonly IAction action;

            public JarlPillageRule(Unit unit, IAction action)
                : base(unit)
            {
                this.action = action;
            }

            public override List<Effect> Eval(DamageIdol e)
            {
                action.Act();
                return new List<Effect>();
            }
        }

        /// <summary>
        /// Lets the pillage rule arm the modifier without depending on its concrete type.
        /// </summary>
        interface IAction
        {
            void Act();
        }
    }
}
