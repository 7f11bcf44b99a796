/*
 * Places a unit through AddUnitSetup, then changes that unit's ap, ac and hp by the given amounts.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AddModUnitSetup : AddUnitSetup
    {
        private readonly int ap;
        private readonly int ac;
        private readonly int hp;

        public AddModUnitSetup(Target target, string cardTypeName, int row, int col, int ap, int ac, int hp, CardDatabase cards)
            : base(target, cardTypeName, row, col, cards)
        {
            this.ap = ap;
            this.ac = ac;
            this.hp = hp;
        }

        public override List<Effect> OnInit(Game game)
        {
            // The base call must run first so the tile holds the new unit. Only the effects
            // returned by ModifyAc are added to the list.
            List<Effect> e = base.OnInit(game);

            Unit u = GetPlayer(game).Board.TileFor(GetPos()).Unit;
            u.ModifyAp(ap);
            e.AddRange(u.ModifyAc(ac));
            u.ModifyHp(hp);

            return e;
        }
    }
}
