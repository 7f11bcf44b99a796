/*
 * Records which profiles have owned a card and lists that history newest first. Update inserts a
 * card and profile id pair. findForCard reads one card's rows by descending date and turns each
 * into a CardHistory with the profile's name and time, skipping rows whose profile is not found.
 * CardHistoryId is the composite key built from the same two columns.
 */
using System;
using System.Collections.Generic;
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using platform.util.function;
using Calendar = java.util.Calendar;

namespace platform.model.entity.card
{
    /// <summary>
    /// Read-only result row of the history query: a former owner's name and the time of the entry.
    /// </summary>
    public class CardHistory
    {
        public string profileName;
        public Calendar date;

        public CardHistory(string profileName, Calendar date)
        {
            this.profileName = profileName;
            this.date = date;
        }
    }

    [Entity]
    [Table("card_history")]
    [IdClass(typeof(CardHistoryEntity))]
    [NamedQuery("CardHistoryEntity.findForCard", "SELECT NEW platform.model.entity.card.CardHistory(p.name, c.date) FROM CardHistoryEntity c, Profile p WHERE c.cardId=? AND p.id=c.profileId ORDER BY c.date DESC")]
    [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
    public class CardHistoryEntity : BaseEntity<CardHistoryId>
    { 
        private static Dao<CardHistoryEntity, CardHistoryId> dao = new Dao<CardHistoryEntity, CardHistoryId>();

        static CardHistoryEntity() {
            // Mirrors the JPQL join by loading each row's profile separately and converting the
            // stored millisecond date to a calendar.
            NamedQueries.Register("CardHistoryEntity.findForCard", (em, p) =>
            {
                var rows = em.Query<CardHistoryEntity>().Where(r => Sql.Eq(r["cardId"], p[1])).OrderByDesc("date").Rows();
                var hist = new List<object>();
                foreach (var row in rows) {
                    var profile = em.Find<Profile>(row.Int("profileId"));
                    if (profile != null)
                        hist.Add(new CardHistory(profile.name, GregorianCalendar.OfMillis(row.Long("date"))));
                }
                return hist;
            });
        }

        [Id][Column("card_id")] private long? cardId;
        [Id][Column("profile_id")] private int? profileId;
        [Temporal(TemporalType.TIMESTAMP)] private Calendar date;
        
        public static List<CardHistory> ForCard(long? cardId) {
            return Dao.EntityManager().CreateNamedQuery<CardHistory>("CardHistoryEntity.findForCard")
                .SetParameter(1, cardId).GetResultList();
        }

        public static void Update(Profile owner, Card card) {
            // Only the card and profile columns are written; this call supplies no date.
            Dao.EntityManager().InsertRow("card_history", new[] { "card_id", "profile_id" }, new object[] {
                card.Id(), owner.Id() }, true);
        }

        internal CardHistoryEntity()
        {
        }

        public override CardHistoryId Id()
        {
            return new CardHistoryId(cardId, profileId);
        }

        public long CardId()
        {
            // Throws if the card id is null.
            return cardId.Value;
        }

        public int? ProfileId()
        {
            return profileId;
        }

        public Calendar Date()
        {
            // Returns a copy, so callers changing the calendar do not change this entity's date; a
            // null date throws.
            return (Calendar)date.Clone();
        }

        public void Save()
        {
            dao.Save(this);
        }
    }

    public class CardHistoryId : IJavaHashCode
    {
        internal long? cardId;
        internal int? profileId;

        internal CardHistoryId()
        {
        }

        internal CardHistoryId(long? cardId, int? profileId)
        {
            this.cardId = cardId;
            this.profileId = profileId;
        }

        public override bool Equals(object obj)
        {
            if (! (obj is CardHistoryId))
                return false;
            var other = (CardHistoryId)obj;
            // Both parts must match; nullable Equals treats two nulls as equal.
            return cardId.Equals(other.cardId) && profileId.Equals(other.profileId);
        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }

        public int JavaHashCode()
        {
            // Starts at 7 and folds in profile id, then card id, each times 67. Equal keys give
            // equal hashes, which keeps it consistent with Equals.
            var hashCode = 7;
            hashCode = 67*hashCode + (int)JavaHash.HashCode(profileId);
            hashCode = 67*hashCode + (int)JavaHash.HashCode(cardId);
            return hashCode;
        }
    }
}
