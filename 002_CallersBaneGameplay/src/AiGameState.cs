/*
 * Bundles one scoring perspective for the fitness functions: the game, the player being scored and
 * its opponent, each side's unit list, and a trust weight that ScoreEvaluator lowers from 1 toward
 * 0 for later simulated turns.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AiGameState
    {
        public readonly Game Game;
        public readonly double Trust;

        public readonly Player Player;
        public readonly Player OtherPlayer;

        public readonly List<Unit> Units;
        public readonly List<Unit> OtherUnits;

        public AiGameState(Game game, double trust, Player player, Player otherPlayer, List<Unit> units,
            List<Unit> otherUnits)
        {
            Game = game;
            Trust = trust;
            Player = player;
            OtherPlayer = otherPlayer;
            Units = units;
            OtherUnits = otherUnits;
        }
    }

}
