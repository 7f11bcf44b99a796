/*
 * Reads hint texts from the hints table. A hint can be fetched by id, all at once, at random
 * through a named query ordered by RAND(), or as the next one at or after a given id.
 */
using java.util;
using javax.persistence;
using platform.model;
using System;
using System.Collections.Generic;

namespace platform.model.entity.hint
{
    [Entity]
    [Table("hints")]
    [NamedQuery("HintEntity.random", "SELECT e FROM HintEntity e ORDER BY RAND()")]
    public class HintEntity
        : BaseEntity<short?>
    {
        private static Dao<HintEntity, short?> dao = new Dao<HintEntity, short?>();

        [Id]
        [GeneratedValue]
        internal short? id;
        public String hint;

        static HintEntity()
        {
            NamedQueries.Register("HintEntity.random", (em, p) =>
                {
                    return em.Query<HintEntity>().OrderByRandom().GetResultList();
                });
        }

        public static List<HintEntity> All()
        {
            return dao.FindAll();
        }
        public static HintEntity Find(short? id)
        {
            return dao.FindById(id);
        }
        public override short? Id()
        {
            return id;
        }
        public static HintEntity Random()
        {

            // Only the first row of the random ordering is kept.
            return Dao.EntityManager().CreateNamedQuery<HintEntity>("HintEntity.random").SetMaxResults(1).GetResultList()[0];
        }
        /// <summary>
        /// Returns the first hint in FindAll order whose id is at least the given one, and wraps to
        /// the first hint when none is. For example, with ids 1, 4 and 9, asking for 5 gives 9 and
        /// asking for 10 gives 1.
        /// </summary>
        public static HintEntity FindNext(short? id)
        {
            var hints = dao.FindAll();
            foreach (var hint in hints)
                if (hint.id.Value >= id.Value)
                    return hint;
            return hints[0];
        }
    }
}
