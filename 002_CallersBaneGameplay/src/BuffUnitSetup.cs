/*
 * Finds an existing unit at a row and column on the target player's board and applies to it a
 * BuffUnit built from a card type name.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BuffUnitSetup : InitSetup
    {
        private readonly Target target;
        private readonly BuffUnitCreatedSetup.BuffUnit buffUnit;
        private readonly int row;
        private readonly int col;

        public BuffUnitSetup(Target target, string cardTypeName,
                             int row, int col,
                             CardDatabase cards)
            : base(target)
        {
            this.target = target;
            buffUnit = new BuffUnitCreatedSetup.BuffUnit(cardTypeName, cards);
            this.row = row;
            this.col = col;
        }

        public override List<Effect> OnInit(Game game)
        {
            List<Effect> effects = new List<Effect>();
            effects.AddRange(base.OnInit(game));

            Unit unit = game.SetupPipe().GetPlayer(target).Board.GetUnit(Position.Get(row, col));
            if (unit == null)
            {
                // Init throws when the tile is empty, so an earlier setup must already have placed
                // a unit there.
                throw new InvalidOperationException("Can not find unit to buff at row: " + row + ", column: " + col);
            }

            try
            {
                effects.AddRange(buffUnit.Buff(unit));
            }
            catch (Exception ex)
            {
                // Any failure inside the buff is rethrown as InvalidOperationException, carrying
                // only the original message.
                throw new InvalidOperationException("BuffUnit failed: " + ex.Message);
            }

            return effects;
        }
    }
}
