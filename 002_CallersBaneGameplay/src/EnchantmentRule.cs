/*
 * Enchantments attached to units. An EnchantmentRule holds its own rule container, registers
 * itself on the target unit and forwards main-phase begin and end calls to the rules it contains.
 * It is attached either by playing an enchantment card, where Evaluate takes the selected tile's
 * unit, or by other rules through EnchantUnit, BuffUnit or StartbuffUnit, which first set its type
 * and owning players. The type decides whether an EnchantUnit effect is emitted, whether the
 * enchantment tab shows it and whether it can be disenchanted.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public static class EnchantmentTypes
    {
        public static bool IsDisenchantable(this EnchantmentType t)
        {
            // Only STARTBUFF enchantments resist disenchanting; every other type returns true.
            return t != EnchantmentType.STARTBUFF;
        }
    }

    public sealed class EnchantmentInfo
    {
        public readonly string Name;
        public readonly string Description;
        public readonly EnchantmentType Type;

        public EnchantmentInfo(string name, string description, EnchantmentType type)
        {
            Name = name;
            Description = description;
            Type = type;
        }
    }

    public abstract class EnchantmentRule : SelectableTileRule
    {
        public enum EvaluateTurn
        {
            ACTIVE,
            PASSIVE,
            ACTIVE_PASSIVE
        }

        private Unit unit;
        private RuleContainer ruleContainer;
        private EnchantmentType enchantmentType;
        /// <summary>
        /// Stays true for enchantments played from a card; the static helpers and PreventReturnCard
        /// set it to false.
        /// </summary>
        private bool shouldReturnCard = true;

        protected static bool Applies(EvaluateTurn when, bool isActiveTurn)
        {
            // == is left-associative, so this reads (when == ACTIVE) == isActiveTurn: ACTIVE
            // matches the active turn, PASSIVE the passive one, and ACTIVE_PASSIVE matches both.
            return when == EvaluateTurn.ACTIVE_PASSIVE || when == EvaluateTurn.ACTIVE == isActiveTurn;
        }

        protected abstract List<Effect> Enchant(Unit unit);

        /// <summary>
        /// The Add overloads need ruleContainer, which EnchantUnit creates before it calls Enchant,
        /// so they work from Enchant onward.
        /// </summary>
        protected void Add(PhaseRule rule)
        {
            ruleContainer.Add(rule);
        }

        protected void Add(AbilityRule rule)
        {
            ruleContainer.Add(rule);
        }

        protected void Add(EventRule rule)
        {
            ruleContainer.Add(rule);
        }

        protected void Add(ModifierRule rule)
        {
            ruleContainer.Add(rule);
        }

        protected void Add(GameRule rule)
        {
            ruleContainer.Add(rule);
        }

        public RuleContainer Rules()
        {
            return ruleContainer;
        }

        public virtual void OnRemove()
        {
            ruleContainer.OnRemove();
        }

        public EnchantmentType GetEnchantmentType()
        {
            return enchantmentType;
        }

        public override void OnMainBegin(bool isActiveTurn)
        {
            foreach (Rule rule in ruleContainer.Rules())
            {
                rule.OnMainBegin(isActiveTurn);
            }
        }

        public override void OnMainEnd(bool isActiveTurn)
        {
            foreach (Rule rule in ruleContainer.Rules())
            {
                rule.OnMainEnd(isActiveTurn);
            }
        }

        public virtual bool ShowEnchantmentTab()
        {
            return enchantmentType != EnchantmentType.STARTBUFF;
        }

        public virtual EnchantmentInfo GetEnchantmentInfo()
        {
            // Falls back to the source card's name and description; the description is empty when
            // there is no game or no description is found.
            return new EnchantmentInfo(Card().Type.Name, Game?.Cards.Description(Card().Type) ?? "", enchantmentType);
        }

        public sealed override TargetArea GetTargetArea()
        {
            return TargetArea.TILE;
        }

        protected override List<Effect> Evaluate(DataMap data)
        {
            return EnchantUnit(data.Tile1(Game).Unit);
        }

        private List<Effect> EnchantUnit(Unit target)
        {
            // Enchantment cards get the rules the factory builds for them against the target;
            // buffs created by other cards start with an empty container that Enchant fills
            // through Add.
            ruleContainer = Card().IsEnchantment() ? RuleFactory.CreateRulesFor(Game, Card(), target) : new RuleContainer(Game);
            unit = target;
            unit.AddEnchantmentRule(this);
            // Start buffs return only Enchant's effects, with no EnchantUnit effect in front.
            if (enchantmentType == EnchantmentType.STARTBUFF)
            {
                return Enchant(target);
            }

            // The tile is taken before Enchant runs, and the EnchantUnit effect is placed first so
            // it precedes the enchantment's own effects.
            Tile tile = target.Tile();
            List<Effect> enchantEffects = Enchant(target);
            var eval = new List<Effect>(enchantEffects.Count + 1)
                       {
                           new EnchantUnit(tile, this)
                       };
            eval.AddRange(enchantEffects);
            return eval;
        }

        public Unit Unit()
        {
            return unit;
        }

        public bool ShouldReturnCard()
        {
            return shouldReturnCard;
        }

        protected void PreventReturnCard()
        {
            shouldReturnCard = false;
        }

        public bool IsDisenchantable()
        {
            return enchantmentType.IsDisenchantable();
        }

        public override List<string> Tags()
        {
            var tags = new List<string>();
            foreach (Rule rule in ruleContainer.Rules())
            {
                tags.AddRange(rule.Tags());
            }

            return tags;
        }

        public static List<Effect> EnchantUnit(EnchantmentRule enchantment, Unit unit, Card sourceCard)
        {
            return EnchantUnitAs(enchantment, EnchantmentType.ENCHANTMENT, unit, sourceCard);
        }

        public static List<Effect> BuffUnit(EnchantmentRule enchantment, Unit unit, Card sourceCard)
        {
            return EnchantUnitAs(enchantment, EnchantmentType.BUFF, unit, sourceCard);
        }

        public static List<Effect> StartbuffUnit(EnchantmentRule enchantment, Unit unit)
        {
            return EnchantUnitAs(enchantment, EnchantmentType.STARTBUFF, unit, unit.Card);
        }

        private static List<Effect> EnchantUnitAs(EnchantmentRule enchantment, EnchantmentType type, Unit unit, Card sourceCard)
        {
            Game game = unit.Game;
            // Player and opponent come from the enchanted unit, not from the caster, so Player()
            // inside Enchant is the unit's owner even when the source card belongs to the other
            // side.
            enchantment.enchantmentType = type;
            enchantment.shouldReturnCard = false;
            enchantment.Init(game, unit.Player(), GameUtil.OpponentFor(unit), sourceCard);
            return enchantment.EnchantUnit(unit);
        }
    }
}
