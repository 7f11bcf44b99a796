/*
 * Maps the AI chat group and rule tables, each keyed by two columns through a matching id class.
 * AiChatGroupEntity rows pair a group id with a response and an optional robot name. Find returns
 * the rows of a group that name the given profile or name no robot at all. AiChatRuleEntity rows
 * link an effect and criteria to a group with a probability. Both id classes compare both key
 * parts in Equals and build GetHashCode from the same parts, so equal keys hash alike.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("ai_chat_groups")]
    [NamedQuery("AiChatGroupEntity.findForProfile", "SELECT g FROM AiChatGroupEntity g WHERE g.id=? AND (g.robotName=? OR g.robotName IS NULL)")]
    [IdClass(typeof(AiChatGroupId))]
    public class AiChatGroupEntity : BaseEntity<AiChatGroupId>
    {
        private static Dao<AiChatGroupEntity, AiChatGroupId> dao = new Dao<AiChatGroupEntity, AiChatGroupId>();
        [Id] public string id = null!;
        [Id] public string response = null!;
        /// <summary>
        /// Null marks a row shared by every robot; the findForProfile query matches those rows as
        /// well as rows naming the profile.
        /// </summary>
        [Column("robot_name")] public string robotName = null!;
        static AiChatGroupEntity()
        {
            // p[1] is the group id and p[2] the robot name, in the order Find passes them in its
            // object array.
            NamedQueries.Register("AiChatGroupEntity.findForProfile",
                (EntityManager em, QueryParams p) => em.Query<AiChatGroupEntity>()
                .Where(r => Sql.Eq(r["id"], p[1]) && (Sql.Eq(r["robotName"], p[2]) ||
                r["robotName"] == null))
                .GetResultList());
        }
        public static List<AiChatGroupEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        private AiChatGroupEntity() { }
        public override AiChatGroupId Id() // [pure]
        {
            // Builds a fresh key object on each call, so callers must compare ids with Equals, not
            // by reference.
            return new AiChatGroupId(id, response);
        }
        public static List<AiChatGroupEntity> Find(string groupId, Profile profile) // [pure]
        {
            return dao.FindByNamedQuery("AiChatGroupEntity.findForProfile", new object[] { groupId, profile.name });
        }
    }
    [Embeddable]
    public class AiChatGroupId : IJavaHashCode
    {
        internal string id;
        internal string response;
        public AiChatGroupId() { }
        public AiChatGroupId(string id, string response)
        {
            this.id = id;
            this.response = response;
        }
        public override bool Equals(object? obj) // [pure]
        {
            if (!(obj is AiChatGroupId)) return false;
            var id = (AiChatGroupId)obj;
            return this.id.Equals(id.id) && response.Equals(id.response);
        }
        public override int GetHashCode() // [pure]
        {
            return JavaHashCode();
        }
        public int JavaHashCode() // [pure]
        {
            // Seeds with 7 and folds each part in by multiplying by 83, so swapping id and
            // response changes the result. With part hashes a and b the result is 48223 + 83a + b,
            // wrapping on int overflow.
            int hash = 7;
            hash = 83 * hash + JavaHash.HashCode(id);
            hash = 83 * hash + JavaHash.HashCode(response);
            return hash;
        }
    }
    [Entity]
    [Table("ai_chat_rules")]
    [IdClass(typeof(AiChatRuleId))]
    public partial class AiChatRuleEntity : BaseEntity<AiChatRuleId>
    {
        [Id] public string effect = null!;
        [Id] public string criteria = null!;
        public double probability = 0;
        [Column("group_id")]
        public string groupId = null!;
    }
    partial class AiChatRuleEntity
    {
        private static Dao<AiChatRuleEntity, AiChatRuleId> dao = new Dao<AiChatRuleEntity, AiChatRuleId>();
        public static List<AiChatRuleEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        private AiChatRuleEntity() { }
        public override AiChatRuleId Id() // [pure]
        {
            // The key is effect plus criteria; probability and groupId are not part of identity,
            // so two rules differing only there share one id.
            return new AiChatRuleId(effect, criteria);
        }
    }
    [Embeddable]
        public class AiChatRuleId : IJavaHashCode
    {
        internal string effect;
        internal string criteria;
        public AiChatRuleId() { }
        public AiChatRuleId(string effect, string criteria)
        {
            this.effect = effect;
            this.criteria = criteria;
        }
        public override bool Equals(object? obj) // [pure]
        {
            if (!(obj is AiChatRuleId)) return false;
            var id = (AiChatRuleId)obj;
            return effect.Equals(id.effect) && criteria.Equals(id.criteria);
        }
        public override int GetHashCode() // [pure]
        {
            return JavaHashCode();
        }
        public int JavaHashCode() // [pure]
        {
            // Uses the same 7 and 83 scheme as AiChatGroupId, with effect and criteria in place of
            // id and response.
            int hash = 7;
            hash = 83 * hash + JavaHash.HashCode(effect);
            hash = 83 * hash + JavaHash.HashCode(criteria);
            return hash;
        }
    }
}
