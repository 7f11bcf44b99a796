/*
 * Stores imported daily tower challenges and hands them out one at a time. The static constructor
 * registers two query functions under the names declared in the attributes. Both filter on a
 * difficulty passed as parameter 1 and on a null date_used, so CountUnused and GetUnused see the
 * same set of rows. A caller picks a row with GetUnused, marks it with SetUsedNow and persists it
 * with Save, after which it drops out of both queries.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
using platform.util;

namespace platform.model.entity.challanges
{
    [Entity]
    [Table("tower_daily")]
    [NamedQuery("TowerDailyEntity.countUnused", "SELECT COUNT(*) FROM TowerDailyEntity te WHERE te.difficulty= ? AND te.dateUsed IS NULL")]
    [NamedQuery("TowerDailyEntity.getUnused", "SELECT te FROM TowerDailyEntity te WHERE te.difficulty= ? AND te.dateUsed IS NULL")]
    public class TowerDailyEntity : BaseEntity<int?>
    {
        /// <summary>
        /// Shared by all instances for FindAll and Save; the query methods go through
        /// Dao.EntityManager() instead.
        /// </summary>
        private static Dao<TowerDailyEntity, int?> dao = new Dao<TowerDailyEntity, int?>();
        [Id]
        [GeneratedValue]
        private int? id;
        [Enumerated(EnumType.STRING)]
        private TowerLevelEntity.Difficulty difficulty;
        private string code=null!;
        [Temporal(TemporalType.TIMESTAMP)]
        [Column("date_used")]
        private Date dateUsed=null!;
        private string description=null!;
        static TowerDailyEntity()
        {
            // The registered name must match the NamedQuery attribute string exactly, since
            // CreateNamedQuery looks the function up by that name. The count is returned as a
            // one-element array, the single result that CountUnused reads.
            NamedQueries.Register("TowerDailyEntity.countUnused",
                (EntityManager em, QueryParams p) => new long[] { em.Query<TowerDailyEntity>()
                .Where(r => Sql.Eq(r["difficulty"], p[1]) && r["dateUsed"] == null)
                .Count() });
            NamedQueries.Register("TowerDailyEntity.getUnused",
                (EntityManager em, QueryParams p) => em.Query<TowerDailyEntity>()
                .Where(r => Sql.Eq(r["difficulty"], p[1]) && r["dateUsed"] == null)
                .GetResultList());
        }
        public static List<TowerDailyEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        /// <summary>
        /// Counts the number of challenges that have been imported but have't
        ///   yet been used.
        /// </summary>
        /// <param name="difficulty"> the challenge difficulty </param>
        /// <returns> the number of challenges </returns>
        public static long CountUnused(TowerLevelEntity.Difficulty difficulty)
        {
            return Dao.EntityManager().CreateNamedQuery<long>("TowerDailyEntity.countUnused").SetParameter(1, difficulty).GetSingleResult();
        }
        /// <summary>
        /// Returns an unused imported challenge, or <code>null</code> if there
        ///   is none.
        /// </summary>
        /// <param name="difficulty"> the challenge difficulty </param>
        public static TowerDailyEntity GetUnused(TowerLevelEntity.Difficulty difficulty)
        {
            // SetMaxResults(1) limits the fetch to one row; the query has no ordering, so which
            // unused row comes back is not fixed.
            var dailies = Dao.EntityManager().CreateNamedQuery<TowerDailyEntity>("TowerDailyEntity.getUnused")
                .SetParameter(1, difficulty)
                .SetMaxResults(1)
                .GetResultList();
            // An empty list means every challenge at this difficulty already has a date_used, or
            // none were imported.
            if (dailies.Count == 0)
            {
                return null;
            }
            return dailies[0];
        }
        public TowerDailyEntity() { }
        public TowerDailyEntity(TowerLevelEntity.Difficulty difficulty, string code, string description)
        {
            this.difficulty = difficulty;
            this.code = code;
            this.description = description;
        }
        public override int? Id() // [pure]
        {
            return id;
        }
        public TowerLevelEntity.Difficulty Difficulty() // [pure]
        {
            return difficulty;
        }
        public string Code() // [pure]
        {
            return code;
        }
        public TowerDailyEntity Save()
        {
            return dao.Save(this);
        }
        public void SetUsedNow()
        {
            // Changes only the field: the row keeps date_used NULL, and stays in CountUnused and
            // GetUnused results, until Save runs.
            dateUsed = new Date(Time.DatabaseNow());
        }
        public string Description() // [pure]
        {
            return description;
        }
    }
}
