/*
 * Extends the gameplay DescBuilder with chainable calls that return this subtype. CardType sets
 * the name from the card's "name" tag or its name, and a Function is first turned into a Rule by
 * RuleFactory.
 */
using CallersBane.Gameplay;
using platform.util.function;
using Function = platform.util.function.Function;

namespace platform.model.entity.card
{
    public class DescBuilder : CallersBane.Gameplay.DescBuilder
    {
        public DescBuilder CardType(CardType ct)
        {
            Name(ct.tags.GetString("name", ct.name));
            return this;
        }

        public DescBuilder Rule(Function rule)
        {
            return Rule(global::battle.rule.RuleFactory.CreateRule(rule));
        }

        public new DescBuilder Rule(Rule rule)
        {
            base.Rule(rule);
            return this;
        }
    }
}
