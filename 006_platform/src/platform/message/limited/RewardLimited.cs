using platform.model.entity.limited;
using platform.service.limited;

namespace platform.message.limited
{
    /// <summary>
    /// Tells the owner of a finished, unclaimed limited run what it earned.
    /// </summary>
    public class RewardLimited : Message
    {
        private readonly long? limitedId;
        private readonly int wins;
        private readonly LimitedService.Reward reward;

        public RewardLimited(LimitedEntity limited)
        {
            limitedId = limited.Id();
            wins = limited.wins.GetValueOrDefault();
            reward = LimitedService.CalculateReward(wins);
        }
    }
}
