/*
 * Sets every idol of the target player to the given amount as both max and current hp. It produces
 * no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IdolsSetup : InitSetup
    {
        private readonly int amount;

        public IdolsSetup(Target target, int amount)
            : base(target)
        {
            this.amount = amount;
        }

        public override List<Effect> OnInit(Game game)
        {
            foreach (Idol idol in GetPlayer(game).Board.Idols)
            {
                idol.SetMaxHp(amount);
                idol.SetHp(amount);
            }
            return new List<Effect>();
        }

        public int GetAmount()
        {
            return amount;
        }
    }
}
