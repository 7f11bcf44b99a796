/*
 * Adapts platform card types to the gameplay library's rule factory. Each card type's rule
 * functions are turned lazily into RuleSpecs and handed to CreateRules with a null second
 * argument. The list variant keeps every ability rule. The single-rule variants return the first
 * rule of the requested kind, or null when the card has none.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity.card;
using platform.util.function;
using CardType = platform.model.entity.card.CardType;
using Function = platform.util.function.Function;

namespace battle.rule {

    public static class RuleFactory {

        private static IEnumerable<RuleSpec> Specs(CardType ct) {
            // Lazy iterator: the conversion to RuleSpec runs only as CreateRules enumerates, once
            // per consumer.
            foreach (Function f in ct.GetRules()) yield return f.ToRuleSpec();
        }

        public static List<AbilityRule> CreateAbilityRuleStubsFor(CardType ct) {
            // The rules are copied into a new list, so the caller gets a materialized collection
            // rather than a lazy sequence.
            return new List<AbilityRule>(CallersBane.Gameplay.RuleFactory
                    .CreateRules<AbilityRule>(Specs(ct), null));
        }

        public static AttackRule CreateAttackRuleStubFor(CardType ct) {
            IEnumerator<AttackRule> rules = CallersBane.Gameplay.RuleFactory
                    .CreateRules<AttackRule>(Specs(ct), null).GetEnumerator();
            // Only the first matching rule is taken; further rules of the same kind are ignored,
            // and an empty sequence yields null.
            return rules.MoveNext() ? rules.Current : null;
        }

        public static AttackPhaseRule CreateAttackPhaseRuleStubFor(CardType ct) {
            IEnumerator<AttackPhaseRule> rules = CallersBane.Gameplay.RuleFactory
                    .CreateRules<AttackPhaseRule>(Specs(ct), null).GetEnumerator();
            return rules.MoveNext() ? rules.Current : null;
        }

        public static SpellRule CreateSpellRuleStubFor(CardType ct) {
            IEnumerator<SpellRule> rules = CallersBane.Gameplay.RuleFactory
                    .CreateRules<SpellRule>(Specs(ct), null).GetEnumerator();
            return rules.MoveNext() ? rules.Current : null;
        }

        public static Rule CreateRule(Function function) {
            // Converts a single function directly, without going through a card type.
            return CallersBane.Gameplay.RuleFactory.CreateRule(function.ToRuleSpec());
        }
    }

}
