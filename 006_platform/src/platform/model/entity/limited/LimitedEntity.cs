/*
 * Persists limited runs: each run holds a profile id, a seed, a win count, the games left and a
 * claimed flag. Its generated id is also the key of LimitedDeckEntity and part of the key of the
 * card tables. The static constructor registers lambdas behind each named query, and where the
 * JPQL joins or uses NOT EXISTS they build id sets from deck rows instead. The finders return a
 * profile's runs, the one run still without a saved deck, and the runs that are finished but
 * unclaimed. UnittestDeleteAllFor removes a profile's runs together with their deck and collection
 * rows.
 */
using javax.persistence;
using platform.model.entity.profile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace platform.model.entity.limited {

	[Entity]
	[Table("limited")]
	[NamedQuery("LimitedEntity.findByProfile", "SELECT le FROM LimitedEntity le WHERE le.profileId=?")]
	[NamedQuery("LimitedEntity.findUnclaimedByProfileAndDeck", "SELECT le FROM LimitedEntity le, LimitedDeckEntity d WHERE le.profileId=? AND le.id = d.limitedId AND d.name=? AND le.claimed = false")]
	[NamedQuery("LimitedEntity.deleteFor", "DELETE FROM LimitedEntity le WHERE le.profileId=?")]
	[NamedQuery("LimitedEntity.findUnclaimed", "SELECT le FROM LimitedEntity le WHERE le.profileId=? AND le.gamesLeft = 0 AND le.claimed = false")]
	[NamedQuery("LimitedEntity.findUnsaved", "SELECT le FROM LimitedEntity le WHERE le.profileId=? AND le.claimed = false AND NOT EXISTS (SELECT ld FROM LimitedDeckEntity ld WHERE le.id=ld.limitedId)")]
	public class LimitedEntity : BaseEntity<long?> {

		[Id]
		[GeneratedValue]
		public long? id;

		[Column("profile_id")]
		public int? profileId;

		public long? seed;

		public int? wins;

		[Column("games_left")]
		public sbyte? gamesLeft;

		public bool claimed;

		static LimitedEntity() {
			NamedQueries.Register("LimitedEntity.findByProfile", (em, p) => em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).GetResultList());
			NamedQueries.Register("LimitedEntity.findUnclaimedByProfileAndDeck", (em, p) => {
				// Deck names are matched across all profiles here; the profile and claimed filters
				// are applied to the runs afterwards.
				var named = new HashSet<long>(
					em.Query<LimitedDeckEntity>().Where(r => Sql.Eq(r["name"], p[2])).Select(r => r.Long("limitedId"))
				);

				return em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && named.Contains(r.Long("id")) && Sql.Eq(r["claimed"], false)).GetResultList();
			});
			NamedQueries.RegisterUpdate("LimitedEntity.deleteFor", (em, p) => em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Delete());
			// Unclaimed with zero games left means runs that have used up their games but have not
			// been claimed.
			NamedQueries.Register("LimitedEntity.findUnclaimed", (em, p) => em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["gamesLeft"], 0L) && Sql.Eq(r["claimed"], false)).GetResultList());
			NamedQueries.Register("LimitedEntity.findUnsaved", (em, p) => {
				// A run counts as unsaved when no deck row carries its id.
				var saved = new HashSet<long>(
					em.Query<LimitedDeckEntity>().Select(r => r.Long("limitedId"))
				);

				return em.Query<LimitedEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["claimed"], false) && !saved.Contains((r.Long("id")))).GetResultList();
			});
		}

		static Dao<LimitedEntity, long?> dao = new Dao<LimitedEntity, long?>();

		public static LimitedEntity FindUnsaved(Profile profile) {
			var list = dao.FindByNamedQuery("LimitedEntity.findUnsaved", profile.Id());

			if (list.Count == 0)
				return null;

			// A profile may have at most one unclaimed run without a deck; more than one is
			// treated as an error instead of picking one.
			if (list.Count > 1)
				throw new InvalidOperationException("Found more than one collection for limited.");

			return list[0];
		}

		public static LimitedEntity Find(long id) {
			return dao.FindById(id);
		}

		public static bool HasLimited(Profile profile) {
			// Reading at most one row is enough to answer whether the profile has any run.
			return dao.Query().Where(r => Sql.Eq(r["profileId"], profile.Id())).SetMaxResults(1).Count() != 0;
		}

		public static List<LimitedEntity> FindAllFor(Profile profile) {
			return dao.FindByNamedQuery("LimitedEntity.findByProfile", profile.Id());
		}

		public static LimitedEntity FindUnclaimed(Profile profile, String deckName) {
			return dao.FindOneByNamedQuery("LimitedEntity.findUnclaimedByProfileAndDeck", profile.Id(), deckName);
		}

		public static List<LimitedEntity> FindUnclaimed(Profile profile) {
			return dao.FindByNamedQuery("LimitedEntity.findUnclaimed", profile.Id());
		}

		public static void UnittestDeleteAllFor(Profile profile) {
			// Collection rows are deleted only for the unsaved run, since FindUnsaved returns at
			// most that one; it throws if there are several.
			LimitedEntity unsaved = FindUnsaved(profile);
			if (unsaved != null) {
				LimitedCollectionEntity.DeleteFor(unsaved);
			}

			// Deleting a deck also removes its card rows, and this step runs before the runs
			// themselves are deleted.
			foreach (LimitedDeckEntity le in LimitedDeckEntity.DecksFor(profile)) {
				le.Delete();
			}

			foreach (LimitedEntity le in FindAllFor(profile)) {
				le.Delete();
			}
		}

		public LimitedEntity() { }
		public LimitedEntity(Profile profile, long seed, sbyte gamesLeft) {
			this.profileId = profile.Id();
			this.seed = seed;
			this.wins = 0;
			this.gamesLeft = gamesLeft;
		}

		public override long? Id() { return id; }

		public LimitedEntity Save() {
			return dao.Save(this);
		}

		void Delete() {
			dao.Delete(this);
		}
	}
}
