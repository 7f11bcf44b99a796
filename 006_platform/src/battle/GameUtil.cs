/*
 * Static helpers that read a Game's white, black, active or passive player and return its profile,
 * board or hand, and that resolve a profile, id or player to its own seat or to the opponent's.
 * Every lookup checks white before black. PlayerFor and both OpponentFor overloads throw
 * SystemException when nothing matches, while Robot returns null.
 */
using battle.ai.profile;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.service;
using platform.util;
using Robot = battle.ai.profile.Robot;

namespace battle
{
    public abstract class GameUtil
    {
        public static Profile WhiteProfile(Game g)
        {
            return g.WhitePlayer().profile;
        }

        public static Profile BlackProfile(Game g)
        {
            return g.BlackPlayer().profile;
        }

        public static Board WhiteBoard(Game g)
        {
            return g.WhitePlayer().board;
        }

        public static Board BlackBoard(Game g)
        {
            return g.BlackPlayer().board;
        }

        public static Board ActiveBoard(Game g)
        {
            return g.ActivePlayer().board;
        }

        public static Board PassiveBoard(Game g)
        {
            return g.PassivePlayer().board;
        }

        public static Hand WhiteHand(Game g)
        {
            return g.WhitePlayer().hand;
        }

        public static Hand BlackHand(Game g)
        {
            return g.BlackPlayer().hand;
        }

        public static Hand HandFor(Game g, Profile u)
        {
            return PlayerFor(g, u).hand;
        }

        public static Player PlayerFor(Game g, Profile u)
        {
            return PlayerFor(g, u.Id());
        }
        
        /// <summary>
        /// Matching goes through Nullable Equals on profile ids, so a null id matches a player
        /// whose profile id is also null.
        /// </summary>
        public static Player PlayerFor(Game g, int? profileId)
        {
            if (profileId.Equals(g.WhitePlayer().profile.Id()))
            {
                return g.WhitePlayer();
            }
            if (profileId.Equals(g.BlackPlayer().profile.Id()))
            {
                return g.BlackPlayer();
            }
            throw new SystemException("Profile didn't match any player (on int id)!");
        }

        /// <summary>
        /// True only when b's player is the very object the game reports as a's opponent; two units
        /// of the same player give false.
        /// </summary>
        public static bool IsOpponent(Unit a, Unit b)
        {
            return ReferenceEquals(b.Player(), a.Game.OpponentOf(a.Player()));
        }

        /// <summary>
        /// Any color other than WHITE reads the black board.
        /// </summary>
        public static Tile TileFor(Game game, PositionColor pc)
        {
            if (pc.Color == PlayerColor.WHITE)
            {
                return WhiteBoard(game).TileFor(pc.Position);
            }
            else
            {
                return BlackBoard(game).TileFor(pc.Position);
            }
        }

        /// <summary>
        /// Unlike PlayerFor, this compares whole profiles with Equals rather than ids.
        /// </summary>
        public static Player OpponentFor(Game g, Profile u)
        {
            if (u.Equals(g.WhitePlayer().profile))
            {
                return g.BlackPlayer();
            }
            if (u.Equals(g.BlackPlayer().profile))
            {
                return g.WhitePlayer();
            }
            throw new SystemException("Profile didn't match any player!");
        }

        public static Player OpponentFor(Player p)
        {
            Game g = p.GetGame();
            if (p.Equals(g.WhitePlayer()))
            {
                return g.BlackPlayer();
            }

            if (p.Equals(g.BlackPlayer()))
            {
                return g.WhitePlayer();
            }

            throw new SystemException("Player didn't match any player!");
        }

        /// <summary>
        /// If both seats are robots, the white one is returned.
        /// </summary>
        public static Robot Robot(Game game)
        {
            if (game.WhitePlayer().IsRobot())
            {
                return (Robot)game.WhitePlayer().profile;
            }

            if (game.BlackPlayer().IsRobot())
            {
                return (Robot)game.BlackPlayer().profile;
            }

            return null;
        }
    }
}
