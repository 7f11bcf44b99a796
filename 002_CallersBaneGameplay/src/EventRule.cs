using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Base for rules that react to effects. The rules engine offers every new effect to IsTrigger
    /// and adds what Eval returns. A rule owned by a unit gets it through Init(Unit); rules owned
    /// by a player (persistent cards) have no unit.
    /// </summary>
    public abstract class EventRule : Rule
    {
        private Unit unit;

        protected EventRule()
        {
        }

        protected EventRule(Unit unit)
        {
            Init(unit);
        }

        public void Init(Unit u)
        {
            Init(u.Game, u);
        }

        /// <summary>
        /// For rules owned by a player rather than a unit: the unit may be null.
        /// </summary>
        public void Init(Game game, Unit u = null)
        {
            Game = game;
            unit = u;
        }

        public abstract bool IsTrigger(Effect e);

        public abstract List<Effect> Eval(Effect trigger);

        /// <summary>
        /// Whether the rule still reacts while its unit is being removed from the board.
        /// </summary>
        public virtual bool TriggerAfterDeath()
        {
            return false;
        }

        /// <summary>
        /// Whether a setup may give this rule to the unit.
        /// </summary>
        public virtual bool CanApplyTo(Unit unit)
        {
            return true;
        }

        public Unit Unit()
        {
            return unit;
        }

        protected Tile Tile()
        {
            return unit.Tile();
        }

        protected Board Board()
        {
            return unit.Tile().Board;
        }

        protected Player Player()
        {
            return unit.Player();
        }

        protected Card Card()
        {
            return unit.Card;
        }
    }
}
