/*
 * Keeps the chat word blacklist in the bad_words table, where an allowed flag of 0 marks a word as
 * blocked and a hits counter is raised by IncHits. Named queries registered in the static
 * constructor carry the lookups and updates. The static methods run them by name through
 * Dao.EntityManager(), passing the word as parameter 1. Insert adds or re-blocks a word, Allow
 * lifts the block without deleting the row, and All collects only the blocked words.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("bad_words")]
    [NamedQuery("BadWordEntity.contains", "SELECT 1 FROM BadWordEntity WHERE word=?")]
    [NamedQuery("BadWordEntity.allBad", "SELECT b FROM BadWordEntity b WHERE allowed=0")]
    [NamedQuery("BadWordEntity.allow", "UPDATE BadWordEntity SET allowed=1 WHERE word=?")]
    [NamedQuery("BadWordEntity.disallow", "UPDATE BadWordEntity SET allowed=0 WHERE word=?")]
    [NamedQuery("BadWordEntity.incHits", "UPDATE BadWordEntity SET hits=hits+1 WHERE word=?")]
    public class BadWordEntity : BaseEntity<string>
    {
        private static Dao<BadWordEntity, string> dao = new Dao<BadWordEntity, string>();
        [Id]
        string word;
        static BadWordEntity()
        {
            // Selects the constant 1 per matching row; Contains only counts the rows, so no column
            // data is needed.
            NamedQueries.Register("BadWordEntity.contains",
                (EntityManager em, QueryParams p) => em.Query<BadWordEntity>()
                .Where(r => Sql.Eq(r["word"], p[1]))
                .Select<object>(r => 1));
            NamedQueries.Register("BadWordEntity.allBad",
                (EntityManager em, QueryParams p) => em.Query<BadWordEntity>()
                .Where(r => Sql.Eq(r.Col("allowed"), 0L))
                .GetResultList());
            NamedQueries.RegisterUpdate("BadWordEntity.allow",
                (EntityManager em, QueryParams p) => em.Query<BadWordEntity>()
                .Where(r => Sql.Eq(r["word"], p[1]))
                .Update(s => { s["allowed"] = 1L; }));
            NamedQueries.RegisterUpdate("BadWordEntity.disallow",
                (EntityManager em, QueryParams p) => em.Query<BadWordEntity>()
                .Where(r => Sql.Eq(r["word"], p[1]))
                .Update(s => { s["allowed"] = 0L; }));
            // The new value is computed from the row's current hits, so a word with 4 hits has 5
            // after one call. A word not in the table is left unchanged, since no row matches.
            NamedQueries.RegisterUpdate("BadWordEntity.incHits",
                (EntityManager em, QueryParams p) => em.Query<BadWordEntity>()
                .Where(r => Sql.Eq(r["word"], p[1]))
                .Update(s => { s["hits"] = (long)s["hits"] + 1L; }));
        }
        public static void Insert(string word)
        {
            // A zero return is read as no row added. The disallow that follows resets allowed to
            // 0, so a word with allowed=1 ends with allowed=0 after being inserted again.
            if (Dao.EntityManager().InsertRow("bad_words", new string[] { "word" }, new object[] { word }, true) == 0)
            { // already exists, disallow it
                Dao.EntityManager().CreateNamedQuery("BadWordEntity.disallow").SetParameter(1, word).ExecuteUpdate();
            }
        }
        public static void Allow(string word)
        {
            Dao.EntityManager().CreateNamedQuery("BadWordEntity.allow").SetParameter(1, word).ExecuteUpdate();
        }
        public static bool Contains(string word) // [pure]
        {
            List<int> numbers = Dao.EntityManager().CreateNamedQuery<int>("BadWordEntity.contains")
                .SetParameter(1, word).GetResultList();
            // word is the primary key, so the query yields one row when the word is present and
            // none otherwise.
            return numbers.Count == 1;
        }
        public static void IncHits(string word)
        {
            Dao.EntityManager().CreateNamedQuery("BadWordEntity.incHits")
                .SetParameter(1, word).ExecuteUpdate();
        }
        public static ICollection<string> All()
        {
            var words = new JavaHashSet<string>();
            // Only rows with allowed=0 are loaded; allowed words stay in the table but are left
            // out of the set.
            foreach (var bw in dao.FindByNamedQuery("BadWordEntity.allBad", System.Array.Empty<object>())) words.Add(bw.word);
            return words;
        }
        public override string Id() // [pure]
        {
            return word;
        }
        public string Word() // [pure]
        {
            return word;
        }
        public BadWordEntity() { }
    }
}
