/*
 * Read-only lookup rows for adventure item types, each with a name, description and strength. Find
 * loads a row by short id and widens its argument to the nullable key type the dao expects.
 */
using platform.message;
using org.hibernate.annotations;
using javax.persistence;

namespace platform.model.entity.adventure
{
	[Entity]
	[Table("adventure_item_types")]
	[Immutable]
	[Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
	public class AdventureItemTypeEntity : BaseEntity<short?>
	{
		[Id]
		public short? id;
		public string name;
		public string description;
		public short strength;

		private static Dao<AdventureItemTypeEntity, short?> dao = new Dao<AdventureItemTypeEntity, short?>();

		public override short? Id()
		{
			return id;
		}

		public static AdventureItemTypeEntity Find(short itemId)
		{
			return dao.FindById((short?)itemId);
		}
	}
}
