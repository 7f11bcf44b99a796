/*
 * Adapts the gameplay library's tile validation to platform game types. The DataMap is converted
 * to its gameplay form, and a gameplay IllegalActionException is rethrown as the platform one,
 * keeping only its message.
 */
using battle;

namespace platform.util {
    using DataInfo = CallersBane.Gameplay.DataInfo;
    using TargetAreaEnum = CallersBane.Gameplay.TargetArea;
    using GameplayTileValidationUtil = CallersBane.Gameplay.TileValidationUtil;

    public class TileValidationUtil {
        public static void Validate(Game game, DataInfo di, DataMap dataMap, TargetAreaEnum targetArea) {
            try {
                GameplayTileValidationUtil.Validate(game.Core, di.SelectableTiles, DataMap.ToGameplay(game, dataMap),
                    targetArea);
            } catch (CallersBane.Gameplay.IllegalActionException e) {
                throw new platform.util.IllegalActionException(e.Message);
            }
        }

        public static bool ValidateNoThrow(Game game, DataInfo di, DataMap dataMap, TargetAreaEnum targetArea) {
            // Any exception, not just an illegal action, gives false.
            try {
                Validate(game, di, dataMap, targetArea);
                return true;
            } catch (System.Exception) { return false; }
        }
    }
}
