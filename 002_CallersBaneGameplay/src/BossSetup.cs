/*
 * Places a token unit for the target player and marks it as a boss. It then applies a Boss start
 * buff built from the ap and hp buffs and the selectable flag.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BossSetup : InitSetup
    {
        private readonly CardType cardType;
        private readonly Position pos;
        private readonly int apBuff;
        private readonly int hpBuff;
        private readonly bool isSelectable;

        public BossSetup(Target target, string cardTypeName,
                         int row, int col,
                         int apBuff, int hpBuff,
                         bool isSelectable,
                         CardDatabase cards)
            : base(target)
        {
            cardType = cards.FindByName(cardTypeName);
            pos = Position.Get(row, col);
            this.apBuff = apBuff;
            this.hpBuff = hpBuff;
            this.isSelectable = isSelectable;
        }

        public override List<Effect> OnInit(Game game)
        {
            List<Effect> effects = new List<Effect>();
            effects.AddRange(AddUnit(game, cardType, pos));
            // The unit is read back from the board after AddUnit, which throws if the tile was
            // already occupied.
            Unit unit = GetPlayer(game).Board.GetUnit(pos);
            unit.SetBoss(true);

            // The effects of placing the unit come first, followed by those of the buff.
            effects.AddRange(EnchantmentRule.StartbuffUnit(new Boss(apBuff, hpBuff, isSelectable), unit));

            return effects;
        }

        public string Describe()
        {
            return "boss " + cardType.Name;
        }
    }
}
