/*
 * Stores the card pool of a limited run as one row per card, keyed by the pair of run id and card
 * id. The static constructor registers the lambdas behind the named queries. The static methods
 * use those queries to count, list or delete all rows of one run.
 */
using javax.persistence;
using System;
using System.Collections.Generic;


namespace platform.model.entity.limited {

	[Entity]
	[Table("limited_collection")]
	[IdClass(typeof(LimitedCardId))]
	[NamedQuery("LimitedCollectionEntity.find", "SELECT lce FROM LimitedCollectionEntity lce WHERE lce.limitedId=?")]
	[NamedQuery("LimitedCollectionEntity.count", "SELECT COUNT(lce) as c FROM LimitedCollectionEntity lce WHERE lce.limitedId=?")]
	[NamedQuery("LimitedCollectionEntity.deleteFor", "DELETE FROM LimitedCollectionEntity lce WHERE lce.limitedId=?")]
	public class LimitedCollectionEntity : BaseEntity<long?> {

		[Id]
		[Column("limited_id")]
		public long? limitedId;

		[Id]
		[Column("card_id")]
		public long? cardId;

		static LimitedCollectionEntity() {
			NamedQueries.Register("LimitedCollectionEntity.find", (em, p) => em.Query<LimitedCollectionEntity>().Where(r => Sql.Eq(r["limitedId"], p[1])).GetResultList());
			// The count is wrapped in a one-element array so that GetSingleResult in Count can
			// read it as the single result.
			NamedQueries.Register("LimitedCollectionEntity.count", (em, p) => new long[] { em.Query<LimitedCollectionEntity>().Where(r => Sql.Eq(r["limitedId"], p[1])).Count() });
			NamedQueries.RegisterUpdate("LimitedCollectionEntity.deleteFor", (em, p) => em.Query<LimitedCollectionEntity>().Where(r => Sql.Eq(r["limitedId"], p[1])).Delete());
		}

		static Dao<LimitedCollectionEntity, long?> dao = new Dao<LimitedCollectionEntity, long?>();

		public static long Count(LimitedEntity le) {
			return Dao.EntityManager()
				.CreateNamedQuery<long>("LimitedCollectionEntity.count")
				.SetParameter(1, le.Id())
				.GetSingleResult();
		}

		public static List<long?> Find(LimitedEntity le) { // Warning: creates large lists!
			List<LimitedCollectionEntity> entities = dao.FindByNamedQuery("LimitedCollectionEntity.find", le.Id());
			// A null result from the dao is passed on as null; an empty result gives an empty
			// list.
			if (entities == null)
				return null;

			List<long?> cards = new List<long?>();
			foreach (LimitedCollectionEntity e in entities) {
				// Only the card ids are kept, in the order the query returned the rows.
				cards.Add(e.cardId);
			}

			return cards;
		}

		public static void DeleteFor(LimitedEntity le) {
			dao.ExecuteNamedQuery("LimitedCollectionEntity.deleteFor", le.Id());
		}

		public LimitedCollectionEntity() { }
		public LimitedCollectionEntity(LimitedEntity le, long? cardId) {
			this.limitedId = le.Id();
			this.cardId = cardId;
		}

		/// <summary>
		/// Returns only the run id, so every card row of one run reports the same Id.
		/// </summary>
		public override long? Id() { return limitedId; }

		public LimitedCollectionEntity Save() {
			return dao.Save(this);
		}
	}
}
