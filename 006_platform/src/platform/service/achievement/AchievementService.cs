using battle.ai.profile;
using platform.message.achievement;
using platform.message.profile;
using platform.model.entity;
using platform.model.entity.achievement;

namespace platform.service.achievement
{
    public class AchievementService
    {
        /// <summary>
        /// Returns false without side effects for system or AI profiles, already unlocked
        /// achievements, and custom games.
        /// </summary>
        public static bool Unlock(Profile profile, AchievementTypeEntity achievementType)
        {
            // Exceptional cases where no achivements are unlocked
            if (profile.IsSystemProfile() || profile is AiRobot || AchievementUnlockEntity.HasUnlocked(profile, achievementType))
            {
                return false;
            }

            // Custom games cannot unlock achievements
            battle.Game g = GameRegistry.GameFor(profile);
            if (g != null && g.SetupPipe().GetCustomGameId().HasValue)
            {
                return false;
            }

            // Unlock the achievement
            AchievementUnlockEntity.Unlock(profile, achievementType);
            if (achievementType.goldReward > 0)
            {
                TransactionService.AddGold(profile, achievementType.goldReward);
                MessageCenter.Post(new ProfileDataInfo(profile), profile);
            }

            // Notify the client about the change regardless of the achievement type
            MessageCenter.Post(new AchievementUnlocked(achievementType.Id()), profile);
            return true;
        }
    }
}
