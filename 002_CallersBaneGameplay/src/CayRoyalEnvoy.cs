/*
 * Two rules share one UseCounter that allows a single use. The trigger rule draws a card for the
 * unit's owner when an enemy unit is terminated in combat during that owner's turn. The reset rule
 * restores the counter at OnMainEnd when isActiveTurn is true, so the counter allows at most one
 * draw before the next reset.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the cayRoyalEnvoy card.
    public class CayRoyalEnvoy : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            UseCounter useCounter = UseCounter.Once();
            Add(new CayHandoutResetRule(useCounter));
            Add(new CayTriggerRule(unit, useCounter));
            return new List<Effect>();
        }

        private class CayHandoutResetRule : DummyPhaseRule {
            private readonly UseCounter useCounter;

            internal CayHandoutResetRule(UseCounter useCounter) {
                this.useCounter = useCounter;
            }

            /// <summary>
            /// When isActiveTurn is false nothing is reset, and a counter that is already used
            /// stays used.
            /// </summary>
            public override void OnMainEnd(bool isActiveTurn) {
                if (isActiveTurn) {
                    useCounter.Reset();
                }
                base.OnMainEnd(isActiveTurn);
            }
        }

        private class CayTriggerRule : AnyUnitTerminatedRule {
            private readonly UseCounter useCounter;

            public CayTriggerRule(Unit unit, UseCounter useCounter) : base(unit) {
                this.useCounter = useCounter;
            }

            protected override bool IsTrigger(TerminateUnit e) {
                // CanUse is checked here and Use is called in Eval, so a second combat kill before
                // the reset fails this check.
                return e.DestroyedInCombat() && useCounter.CanUse()
                        && e.TargetUnit.Player() != Unit().Player()
                        && Unit().Player() == Game.ActivePlayer;
            }

            protected override List<Effect> Eval(TerminateUnit trigger) {
                useCounter.Use();
                return Unit().Player().DrawCards(1);
            }
        }
    }
}
