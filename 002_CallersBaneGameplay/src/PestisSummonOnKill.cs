using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Each unit this unit kills brings a Beast Rat onto a random empty tile next to it.
    /// </summary>
    public class PestisSummonOnKill : UnitKilledTargetRule
    {
        public PestisSummonOnKill()
        {
        }

        public PestisSummonOnKill(Unit unit) : base(unit)
        {
        }

        protected override List<Effect> Eval(TerminateUnit e)
        {
            return UnitUtil.CreateToken(Game, Game.Cards.ByName("Beast Rat"), Player().ProfileId, Tile().Adjacent(), null);
        }
    }
}
