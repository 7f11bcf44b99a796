/*
 * Stores the cards of the deck built in a limited run, one row per run id and card id. Save(le,
 * cards) writes a deck's cards once and uses IsSaved to refuse a second write for the same run.
 * DeleteFor removes all card rows by raw run id, which is how LimitedDeckEntity.Delete calls it.
 */
using javax.persistence;
using platform.model.entity.card;
using System;
using System.Collections.Generic;
using System.Linq;

namespace platform.model.entity.limited {

	[Entity]
	[Table("limited_deck_card")]
	[IdClass(typeof(LimitedCardId))]
	[NamedQuery("LimitedDeckCardEntity.findFor", "SELECT ldce FROM LimitedDeckCardEntity ldce WHERE ldce.limitedId=?")]
	[NamedQuery("LimitedDeckCardEntity.deleteFor", "DELETE FROM LimitedDeckCardEntity ldce WHERE ldce.limitedId=?")]
	public class LimitedDeckCardEntity : BaseEntity<long?> {

		[Id]
		[Column("limited_id")]
		public long? limitedId;

		[Id]
		[Column("card_id")]
		public long? cardId;

		static LimitedDeckCardEntity() {
			NamedQueries.Register("LimitedDeckCardEntity.findFor", (em, p) => em.Query<LimitedDeckCardEntity>().Where(r => Sql.Eq(r["limitedId"], p[1])).GetResultList());
			NamedQueries.RegisterUpdate("LimitedDeckCardEntity.deleteFor", (em, p) => em.Query<LimitedDeckCardEntity>().Where(r => Sql.Eq(r["limitedId"], p[1])).Delete());
		}

		static Dao<LimitedDeckCardEntity, long?> dao = new Dao<LimitedDeckCardEntity, long?>();

		public static List<LimitedDeckCardEntity> FindFor(LimitedEntity le) {
			return dao.FindByNamedQuery("LimitedDeckCardEntity.findFor", le.Id());
		}

		public static void DeleteFor(long limitedId) {
			dao.ExecuteNamedQuery("LimitedDeckCardEntity.deleteFor", limitedId);
		}

		public static bool IsSaved(LimitedEntity le) {
			// Fetching at most one row is enough to tell whether any card row exists for the run.
			return 0 < Dao.EntityManager()
				.CreateNamedQuery<LimitedDeckCardEntity>("LimitedDeckCardEntity.findFor")
				.SetParameter(1, le.Id())
				.SetMaxResults(1)
				.GetResultList()
				.Count();
		}

		public static void Save(LimitedEntity le, List<Card> cards) {

			// Rejects any run that already has card rows, even ones only partly written; an empty
			// card list saves nothing, so IsSaved stays false afterwards.
			if (IsSaved(le))
				throw new InvalidOperationException("Trying to add cards to a limited deck that already exists.");

			foreach (Card card in cards) {
				// Each card becomes its own row and is saved one at a time.
				LimitedDeckCardEntity entity = new LimitedDeckCardEntity(le, card.Id());
				entity.Save();
			}
		}

		public LimitedDeckCardEntity() { }
		public LimitedDeckCardEntity(LimitedEntity le, long? cardId) {
			limitedId = le.Id();
			this.cardId = cardId;
		}

		public override long? Id() { return limitedId; }

		public LimitedDeckCardEntity Save() {
			return dao.Save(this);
		}

		public void Delete() {
			dao.Delete(this);
		}
	}
}
