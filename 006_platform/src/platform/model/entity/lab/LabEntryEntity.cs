/*
 * Records lab entries that tie a profile to a custom deck, with win and loss counts and a CREATED,
 * ACTIVE or USED state. The static constructor registers a query lambda for each named query in
 * the attribute, and the static finders run those queries through the shared dao. FindTopDecks
 * turns the top rows into LabEntryInfo objects by loading each entry's profile and deck.
 */
using javax.persistence;
using platform.model.entity.deck;
using platform.model.entity.profile;
using System.Collections.Generic;

namespace platform.model.entity.lab
{
	[Entity, Table("lab_entries"),
		NamedQuery("LabEntryEntity.findRandomPlayable", "SELECT le FROM LabEntryEntity le WHERE le.state!='USED' ORDER BY RAND()"),
		NamedQuery("LabEntryEntity.find", "SELECT le FROM LabEntryEntity le WHERE le.profileId = ? ORDER BY le.id DESC"),
		NamedQuery("LabEntryEntity.deleteFor", "DELETE FROM LabEntryEntity le WHERE le.profileId = ?"),
		NamedQuery("LabEntryEntity.findTopEntries", "SELECT le FROM LabEntryEntity le WHERE le.state != 'CREATED' ORDER BY wins DESC")
	]
	public class LabEntryEntity : BaseEntity<long?>
	{

		[Id, GeneratedValue]
		public long? id;

		[Column("profile_id")]
		public int? profileId;

		[Column("custom_deck_id")]
		public long? customDeckId;

		public int? wins;

		public int? losses;

		[Enumerated(EnumType.STRING)]
		public State state;

		public bool claimed;

		static LabEntryEntity() {
			// Each lambda mirrors the JPQL string of the same name; p[1] is the profile id passed
			// as the first query parameter.
			NamedQueries.Register("LabEntryEntity.findRandomPlayable", (em, p) => em.Query<LabEntryEntity>().Where(r => Sql.Ne(r["state"], "USED")).OrderByRandom().GetResultList());
			NamedQueries.Register("LabEntryEntity.find", (em, p) => em.Query<LabEntryEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).OrderByDesc("id").GetResultList());
			NamedQueries.RegisterUpdate("LabEntryEntity.deleteFor", (em, p) => em.Query<LabEntryEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Delete());
			NamedQueries.Register("LabEntryEntity.findTopEntries", (em, p) => em.Query<LabEntryEntity>().Where(r => Sql.Ne(r["state"], "CREATED")).OrderByDesc("wins").GetResultList());
		}

		private static Dao<LabEntryEntity, long?> dao = new Dao<LabEntryEntity, long?>();


		public static LabEntryEntity GetRandomPlayable() {
			// Any entry whose state is not USED qualifies, and the random ordering makes the first
			// row a random pick among them.
			return dao.FindFirstByNamedQuery("LabEntryEntity.findRandomPlayable");
		}

		public static LabEntryEntity FindLast(Profile profile) {
			// The find query sorts by id in descending order, so this returns the profile's entry
			// with the highest id.
			return dao.FindFirstByNamedQuery("LabEntryEntity.find", profile.Id());
		}

		public static List<LabEntryEntity> FindAll(Profile profile) {
			return dao.FindByNamedQuery("LabEntryEntity.find", profile.Id());
		}

		public static void DeleteFor(Profile p) {
			dao.ExecuteNamedQuery("LabEntryEntity.deleteFor", p.Id());
		}

		public static LabEntryEntity Find(long labEntryId) {
			return dao.FindById(labEntryId);
		}

		public static List<LabEntryInfo> FindTopDecks(int topN) {
			// Only entries past CREATED are ranked, by wins in descending order, and topN caps the
			// number of rows read.
			var entries = Dao.EntityManager().CreateNamedQuery<LabEntryEntity>("LabEntryEntity.findTopEntries").SetMaxResults(topN).GetResultList() as List<LabEntryEntity>;

			List<LabEntryInfo> infos = new List<LabEntryInfo>();
			foreach (var entry in entries) {
				// Each entry costs two further lookups, one for its profile and one for its custom
				// deck.
				infos.Add(new LabEntryInfo(Profile.FindById(entry.profileId), entry, CustomDeckEntity.FindById(entry.customDeckId)));
			}
			return infos;
		}

		public LabEntryEntity() { }
		public LabEntryEntity(Profile profile, CustomDeckEntity customDeck) {
			this.profileId = profile.Id();
			this.customDeckId = customDeck.Id();
			this.wins = 0;
			this.losses = 0;
			// New entries start with zero wins and losses in state CREATED, which keeps them out
			// of the top-deck ranking; claimed stays false.
			this.state = State.CREATED;
		}

		public override long? Id() { return id; }

		public LabEntryEntity Save() {
			return dao.Save(this);
		}

		void Delete() {
			dao.Delete(this);
		}

		public enum State { CREATED, ACTIVE, USED }
	}
}
