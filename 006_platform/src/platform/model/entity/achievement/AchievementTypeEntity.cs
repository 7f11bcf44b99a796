using System.Collections.Generic;
using javax.persistence;
using org.hibernate.annotations;
using platform.message;

namespace platform.model.entity.achievement
{
    /// <summary>
    /// Read-only catalogue of achievements. Achievements of one group are steps of the same goal,
    /// ordered by sortId. A part type, where set, limits the games an achievement can be unlocked
    /// in.
    /// </summary>
    [Entity]
    [Table("achievement_types")]
    [Immutable]
    [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
    public class AchievementTypeEntity : BaseEntity<short?>
    {
        /// <summary>
        /// Stored by name.
        /// </summary>
        public enum PartType
        {
            EASY_AI,
            HARD_AI,
            MP_QUICK_RANKED
        }

        private static Dao<AchievementTypeEntity, short?> dao = new Dao<AchievementTypeEntity, short?>();

        [Id]
        internal short? id;

        public string name;

        public string description;

        [Column("gold_reward")]
        public int goldReward;

        public short group;

        [Column("sort_id")]
        public short sortId;

        [Enumerated(EnumType.STRING)]
        [Column("part_type")]
        [SkipInMessage]
        public PartType? partType;

        public static List<AchievementTypeEntity> All()
        {
            return dao.FindAll();
        }

        public static AchievementTypeEntity Find(short? id)
        {
            return dao.FindById(id);
        }

        public override short? Id()
        {
            return id;
        }
    }
}
