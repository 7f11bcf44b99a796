/*
 * Stores one rating per game and profile under a composite GameRatingId key, and computes average
 * ratings over recent games. Writes go through the static dao. The averages run named queries
 * whose JPQL text sits in the attributes. The static constructor registers in-process versions of
 * the same names; they read positional parameters from index 1 and call AvgRating. AvgFor and Avg
 * only turn a day count into a cutoff calendar and pass it as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using battle;
using java.lang;
using java.util;
using platform.util;
using platform.util.function;
using javax.persistence;

namespace platform.model.entity.battle
{
    [Entity]
    [Table("game_rating")]
    [IdClass(typeof(GameRatingId))]
    [NamedQuery("GameRatingEntity.delete",
        "DELETE FROM GameRatingEntity WHERE gameId=? AND profileId=?")]
    [NamedQuery("GameRatingEntity.avgFor",
        "SELECT COALESCE(AVG(gre.rating), 0) FROM GameRatingEntity gre, GameStat gs " +
        "WHERE gs.id=gre.gameId AND gs.gameType=? AND gs.ts > ? ")]
    [NamedQuery("GameRatingEntity.avg",
        "SELECT COALESCE(AVG(gre.rating), 0) FROM GameRatingEntity gre, GameStat gs " +
        "WHERE gs.id=gre.gameId AND gs.ts > ? ")]
    public class GameRatingEntity : BaseEntity<GameRatingId>
    {
        private static Dao<GameRatingEntity, GameRatingId> dao = new Dao<GameRatingEntity, GameRatingId>();

        [Id]
        [Column("game_id")]
        public long gameId;

        [Id]
        [Column("profile_id")]
        public int? profileId;

		/// <summary>
		/// Stored as sbyte, so in an unchecked context the constructor's cast keeps only the low
		/// byte: a rating of 200 would be read back as -56.
		/// </summary>
		internal sbyte rating;

        /// <summary>
        /// This entity neither inserts nor updates the column, so its value comes from the database
        /// side.
        /// </summary>
        [Temporal(TemporalType.TIMESTAMP)]
        [Column(updatable = false, insertable = false)]
        public Calendar timestamp;

        static GameRatingEntity()
        {
            NamedQueries.RegisterUpdate("GameRatingEntity.delete", (em, p) =>
                em.Query<GameRatingEntity>()
                    .Where(r => Sql.Eq(r["gameId"], p[1]) && Sql.Eq(r["profileId"], p[2]))
                    .Delete()
            );
            
            NamedQueries.Register("GameRatingEntity.avgFor", (em, p) => 
                new object[] {AvgRating(em, n => Sql.Eq(n["gameType"], p[1]) && Sql.Gt(n["ts"], p[2]))}
            );
            NamedQueries.Register("GameRatingEntity.avg", (em, p) =>
                new object[] {AvgRating(em, n => Sql.Gt(n["ts"], p[1]))}
            );
        }
        
        /// <summary>
        /// Collects the ids of GameStat rows that match gameFilter, then averages the non-null
        /// ratings of those games and rounds to four places, with halves rounded away from zero.
        /// For example, ratings 1, 2 and 2 give 5/3, returned as 1.6667. With no ratings it returns
        /// 0, as the COALESCE in the JPQL does.
        /// </summary>
        private static double AvgRating(EntityManager em, Func<Row, bool> gameFilter)
        {
            HashSet<long> games = new HashSet<long>(
                em.Query<GameStat>().Where(gameFilter).Select(r => r.Long("id"))
            );
            var list = em
                .Query<GameRatingEntity>()
                .Where(r => games.Contains(r.Long("gameId")) && r["rating"] != null)
                .Select(r => r.Long("rating"));
            if (list.Count == 0) return 0;
            return (double) Math.Round((decimal) list.Sum() / list.Count, 4, MidpointRounding.AwayFromZero);
        }

        public static List<GameRatingEntity> All()
        {
            return dao.FindAll();
        }

		public static void Update(long? gameId, Profile sender, int rating)
        {
			// gameId.Value throws InvalidOperationException when gameId is null.
			dao.Save(new GameRatingEntity(gameId.Value, sender, rating));
        }

		public static void Delete(long gameId, Profile sender)
        {
			dao.ExecuteNamedQuery("GameRatingEntity.delete", gameId, sender.Id());
        }

        public static double AvgFor(Game.GameType gt, int days)
        {
            GregorianCalendar gc = new GregorianCalendar();
            // The cutoff is now minus days × 86,400,000 ms. The 24L keeps the product in long, so
            // 30 days (2,592,000,000 ms) does not overflow int. Only games with ts strictly later
            // than the cutoff count.
            gc.SetTimeInMillis(JavaSystem.CurrentTimeMillis() - days*24L*60*60*1000);

            return Dao.EntityManager()
                .CreateNamedQuery<double>("GameRatingEntity.avgFor")
                .SetParameter(1, gt)
                .SetParameter(2, gc)
                .GetSingleResult();
        }

        public static double Avg(int days)
        {
            GregorianCalendar gc = new GregorianCalendar();
            gc.SetTimeInMillis(JavaSystem.CurrentTimeMillis() - days * 24L * 60 * 60 * 1000);

            return Dao.EntityManager()
                .CreateNamedQuery<double>("GameRatingEntity.avg")
                .SetParameter(1, gc)
                .GetSingleResult();
        }

        private GameRatingEntity()
        {
        }

        private GameRatingEntity(long gameId, Profile sender, int rating)
        {
            this.gameId = gameId;
            this.profileId = sender.Id();
            this.rating = (sbyte)rating;
        }

        public override GameRatingId Id()
        {
            return new GameRatingId(gameId, profileId);
        }
    }

    [Embeddable]
    public class GameRatingId : IJavaHashCode
    {
        internal long? gameId;

        internal int? profileId;

        public GameRatingId()
        {
        }

        public GameRatingId(long? gameId, int? profileId)
        {
            this.gameId = gameId;
            this.profileId = profileId;
        }

        public override bool Equals(object obj)
        {
            // A null or an object of another type compares unequal, and the Nullable Equals calls
            // treat two null ids as equal.
            if (!(obj is GameRatingId)) return false;
            var gId = (GameRatingId)obj;
            return gameId.Equals(gId.gameId)
                && profileId.Equals(gId.profileId);

        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }

        public int JavaHashCode()
        {
            // Java-style 7/83 combination: with component hashes a and b the result is 48223 + 83a
            // + b, wrapping on int overflow.
            int hash = 7;
            hash = 83 * hash + JavaHash.HashCode(gameId);
            hash = 83 * hash + JavaHash.HashCode(profileId);
            return hash;
        }
    }
}
