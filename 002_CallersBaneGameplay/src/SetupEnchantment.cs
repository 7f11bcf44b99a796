/*
 * Wraps a list of rules in an enchantment that, when applied to a unit, adds each rule under its
 * kind. SetupClassAttribute is a marker allowed only on classes.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SetupClassAttribute : Attribute { }

    [SetupClass]
    public class SetupEnchantment : EnchantmentRule
    {
        private readonly List<Rule> rules = new List<Rule>();

        public SetupEnchantment(Rule rule)
        {
            rules.Add(rule);
        }

        public SetupEnchantment(params Rule[] rules)
        {
            this.rules.AddRange(rules);
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            // Each rule is checked against the kinds in a fixed order (attack, modifier, phase,
            // event, ability) and the first match wins, so a rule of several kinds is added only
            // once.
            foreach (Rule r in rules)
            {
                AttackRule a = r as AttackRule;
                if (a != null)
                {
                    if (!a.CanOverride(unit))
                    {
                        throw new InvalidOperationException("Trying to add an attackrule that can override unit: "
                                                                + a.GetType().Name + " on " + unit);
                    }
                    // Attack rules must pass CanOverride for the unit and are bound to it with
                    // Init before being added.
                    a.Init(unit);
                    Add(a);
                    continue;
                }

                ModifierRule m = r as ModifierRule;
                if (m != null)
                {
                    Add(m);
                    continue;
                }

                PhaseRule p = r as PhaseRule;
                if (p != null)
                {
                    Add(p);
                    continue;
                }

                EventRule e = r as EventRule;
                if (e != null)
                {
                    Add(e);
                    continue;
                }

                AbilityRule ar = r as AbilityRule;
                if (ar != null)
                {
                    Add(ar);
                    continue;
                }

                // A rule of any other kind throws, and any rules earlier in the list have already
                // been added by then.
                throw new InvalidOperationException("Can't add rule to setup enchantment: " + r.GetType().Name);
            }
            return new List<Effect>();
        }

        public override EnchantmentInfo GetEnchantmentInfo()
        {
            return EnchantmentUtil.BuildInfo(this);
        }
    }
}
