/*
 * A tier that passes when n is at most its condition and the mode check passes; condition 15
 * accepts 12 or 15 but not 16.
 */
using battle;

namespace platform.service.achievement.impl
{
    public class LessEqualAchievement : TypeAchievement
    {
        private readonly int condition;

        public LessEqualAchievement(int typeId, int condition) : base(typeId)
        {
            this.condition = condition;
        }

        public virtual bool CanUnlock(Game game, int n)
        {
            return base.CanUnlock(game) && n <= condition;
        }
    }
}
