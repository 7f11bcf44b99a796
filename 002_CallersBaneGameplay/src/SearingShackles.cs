/*
 * Makes the enchanted unit take 2 magical damage each time it moves. At every turn end it deals 1
 * damage to the idol in its row on its board.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class SearingShackles : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new DamageIdolAtTurnEnd(unit, Card()));
            Add(new DamageOnMove(unit, Card()));
            return new List<Effect>();
        }
        
        private class DamageOnMove : EventRule {
            private readonly Card card;

            public DamageOnMove(Unit unit, Card card) : base(unit) {
                this.card = card;
            }
            
            public override bool IsTrigger(Effect e) {
                // The type check comes first, so the cast to MoveUnit cannot fail.
                return e is MoveUnit && IsTrigger((MoveUnit) e);
            }

            public bool IsTrigger(MoveUnit e) {
                // Only moves by this unit count, and none once it has been destroyed.
                return e.Unit == Unit() && !e.Unit.IsDestroyed();
            }

            public override List<Effect> Eval(Effect trigger) {
                return ((MoveUnit) trigger).Unit.Damage(
                    AttackType.UNDEFINED, DamageType.MAGICAL, 2, card);
            }
        }

        private class DamageIdolAtTurnEnd : TurnEndPhaseRule {
            private readonly Card card;
            
            public DamageIdolAtTurnEnd(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            public override List<Effect> Eval() {
                var position = Unit().Tile();
                // The row is read at turn end, so the idol hit follows the unit's latest position.
                return position.Board.Idols[position.Position.Row].Damage(1, card);
            }
        }
    }
}
