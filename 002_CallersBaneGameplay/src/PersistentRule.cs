/*
 * Spells that stay in play for a number of rounds. On evaluation a PersistentRule builds its rule
 * container, adds its RemoveAfterRounds counter and then lets the subclass add further rules. The
 * counter drops by one at each of the owner's main phases, and when it reaches zero it removes the
 * spell from its player once.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class PersistentRule : SpellRule
    {
        public const int Infinity = int.MaxValue;

        protected RuleContainer ruleContainer;
        private readonly RemoveAfterRounds removeRule;

        protected PersistentRule(int rounds)
        {
            removeRule = new RemoveAfterRounds(rounds, this);
        }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return NoSel();
        }

        /// <summary>
        /// ruleContainer exists only after this runs, so the subclass Eval, OnRemove and GetRules
        /// all depend on it; removeRule is added before Eval so it sits in the container the
        /// subclass extends.
        /// </summary>
        protected sealed override List<Effect> Evaluate(DataMap data)
        {
            ruleContainer = RuleFactory.CreateRulesFor(Game, Card(), null);
            ruleContainer.Add(removeRule);
            return Eval(data);
        }

        protected RemoveAfterRounds GetRemovalRule()
        {
            return removeRule;
        }

        public int GetRoundsLeft()
        {
            return removeRule.GetRoundsLeft();
        }

        public void ModifyRoundsLeft(int amount)
        {
            // A positive amount extends the spell; a negative one shortens it and can remove it at
            // once.
            removeRule.ModifyAc(amount);
        }

        public void OnRemove()
        {
            ruleContainer.OnRemove();
        }

        public IRules GetRules()
        {
            return ruleContainer;
        }
    }

    public sealed class RemoveAfterRounds : TurnBeginPhaseRule
    {
        private int roundsLeft;
        private bool removed;
        private readonly PersistentRule rule;

        public RemoveAfterRounds(int rounds, PersistentRule rule)
        {
            roundsLeft = rounds;
            this.rule = rule;
        }

        public override void OnMainBegin(bool isActiveTurn)
        {
            base.OnMainBegin(isActiveTurn);
            // An Infinity count never ticks down here, though ModifyAc can still change it
            // directly.
            if (!isActiveTurn || roundsLeft == PersistentRule.Infinity)
            {
                return;
            }

            ModifyAc(-1);
        }

        public void ModifyAc(int diff)
        {
            roundsLeft += diff;
            if (roundsLeft <= 0)
            {
                // removed prevents a second RemoveRule once the count is at or below zero; for
                // example, ModifyAc(-1) at 0 gives -1 and does nothing more.
                if (!removed)
                {
                    rule.Player().RemoveRule(rule);
                }

                removed = true;
            }
        }

        public int GetRoundsLeft()
        {
            return roundsLeft;
        }

        public override List<Effect> Eval()
        {
            return new List<Effect>();
        }
    }
}
