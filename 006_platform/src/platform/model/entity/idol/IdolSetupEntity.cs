/*
 * Stores, per profile and setup type, one row of five nullable idol type ids, with lookups that
 * read or create that row. Find runs the registered named query for the profile and type and
 * returns the first match or null. FindOrCreate and Update build on Find and create a row when
 * none exists. The five slots are kept as separate fields and converted to and from a five-element
 * list by SetIdolTypes and GetIdolTypes, so every list passed in must hold at least five entries.
 */
using javax.persistence;
using platform.model.entity.profile;
using System;
using System.Collections.Generic;

namespace platform.model.entity.idol
{
	[Entity]
	[Table("idol_setups")]
	[NamedQuery("IdolSetupEntity.find", "SELECT ise FROM IdolSetupEntity ise WHERE ise.profileId=? AND ise.type=?")]
	public class IdolSetupEntity : BaseEntity<int?>
	{
		private static Dao<IdolSetupEntity, int?> dao;

		static IdolSetupEntity() {
			dao = new Dao<IdolSetupEntity, int?>();

			// The lambda carries out the JPQL string above; p[1] and p[2] match the 1-based
			// positions that Find passes to SetParameter.
			NamedQueries.Register("IdolSetupEntity.find", (em, p) => em.Query<IdolSetupEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["type"], p[2])).GetResultList());
		}

		public enum IdolSetupType { DEFAULT, SP, MP}

		[Id]
		[Column("profile_id")]
		internal int? profileId;

		[Enumerated(EnumType.STRING)]
		internal IdolSetupType? type;

		internal short? idol1;
		internal short? idol2;
		internal short? idol3;
		internal short? idol4;
		internal short? idol5;

		public static List<IdolSetupEntity> All() {
			return dao.FindAll();
		}

		public static IdolSetupEntity Find(Profile profile, IdolSetupType type) {
			var entities = Dao.EntityManager()
				.CreateNamedQuery<IdolSetupEntity>("IdolSetupEntity.find")
				.SetParameter(1, profile.Id())
				.SetParameter(2, type)
				.SetMaxResults(1)
				.GetResultList() as List<IdolSetupEntity>;

			if (entities.Count != 0)
				return entities[0];
			else
				return null;
		}

		public static IdolSetupEntity FindOrCreate(Profile profile, IdolSetupType type) {
			IdolSetupEntity entity = Find(profile, type);
			if (entity != null) {
				return entity;
			}

			short? defaultIdolType = IdolTypeEntity.GetDefaultId();
			// A new row gets the default idol type id in all five slots and is saved before it is
			// returned.
			return new IdolSetupEntity(profile, type, new List<short?> { defaultIdolType, defaultIdolType, defaultIdolType, defaultIdolType, defaultIdolType }).Save();
		}

		public static void Update(Profile sender, IdolSetupType type, List<short?> idolTypes) {
			IdolSetupEntity entity = Find(sender, type);
			if (entity == null) {
				entity = new IdolSetupEntity(sender, type, idolTypes);
				entity.Save();
			}
			else {
				entity.SetIdolTypes(idolTypes);
			}
		}

		public IdolSetupEntity() { }
		public IdolSetupEntity(Profile sender, IdolSetupType setupType, List<short?> idolTypes) {
			this.profileId = sender.Id();
			this.type = setupType;
			SetIdolTypes(idolTypes);
		}

		public override int? Id() { return profileId; }

		public IdolSetupType? Type() {
			return type;
		}

		public IdolSetupEntity Save() {
			return dao.Save(this);
		}

		/// <summary>
		/// Reads indexes 0 to 4 only, so extra entries are ignored and a list shorter than five
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public void SetIdolTypes(List<short?> idols) {
			idol1 = idols[0];
			idol2 = idols[1];
			idol3 = idols[2];
			idol4 = idols[3];
			idol5 = idols[4];
		}

		public List<short?> GetIdolTypes() {
			return new List<short?> { idol1, idol2, idol3, idol4, idol5 };
		}
	}
}
