/*
 * Stores the deck saved for a limited run, with its name, metadata and resources. The deck is
 * keyed by the run's own id, so each run has at most one deck. DecksFor and ActiveFor gather a
 * profile's decks through the registered query lambdas, and Delete removes the deck's card rows
 * before the deck itself.
 */
using javax.persistence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace platform.model.entity.limited {

	[Entity]
	[Table("limited_deck")]
	[NamedQuery("LimitedDeckEntity.activeDecksFor", "SELECT d FROM LimitedDeckEntity d, LimitedEntity l WHERE l.profileId=? AND d.limitedId=l.id AND l.claimed = false")]
	[NamedQuery("LimitedDeckEntity.decksFor", "SELECT d FROM LimitedDeckEntity d, LimitedEntity l WHERE l.profileId=? AND d.limitedId=l.id")]
	public class LimitedDeckEntity : BaseEntity<long?> {

		[Id]
		[Column("limited_id")]
		public long? limitedId;

		public string name;

		public string metadata;

		public string resources;

		[Temporal(TemporalType.TIMESTAMP)]
		[Column(insertable = false)]
		public java.util.Calendar updated;

		static LimitedDeckEntity() {
			NamedQueries.Register("LimitedDeckEntity.activeDecksFor", (em, p) =>  {
				// First collects the ids of the profile's unclaimed runs, then keeps the decks
				// whose limitedId is in that set; decks with a null limitedId are dropped before
				// r.Long reads the value.
				var runs = new HashSet<long>(
					em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["claimed"], false)).Select(r => r.Long("id"))
				);

				return em.Query<LimitedDeckEntity>().Where(r => r["limitedId"] != null && runs.Contains(r.Long("limitedId"))).GetResultList();
			});
			NamedQueries.Register("LimitedDeckEntity.decksFor", (em, p) =>  {
				var runs = new HashSet<long>(
					em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Select(r => r.Long("id"))
				);

				return em.Query<LimitedDeckEntity>().Where(r => r["limitedId"] != null && runs.Contains(r.Long("limitedId"))).GetResultList();
			});
		}

		static Dao<LimitedDeckEntity, long?> dao = new Dao<LimitedDeckEntity, long?>();

		public static LimitedDeckEntity Find(LimitedEntity le) {
			return dao.FindById(le.Id());
		}

		public static List<LimitedDeckEntity> DecksFor(Profile sender) {
			return dao.FindByNamedQuery("LimitedDeckEntity.decksFor", sender.Id());
		}

		public static List<LimitedDeckEntity> ActiveFor(Profile sender) {
			return dao.FindByNamedQuery("LimitedDeckEntity.activeDecksFor", sender.Id());
		}

		public LimitedDeckEntity() { }
		public LimitedDeckEntity(LimitedEntity le, string name, string metadata, string resources) {
			this.limitedId = le.Id();
			this.name = name;
			this.metadata = metadata;
			this.resources = resources;
		}

		public override long? Id() { return limitedId; }

		public LimitedDeckEntity Save() {
			return dao.Save(this);
		}

		public void Delete() {
			// Card rows go first, keyed by the same run id; Value throws InvalidOperationException
			// if limitedId is null.
			LimitedDeckCardEntity.DeleteFor(Id().Value);
			dao.Delete(this);
		}
	}
}
