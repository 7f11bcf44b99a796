/*
 * Stores each profile's gold, ratings and social settings in "profile_data", keyed by the owning
 * profile's id. The ranked score is realRatingRanked multiplied by alphaRatingRanked. Rankings,
 * top lists and rating lookups all use that product, computed by SqlRating. The static constructor
 * registers in-memory versions of the declared named queries, and the static methods run them
 * through the entity manager. Season reset and decay rewrite every affected row in place, moving
 * realRatingRanked toward 1500.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using com.google.gson.annotations;
using javax.persistence;
using org.hibernate.annotations;
using platform.message;
using platform.util;
using java.lang;
using platform.service.spectate;
using platform.service.profile;
using static javax.persistence.Sql;
    
namespace platform.model.entity
{
    [Entity]
    [Table("profile_data")]
    [NamedQuery("ProfileData.sumGold", "SELECT SUM(gold) as sum FROM ProfileData pd")]
    [NamedQuery("ProfileData.getRanking", "SELECT COUNT(profileId) + 1 FROM ProfileData WHERE (realRatingRanked * alphaRatingRanked) > (SELECT (realRatingRanked * alphaRatingRanked)" +
            "   FROM ProfileData" +
            "   WHERE profileId=?1)")]
    [NamedQuery("ProfileData.getRating", "SELECT (realRatingRanked * alphaRatingRanked) FROM ProfileData WHERE profileId=?1)")]

    [NamedQuery("ProfileData.getRankingFromRating", "SELECT COUNT(profileId) + 1 FROM ProfileData WHERE (realRatingRanked * alphaRatingRanked) > ?1")]
    [NamedQuery("ProfileData.resetRating", "UPDATE ProfileData SET realRatingRanked=realRatingRanked-(realRatingRanked-1500)/2, alphaRatingRanked=alphaRatingRanked*0.65")]
    public class ProfileData : BaseEntity<int?>
    {

        static Dao<ProfileData, int?> dao = new Dao<ProfileData, int?>();
        [Id, Column("profile_id"), SkipInMessage, Expose(serialize = false)]
        public int? profileId;
        [Balance]
        public int gold;
        [Column("real_quick"), SkipInMessage]
        public int realRatingQuick;
        [Column("real_ranked"), SkipInMessage]
        public int realRatingRanked;
        [Column("alpha_ranked"), SkipInMessage]
        float alphaRatingRanked;
        [Column("starter_deck_version")]
        sbyte starterDeckVersion;
        [Column("spectate_permission"), Enumerated(EnumType.STRING)]
        public SpectatePermission? spectatePermission;
        [Column("accept_trades")]
        public bool acceptTrades;
        [Column("accept_challenges")]
        public bool acceptChallenges;
        [Transient]
        public int rating;

        static ProfileData()
        {
            SpectatePermissionExtensions.Register();
            NamedQueries.Register("ProfileData.sumGold", (em, p) =>
            {
                List<Row> goldRows = em.Query<ProfileData>().Rows();
                // An empty table yields null rather than 0; otherwise the gold values are summed
                // as longs.
                object v = goldRows.Count == 0 ? (object)null : goldRows.Sum(r => r.Long("gold"));
                return new[] { v };
            });

            NamedQueries.Register("ProfileData.getRanking", (em, p) =>
            {
                // A profile with no data row is reported as rank 1.
                List<Row> rows = em.Query<ProfileData>().Where(r => Eq(r["profileId"], p[1])).Rows();
                if (rows.Count == 0)
                {
                    return new object[] { 1L };
                }
                double mine = SqlRating(rows[0]);
                // Rank is the number of rows with a strictly higher product, plus one, so ties
                // share a rank. For products 1800, 1500 and 1500, both 1500 rows rank 2.
                return new object[] { em.Query<ProfileData>().Where(r => r["profileId"] != null && SqlRating(r) > mine).Count() + 1L };
            });
            // Yields the profile's product as a float, one value for each matching row.
            NamedQueries.Register("ProfileData.getRating", (em, p) =>
                em.Query<ProfileData>().Where(r => Eq(r["profileId"], p[1])).Select(r => (object)(float)SqlRating(r)));

            NamedQueries.Register("ProfileData.getRankingFromRating", (em, p) =>
            {
                // The threshold is parsed with the invariant culture; GetRanking(int) passes the
                // rating as a float.
                double threshold = System.Convert.ToDouble(p[1], System.Globalization.CultureInfo.InvariantCulture);
                return new object[] { em.Query<ProfileData>().Where(r => r["profileId"] != null && SqlRating(r) > threshold).Count() + 1L };
            });

            NamedQueries.RegisterUpdate("ProfileData.resetRating", (em, p) =>
                em.Query<ProfileData>().Update(s =>
                {
                    long rr = System.Convert.ToInt64(s["realRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
                    float ar = System.Convert.ToSingle(s["alphaRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
                    // Moves the rating halfway to 1500 with exact decimal arithmetic, rounding
                    // halves away from zero. For example, 1801 becomes 1801 - 150.5 = 1650.5,
                    // which rounds to 1651, and 1200 becomes 1350.
                    s["realRatingRanked"] = (long)Math.Round(rr - ((decimal)rr - 1500) / 2, MidpointRounding.AwayFromZero);
                    // The multiplier shrinks to 65% of its value, so 0.8 becomes 0.52.
                    s["alphaRatingRanked"] = (float)((double)ar * 0.65);
                }));
        }

        /// <summary>
        /// Computes the ranked score as a double product of the row's realRatingRanked and
        /// alphaRatingRanked.
        /// </summary>
        private static double SqlRating(Row r)
        {
            long rr = r.Long("realRatingRanked");
            float ar = System.Convert.ToSingle(r["alphaRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
            return rr * (double)ar;
        }

        public static void ResetRatingEndOfSeason()
        {
            dao.ExecuteNamedQuery("ProfileData.resetRating");
        }

        public static long SumGold()
        {
            return Dao.EntityManager().CreateNamedQuery<long>("ProfileData.sumGold").GetSingleResult();
        }

        public static int GetRanking(Profile p)
        {
            // CheckedCast throws ArgumentException if the count does not fit in an int.
            return CheckedCast(Dao.EntityManager().CreateNamedQuery<long>("ProfileData.getRanking").SetParameter(1, p.Id()).GetSingleResult());
        }

        public static int GetRating(Profile p)
        {
            return JavaMath.D2I(Dao.EntityManager().CreateNamedQuery<float>("ProfileData.getRating").SetParameter(1, p.Id()).GetSingleResult());
        }

        public static int GetRanking(int rating)
        {
            return CheckedCast(Dao.EntityManager().CreateNamedQuery<long>("ProfileData.getRankingFromRating").SetParameter(1, (float)rating).GetSingleResult());
        }

        public static List<ProfileRating> GetTopRanked(int n)
        {
            var res = new List<ProfileRating>();
            foreach (var kv in TopRanked(n))
            {
                res.Add(new ProfileRating(kv.Value.name, JavaMath.D2I(SqlRating(kv.Key))));
            }
            return res;
        }

        public static List<Profile> GetTopRankedProfiles(int n)
        {
            return TopRanked(n).Select(kv => kv.Value).ToList();
        }

        /// <summary>
        /// Loads every data row and looks up its Profile, one Find per row. Rows with no profile,
        /// and rows whose admin role text is "System", are skipped. The rest are sorted by product
        /// in descending order, ties keep their original row order, and at most n are taken.
        /// </summary>
        private static List<KeyValuePair<Row, Profile>> TopRanked(int n)
        {
            var em = Dao.EntityManager();
            var all = new List<KeyValuePair<Row, Profile>>();
            foreach (Row row in em.Query<ProfileData>().Rows())
            {
                Profile prof = em.Find<Profile>(row.Int("profileId"));
                if (prof != null && Ne(prof.adminRole.ToString(), "System"))
                {
                    all.Add(new KeyValuePair<Row, Profile>(row, prof));
                }
            }
            return all.Select((kv, i) => new { kv, i }).OrderByDescending(x => SqlRating(x.kv.Key)).ThenBy(x => x.i).Take(n).Select(x => x.kv).ToList();
        }

        public static void DeleteFor(Profile p)
        {
            // Looks the row up through the profile-data service before deleting it.
            var pDB = ProfileData.FindOrCreate(p);
            dao.Delete(pDB);
        }

        /// <summary>
        /// Throws IllegalStateException unless c is within [0, 1]. It then moves ratings below 1500
        /// up and ratings above 1500 down by the fraction c of their distance from 1500. Rows at
        /// exactly 1500 are not changed.
        /// </summary>
        public static void DecayRatings(float c)
        {
            if (c < 0 || c > 1)
            {
                throw new IllegalStateException("c must be within [0, 1]: " + JString.ValueOf(c));
            }
            DecayRatingsUpwards(c);
            DecayRatingsDownwards(c);
        }

        public static ProfileData FindOrCreate(Profile profile)
        {
            return ProfileDataService.Get().GetData(profile.Id());
        }

        /// <summary>
        /// Builds the decimal from the float's text form rather than from its binary value.
        /// </summary>
        private static decimal SqlFloatLiteral(float c)
        {
            return decimal.Parse(JavaNumbers.FloatToString(c), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void DecayRatingsUpwards(float c)
        {
            decimal cd = SqlFloatLiteral(c);
            // With c = 0.5, a rating of 1200 and a multiplier of 0.5, the new rating is 1200 - 0.5
            // * (1200 - 1500) = 1350.
            dao.Query().Where(r => r.Long("realRatingRanked") < 1500).Update(s =>
            {
                long oldRating = System.Convert.ToInt64(s["realRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
                float oldAlpha = System.Convert.ToSingle(s["alphaRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
                decimal newRating = Math.Round(oldRating - cd * (oldRating - 1500), MidpointRounding.AwayFromZero);
                // Rescales the multiplier so the product stays about the same. In the example,
                // (0.0001 + 1200 * 0.5) / 1350 is about 0.4444, which keeps the score near 600. It
                // must be computed from oldRating before the new rating is stored.
                s["alphaRatingRanked"] = (float)((0.0001 + oldRating * (double)oldAlpha) / (double)newRating);
                s["realRatingRanked"] = (long)newRating;
            });
        }

        private static void DecayRatingsDownwards(float c)
        {
            decimal cd = SqlFloatLiteral(c);
            // Only ratings above 1500 fall, and the multiplier is left alone, so the score drops
            // too. With c = 0.5, 1800 becomes 1650.
            dao.Query().Where(r => r.Long("realRatingRanked") > 1500).Update(s =>
            {
                long oldRating = System.Convert.ToInt64(s["realRatingRanked"], System.Globalization.CultureInfo.InvariantCulture);
                s["realRatingRanked"] = (long)Math.Round(oldRating - cd * (oldRating - 1500), MidpointRounding.AwayFromZero);
            });
        }

        public ProfileData()
        {
        }

        /// <summary>
        /// The profile must already have its id, because that id becomes this row's key. New data
        /// starts with the given gold, starter deck version 0, chat spectating allowed, trades and
        /// challenges accepted, and reset ratings.
        /// </summary>
        public ProfileData(Profile p, int startGold)
        {
            profileId = p.Id();
            gold = startGold;
            starterDeckVersion = 0;
            spectatePermission = SpectatePermission.ALLOW_CHAT;
            acceptTrades = true;
            acceptChallenges = true;
            ResetRating();
        }

        public override int? Id()
        {
            return profileId;
        }

        public void IncAlphaRatingRanked(float inc)
        {
            // Caps the multiplier at 1, so 0.9 plus 0.2 gives 1. No lower bound is applied.
            alphaRatingRanked = Math.Min(1f, alphaRatingRanked + inc);
        }

        public float GetAlphaRatingRanked()
        {
            return alphaRatingRanked;
        }

        public void UpdateRating()
        {
            // The transient rating field changes only when this is called; it is not kept in sync
            // automatically.
            rating = CalculateRankedRating();
        }

        public int CalculateRankedRating()
        {
            return JavaMath.D2I(alphaRatingRanked * realRatingRanked);
        }

        public ProfileData Save()
        {
            return dao.Save(this);
        }

        public void SetGold(int gold)
        {
            this.gold = gold;
        }

        public int GetGold()
        {
            return this.gold;
        }

        public int StarterDeckVersion()
        {
            return starterDeckVersion;
        }

        public void SetStarterDeckVersion(sbyte newVersion)
        {
            this.starterDeckVersion = newVersion;
        }

        public void ResetRating()
        {
            // Setting alpha to 0 makes the ranked score 0 until IncAlphaRatingRanked raises the
            // multiplier.
            this.realRatingQuick = 1500;
            this.realRatingRanked = 1500;
            this.alphaRatingRanked = 0;
        }


        private static int CheckedCast(long value)
        {
            if (value < int.MinValue || value > int.MaxValue)
            {
                throw new System.ArgumentException("Out of range: " + value);
            }
            return (int)value;
        }
    }
}
