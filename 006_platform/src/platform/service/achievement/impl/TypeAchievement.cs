/*
 * Restricts an achievement to one game mode. CanUnlock passes when the type has no part type, when
 * no game is given, or when the game's mode maps to the same part type. Single-player quick
 * matches map to EASY_AI or HARD_AI by robot difficulty, and multiplayer quick and ranked matches
 * both map to MP_QUICK_RANKED.
 */
using CallersBane.Gameplay;
using platform.model.entity.achievement;
using battle;
using Game = battle.Game;
using GameUtil = battle.GameUtil;

namespace platform.service.achievement.impl
{
    public class TypeAchievement : Achievement
    {
        public TypeAchievement(int typeId) : base(typeId)
        {
        }

        public virtual bool CanUnlock(Game game)
        {
            if (type.partType != null &&
                game != null &&
                type.partType != ToAchievementType(game))
            {
                return false;
            }

            return true;
        }

        private AchievementTypeEntity.PartType? ToAchievementType(Game game)
        {
            Game.GameType gameType = game.GetGameType();
            if (gameType == Game.GameType.SP_QUICKMATCH)
            {
                // The robot's difficulty is looked up by its name; any difficulty other than EASY
                // or HARD falls through to null.
                var diff = AiUtil.GetRobotDifficulty(GameUtil.Robot(game).name);
                if (diff == AiDifficulty.EASY)
                {
                    return AchievementTypeEntity.PartType.EASY_AI;
                }
                if (diff == AiDifficulty.HARD)
                {
                    return AchievementTypeEntity.PartType.HARD_AI;
                }
            }
            else if (gameType == Game.GameType.MP_QUICKMATCH
                     || gameType == Game.GameType.MP_RANKED
                )
            {
                return AchievementTypeEntity.PartType.MP_QUICK_RANKED;
            }

            // Null never equals a part type that is set, so such achievements cannot unlock in
            // these games.
            return null;
        }
    }
}
