/*
 * A tier that passes when n is at least its condition and the mode check passes; condition 10
 * accepts 10 or 12 but not 9.
 */
using battle;

namespace platform.service.achievement.impl
{
    public class GreaterEqualAchievement : TypeAchievement
    {
        private readonly int condition;

        public GreaterEqualAchievement(int typeId, int condition) : base(typeId)
        {
            this.condition = condition;
        }

        public virtual bool CanUnlock(Game game, int n)
        {
            return base.CanUnlock(game) && n >= condition;
        }
    }
}
