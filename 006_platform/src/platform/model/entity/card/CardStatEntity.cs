/*
 * Stores per-card game statistics keyed by card id. Counters are nullable, and each increment
 * method first turns a null into zero. FindOrCreate returns the existing row or saves a new empty
 * one. Delete and DeleteAll quietly ignore ids with no row. After a load, PostLoad turns the
 * database-set creation time into the transient millisecond timestamp.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
using platform.util.function;

namespace platform.model.entity.card
{
    [Entity]
    [Table("card_stats")] 
    public class CardStatEntity : BaseEntity<long?>
    {
        private static Dao<CardStatEntity, long?> dao = new Dao<CardStatEntity, long?>();

        /// <summary>
        /// The key is the card's own id, so each card has at most one stats row.
        /// </summary>
        [Id]
        [Column("card_id")] 
        private long? cardId;

        public long? wins;
        [Column("total_games")] public long? totalGames;
        public long? played;
        public long? sacrificed;
        public long? heal;
        public long? damage;
        [Column("unit_kills")] public long? unitKills;
        [Column("idol_kills")] public long? idolKills;
        public long? destroyed;

        /// <summary>
        /// Only the database sets this column; inserts and updates never write it.
        /// </summary>
        [Column("created", insertable=false, updatable=false)] 
        public Calendar created;
        /// <summary>
        /// Set only by PostLoad; for an entity made in memory it stays 0.
        /// </summary>
        [Transient]
        public long timestamp;

        public static CardStatEntity Find(long? cardId)
        {
            return dao.FindById(cardId);
        }

        public static CardStatEntity FindOrCreate(long? cardId)
        {
            var stat = dao.FindById(cardId);
            if (stat != null)
                return stat;
            stat = new CardStatEntity(cardId);
            // Returns what dao.Save gives back, not necessarily the instance just built.
            return stat.Save();
        }

        public static void Delete(long l) {
            var card = Find(l);
            if (card == null)
                return;
            dao.Delete(card);
        }

        public static void DeleteAll(ICollection<long> cardIds) {
            // Each id is looked up and deleted separately, one Find and Delete per id.
            foreach (long l in cardIds)
                Delete(l);
        }

        public CardStatEntity()
        {
        }

        private CardStatEntity(long? cardId)
        {
            this.cardId = cardId;
        }

        [PostLoad]
        protected void PostLoad()
        {
            this.timestamp = this.created.GetTimeInMillis();
        }

        public override long? Id()
        {
            return cardId;
        }

        public CardStatEntity Save()
        {
            return dao.Save(this);
        }

        public void IncSacrificed()
        {
            // A null counter starts at zero, so the first call on a fresh row gives 1. None of
            // these methods save.
            if (!sacrificed.HasValue) sacrificed = 0L;
            this.sacrificed = this.sacrificed + 1;
        }

        public void IncPlayed()
        {
            if (!played.HasValue) played = 0L;
            this.played = this.played + 1;
        }

        public void AddDamage(long dmg)
        {
            if (!damage.HasValue) damage = 0L;
            this.damage = this.damage + dmg;
        }

        public void AddHeal(int hl)
        {
            if (!heal.HasValue) heal = 0L;
            // The int amount is widened to long before adding; a negative value lowers the total.
            this.heal = this.heal + hl;
        }

        public void IncIdolKills()
        {
            if (!idolKills.HasValue) idolKills = 0L;
            this.idolKills = this.idolKills + 1;
        }

        public void IncUnitKills()
        {
            if (!unitKills.HasValue) unitKills = 0L;
            this.unitKills = this.unitKills + 1;
        }

        public void IncDestroyed()
        {
            if (!destroyed.HasValue) destroyed = 0L;
            this.destroyed = this.destroyed + 1;
        }

        public void IncTotalGames()
        {
            if (!totalGames.HasValue) totalGames = 0L;
            this.totalGames = this.totalGames + 1;
        }

        public void IncWins()
        {
            if (!wins.HasValue) wins = 0L;
            this.wins = this.wins + 1;
        }
    }
}
