/*
 * Read-only, cached rule descriptions keyed by rule name. CardType looks them up by a rule's name
 * when building card text and skips rows marked passive.
 */
using System.Collections.Generic;
using java.lang;
using javax.persistence;
using org.hibernate.annotations;

namespace platform.model.entity.card
{
    [Entity]
    [Table("rule_descs")]
    [Immutable]
    [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
    public class RuleDescEntity : BaseEntity<string>
    {
        private static Dao<RuleDescEntity, string> dao = new Dao<RuleDescEntity, string>();

        [Id]
        private string name;

        private string displayName;

        public string description;

        // Check if the Rule implements PassiveRule
		public bool isPassive;

        public override string Id()
        {
            return name;
        }

        public static RuleDescEntity FindByName(string name)
        {
            return dao.FindById(name);
        }

        public static List<RuleDescEntity> All()
        {
            return dao.FindAll();
        }

        public void Save()
        {
            dao.Save(this);
        }

        public string DisplayName()
        {
			// Falls back to the key name when the display name is null or empty.
			if (displayName == null || displayName.Length == 0) return name;
			return displayName;
        }

        public string Name()
        {
            return name;
        }
    }
}
