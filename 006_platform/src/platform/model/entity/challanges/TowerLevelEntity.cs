using System.Collections.Generic;
using java.util;
using javax.persistence;

namespace platform.model.entity.challanges
{
    /// <summary>
    /// Levels of the challenge tower, looked up by id or by type and difficulty.
    /// </summary>
    [Entity]
    [Table("tower_levels")]
    [NamedQuery("TowerLevelEntity.find", "SELECT te FROM TowerLevelEntity te WHERE te.type=? AND te.levelDifficulty=?")]
    public class TowerLevelEntity : BaseEntity<int?>
    {
        private static Dao<TowerLevelEntity, int?> dao = new Dao<TowerLevelEntity, int?>();
        /// <summary>
        /// The id is not generated, so it must be set before a level is saved.
        /// </summary>
        [Id]
        private int? id;
        [Column("setup_pipe_id")]
        private int? setupPipeId;
        private string name=null!;
        [Column("deck_name")]
        private string deckName=null!;
        [Enumerated(EnumType.STRING)]
        private Difficulty levelDifficulty;
        [Enumerated(EnumType.STRING)]
        private Type type;
        private string description=null!;
        private string flavour=null!;
        /// <summary>
        /// Is used for NON backtracked challanges to order them inside groups </summary>
        [Column("sort_id")]
        private float? sortId;
        static TowerLevelEntity()
        {
            NamedQueries.Register("TowerLevelEntity.find",
                (EntityManager em, QueryParams p) => em.Query<TowerLevelEntity>()
                .Where(r => Sql.Eq(r["type"], p[1]) && Sql.Eq(r["levelDifficulty"], p[2]))
                .GetResultList());
        }
        public static List<TowerLevelEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        /// <summary>
        /// Returns the challenge with the id or <code>null</code> if there is
        ///   none.
        /// </summary>
        /// <param name="levelId"> the challenge id </param>
        public static TowerLevelEntity Find(int levelId) // [pure]
        {
            // Returns null when no level has this id.
            return dao.FindById(levelId);
        }

        /// <summary>
        /// Returns the level with {@code type} and {@code difficulty} </summary>
        public static TowerLevelEntity Find(Type type, Difficulty difficulty) // [pure]
        {
            // Expects at most one level per type and difficulty pair.
            return dao.FindOneByNamedQuery("TowerLevelEntity.find", new object[] { type, difficulty });
        }

        public override int? Id() // [pure]
        {
            return id;
        }
        public int? SetupPipeId() // [pure]
        {
            return setupPipeId;
        }
        public string Name() // [pure]
        {
            return name;
        }
        public string DeckName() // [pure]
        {
            return deckName;
        }
        public string Description()
        {
            return description;
        }
        public Difficulty LevelDifficulty() // [pure]
        {
            return levelDifficulty;
        }
        public string Flavour() // [pure]
        {
            return flavour;
        }
        public bool IsMedium() // [pure]
        {
            return levelDifficulty == Difficulty.MEDIUM;
        }
        public bool IsHard() // [pure]
        {
            return levelDifficulty == Difficulty.HARD;
        }
        public bool IsTutorial() // [pure]
        {
            return type == Type.TUTORIAL;
        }

        /// <summary>
        /// Named with a trailing underscore so it does not hide object.GetType.
        /// </summary>
        public Type GetType_() // [pure]
        {
            return type;
        }
        public void SetDescription(string description)
        {
            this.description = description;
        }

        /// <summary>
        /// Is used for NON backtracked challanges to order them inside groups </summary>
        public float? SortId() // [pure]
        {
            return sortId;
        }

        public TowerLevelEntity() { }

        /// <summary>
        /// Stored by name, so renaming a constant breaks existing rows; adding or reordering
        /// constants does not.
        /// </summary>
        public enum Difficulty
        {
            TUTORIAL, EASY, MEDIUM, HARD
        }

        /// <summary>
        /// Also stored by name; keep names stable.
        /// </summary>
        public enum Type
        {
            TRIAL,
            TUTORIAL,
            DAILY
        }
    }
}
