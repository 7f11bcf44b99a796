/*
 * A base achievement looks up its type entity once, when it is constructed, and throws
 * AssertionError if no type has that id. Unlock passes the profile and type to AchievementService
 * and returns its result. BuyDeckAchievement unlocks only when the deck's name matches its
 * configured name ignoring case, and returns false otherwise without calling the service.
 */
using java.lang;
using platform.model.entity;
using platform.model.entity.achievement;
using platform.model.entity.deck;

namespace platform.service.achievement.impl
{
    public class Achievement
    {
        protected internal readonly AchievementTypeEntity type;

        public Achievement(int typeId)
        {
            type = AchievementTypeEntity.Find((short) typeId);
            if (type == null)
            {
                throw new AssertionError("Invalid Achievement typeId " + typeId);
            }
        }

        public virtual bool Unlock(Profile profile)
        {
            return AchievementService.Unlock(profile, type);
        }
    }

    public class BuyDeckAchievement : Achievement
    {
        private readonly string name;

        public BuyDeckAchievement(int typeId, string name) : base(typeId)
        {
            this.name = name;
        }

        public virtual bool Unlock(Profile profile, DeckEntity deck)
        {
            if (!JString.EqualsIgnoreCase(deck.Name(), name))
            {
                return false;
            }

            return base.Unlock(profile);
        }
    }
}
