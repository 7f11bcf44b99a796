/*
 * Resolves a card type by name and a board position once, at construction. On init it places a
 * token of that type at that position for the target player.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AddUnitSetup : InitSetup
    {
        private readonly CardType cardType;
        private readonly Position pos;

        public AddUnitSetup(Target target, string cardTypeName,
                            int row, int col, CardDatabase cards)
            : base(target)
        {
            cardType = cards.FindByName(cardTypeName);
            pos = Position.Get(row, col);
        }

        public override List<Effect> OnInit(Game game)
        {
            return AddUnit(game, cardType, pos);
        }

        protected Position GetPos()
        {
            return pos;
        }
    }
}
