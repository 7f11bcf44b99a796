/*
 * Base for unit abilities that can be used a limited number of times per turn. InitAbilityRule
 * binds the ability to its unit and game. OnMainBegin refills the usage counter at the start of
 * the owner's turn. Each use goes through Evaluate, which runs the subclass Eval and then spends
 * one usage. Counts read through GetMaxUsages and GetUsagesLeft pass through any ABILITY_USAGE
 * modifier rules, and IsActive joins that count with the subclass's own IsAbilityActive check.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class AbilityRule : SelectableTileRule
    {
        /// <summary>
        /// Sentinel for unlimited uses; IncMaxUsages and DecMaxUsages leave a sentinel maximum
        /// unchanged.
        /// </summary>
        public const int INFINITE = int.MaxValue;
        public const int INFINITESIMAL = int.MinValue;

        private Unit unit;
        private int maxUsages;
        private int usages;

        protected AbilityRule()
        {
            // Without a limit both counters start at INFINITE; each use still lowers usages, but
            // the next refill restores it.
            usages = maxUsages = INFINITE;
        }

        protected AbilityRule(int maxUsages)
        {
            this.maxUsages = maxUsages;
            usages = maxUsages;
        }

        protected static Resources FREE => new Resources();

        public void InitAbilityRule(Player player, Player opponent, Unit unit)
        {
            this.unit = unit;
            // Must run before Game, Board or Tile are used, since Init supplies the game and this
            // line sets the unit.
            Init(unit.Game, player, opponent, unit.Card);
        }

        public sealed override void OnMainBegin(bool isActiveTurn)
        {
            if (isActiveTurn)
            {
                ResetUsedThisTurn();
            }
        }

        public void ResetUsedThisTurn()
        {
            usages = maxUsages;
        }

        public void IncMaxUsages(int amount = 1)
        {
            if (maxUsages == INFINITE || maxUsages == INFINITESIMAL)
            {
                return;
            }

            // Raising both counters grants an extra use this turn: with max 1 and usages 0,
            // IncMaxUsages() gives max 2 and usages 1.
            maxUsages += amount;
            usages += amount;
        }

        public void DecMaxUsages(int amount = 1)
        {
            if (maxUsages == INFINITE || maxUsages == INFINITESIMAL)
            {
                return;
            }

            maxUsages -= amount;
            usages -= amount;
        }

        public int GetMaxUsages()
        {
            return ModifiedUsages(maxUsages);
        }

        public int GetUsagesLeft()
        {
            return ModifiedUsages(usages);
        }

        private int ModifiedUsages(int unmodified)
        {
            // Modifiers receive the raw count and may change it; with no game or no ABILITY_USAGE
            // rules the raw value is returned.
            return Game != null && Game.HasModifierRules(ModifierType.ABILITY_USAGE)
                ? Game.Rules.ApplyModifierRulesFor(ModifierType.ABILITY_USAGE, new AbilityAttr(this), unit, unmodified)
                : unmodified;
        }

        public bool IsActive()
        {
            return GetUsagesLeft() > 0 && IsAbilityActive();
        }

        protected abstract bool IsAbilityActive();

        protected sealed override List<Effect> Evaluate(DataMap data)
        {
            var effects = new List<Effect>(Eval(data));
            // The usage is spent only after Eval has built its effects; with maxUsages 1, one use
            // leaves 0, so IsActive is false until the next active main phase.
            usages--;
            return effects;
        }

        protected abstract List<Effect> Eval(DataMap data);

        public string DisplayName()
        {
            return GetDisplayInfo().Name;
        }

        public string DisplayDescription()
        {
            return GetDisplayInfo().Description;
        }

        protected abstract DisplayInfo GetDisplayInfo();

        public abstract Resources Cost();

        public Unit Unit()
        {
            return unit;
        }

        protected Board Board()
        {
            return Tile().Board;
        }

        protected Tile Tile()
        {
            return Unit().Tile();
        }

        public override SortedSet<SubType> SubTypes()
        {
            return new SortedSet<SubType>();
        }

        protected sealed class DisplayInfo
        {
            public readonly string Name;
            public readonly string Description;

            public DisplayInfo(string name, string description)
            {
                Name = name;
                Description = description;
            }
        }
    }
}
