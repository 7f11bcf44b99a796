/*
 * Records which profiles have won which custom games, one row per game and profile pair, keyed
 * through CustomGamesWonId. Update inserts the pair directly with InsertRow and HasWon checks for
 * it by key. FindCompleted lists the game ids a profile has won, and Delete clears all winners of
 * a game. The named queries are registered in the static constructor under the names the
 * attributes declare.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
namespace platform.model.entity.customgame
{
    [Entity]
    [Table("custom_games_won")]
    [NamedQuery("CustomGamesWonEntity.deleteByCustomGameId", "DELETE FROM CustomGamesWonEntity WHERE customGameId=?")]
    [NamedQuery("CustomGamesWonEntity.completed", "SELECT t.customGameId FROM CustomGamesWonEntity t WHERE t.profileId = ?")]
    [IdClass(typeof(CustomGamesWonId))]
    public class CustomGamesWonEntity : BaseEntity<CustomGamesWonId>
    {
        private static Dao<CustomGamesWonEntity, CustomGamesWonId> dao = new();
        [Id]
        [Column("custom_game_id")]
        public int? customGameId;
        [Id]
        [Column("profile_id")]
        public int? profileId;
        static CustomGamesWonEntity()
        {
            NamedQueries.RegisterUpdate("CustomGamesWonEntity.deleteByCustomGameId",
                (EntityManager em, QueryParams p) => em.Query<CustomGamesWonEntity>()
                .Where(r => Sql.Eq(r["customGameId"], p[1]))
                .Delete());
            // Projects only customGameId, so FindCompleted gets a list of ids rather than
            // entities.
            NamedQueries.Register("CustomGamesWonEntity.completed",
                (EntityManager em, QueryParams p) => em.Query<CustomGamesWonEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1]))
                .Select<int?>(r => r.Int("customGameId")));
        }
        private CustomGamesWonEntity() { }
        public static List<int?> FindCompleted(Profile profile) // [pure]
        {
            return Dao.EntityManager()
                .CreateNamedQuery<int?>("CustomGamesWonEntity.completed")
                .SetParameter(1, profile.Id())
                .GetResultList();
        }
        public static void Delete(int customGameId)
        {
            dao.ExecuteNamedQuery("CustomGamesWonEntity.deleteByCustomGameId", new object[] { customGameId });
        }
        public static bool HasWon(int customGameId, Profile sender)
        {
            return dao.FindById(new CustomGamesWonId(customGameId, sender.Id()))!=null;
        }
        public static void Update(int customGameId, Profile sender)
        {
            // Writes by table and column names rather than through the dao, with the two key
            // columns as the only values.
            Dao.EntityManager().InsertRow("custom_games_won", new string[] { "custom_game_id", "profile_id" }, new object[] { customGameId, sender.Id() }, true);
        }
        public override CustomGamesWonId Id()
        {
            return new CustomGamesWonId(customGameId.Value, profileId);
        }
        public CustomGamesWonEntity Save()
        {
            return dao.Save(this);
        }
    }
    public class CustomGamesWonId : IJavaHashCode
    {
        /// <summary>
        /// A plain int, unlike profileId, so the game id is compared with == in Equals.
        /// </summary>
        private int customGameId;
        private int? profileId=null!;
        public CustomGamesWonId() { }
        public CustomGamesWonId(int customGameId, int? profileId)
        {
            this.customGameId = customGameId;
            this.profileId = profileId;
        }
        public override bool Equals(object? obj) // [pure]
        {
            if (!(obj is CustomGamesWonId)) return false;
            CustomGamesWonId id = (CustomGamesWonId)obj;
            return profileId.Equals(id.profileId) && customGameId == id.customGameId;
        }
        public override int GetHashCode() // [pure]
        {
            return JavaHashCode();
        }
        public int JavaHashCode() // [pure]
        {
            // Seeds with 7 and multiplies by 83 per part, profile first. With profile hash a and
            // game id g the result is 48223 + 83a + g, wrapping on overflow.
            int hash = 7;
            hash = 83 * hash + JavaHash.HashCode(profileId.Value);
            hash = 83 * hash + customGameId;
            return hash;
        }
    }
}
