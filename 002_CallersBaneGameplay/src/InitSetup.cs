/*
 * Base for setups that change a game during init for one target player. OnInit defaults to no
 * effects, and subclasses reach the board through GetPlayer and AddUnit.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class InitSetup : Setup
    {
        private readonly Target target;

        protected InitSetup(Target target)
        {
            this.target = target;
        }

        public virtual List<Effect> OnInit(Game game)
        {
            return new List<Effect>();
        }

        public Target GetTarget() { return target; }

        protected List<Effect> AddUnit(Game game, CardType type, Position pos)
        {
            Player p = GetPlayer(game);
            // Placing onto an occupied tile throws, so two setups must not name the same position
            // for one player.
            if (p.Board.GetUnit(pos) != null)
            {
                throw new InvalidOperationException("A battle setup is trying to place a unit on another unit.");
            }

            return UnitUtil.CreateToken(game, type, p.ProfileId, p.Board.TileFor(pos), null);
        }

        protected Player GetPlayer(Game game)
        {
            return game.SetupPipe().GetPlayer(target);
        }
    }
}
