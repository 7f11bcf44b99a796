/*
 * Per-player game state holding the player's name, board, whether a mulligan is still allowed, and
 * a PlayerAssets snapshot built from the same player at construction.
 */
using CallersBane.Gameplay;
using java.util;
using Player = battle.Player;

namespace platform.message.types {
    public class PlayerGameState {
        private readonly string playerName;
        private readonly Board board;
        private readonly bool mulliganAllowed;
        private readonly PlayerAssets assets;

        public PlayerGameState(Player p) {
            playerName = p.profile.name;
            board = p.board;
            mulliganAllowed = p.IsMulliganAllowed();
            assets = new PlayerAssets(p);
        }
    }
}
