/*
 * Sets one idol of the target player, chosen by its index in Board.Idols, to the given amount as
 * both max and current hp, so it starts full.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IdolSetup : InitSetup
    {
        private readonly int row;
        private readonly int amount;

        public IdolSetup(Target target, int row, int amount)
            : base(target)
        {
            this.row = row;
            this.amount = amount;
        }

        public override List<Effect> OnInit(Game game)
        {
            Idol idol = GetPlayer(game).Board.Idols[row];
            idol.SetMaxHp(amount);
            idol.SetHp(amount);

            return new List<Effect>();
        }

        public int Row() { return row; }

        public int Hp() { return amount; }
    }
}
