/*
 * Stores named custom decks that belong to a profile, each holding a name and a resources string,
 * in a cache region shared with the lobby entities. The static constructor registers a query that
 * lists a profile's decks and one that deletes them, and both take the profile id as parameter 1.
 * DeleteFor first removes each deck's card rows through CustomDeckCardEntity and then the decks
 * themselves.
 */
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using platform.model;
using System.Collections.Generic;
using System.Linq;

namespace platform.model.entity.deck
{
    [Entity]
    [Table("custom_decks")]
    [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
    [NamedQuery("CustomDeckEntity.findForProfile", "SELECT c FROM CustomDeckEntity c WHERE c.profileId=?")]
    [NamedQuery("CustomDeckEntity.deleteFor", "DELETE FROM CustomDeckEntity c WHERE c.profileId=?")]
    public class CustomDeckEntity : BaseEntity<long?>
    {
        private static Dao<CustomDeckEntity, long?> dao = new Dao<CustomDeckEntity, long?>();

        [Id]
        [GeneratedValue]
        private long? id;
        /// <summary>
        /// Holds the owner's id as an int, while the deck's own key is a long.
        /// </summary>
        [Column("profile_id")]
        private int? profileId;
        [Column(nullable = false)]
        private string name;
        private string resources;
        /// <summary>
        /// The column is never written on insert, so a new deck gets its date from the database,
        /// not from this field.
        /// </summary>
        [Temporal(TemporalType.TIMESTAMP)]
        [Column(insertable = false)]
        public Calendar date;

        static CustomDeckEntity()
        {
            NamedQueries.Register("CustomDeckEntity.findForProfile", (em, p) =>
                {
                    return em.Query<CustomDeckEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).GetResultList();
                });
            NamedQueries.RegisterUpdate("CustomDeckEntity.deleteFor", (em, p) =>
                {
                    return em.Query<CustomDeckEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Delete();
                });
        }

        public static CustomDeckEntity FindById(long? customDeckId)
        {
            return dao.FindById(customDeckId);
        }
        public static List<CustomDeckEntity> Find(Profile profile)
        {
            return dao.FindByNamedQuery("CustomDeckEntity.findForProfile", profile.Id());
        }
        /// <summary>
        /// Card rows are deleted deck by deck before the decks, so no card row is left pointing at
        /// a removed deck.
        /// </summary>
        public static void DeleteFor(Profile p)
        {
            foreach (var cd in Find(p))
                CustomDeckCardEntity.DeleteFor(cd.Id());
            dao.ExecuteNamedQuery("CustomDeckEntity.deleteFor", p.Id());
        }
        public CustomDeckEntity()
        {
            // hibernate needs a default constructor
        }

        public CustomDeckEntity(string name, Profile owner, string resources)
        {
            this.name = name;
            this.profileId = owner.Id();
            this.resources = resources;
        }

        public override long? Id()
        {
            return id;
        }

        public int? ProfileId()
        {
            return profileId;
        }

        public string Name()
        {
            return name;
        }

        public string Resources()
        {
            return resources;
        }

        public CustomDeckEntity Save()
        {
            return dao.Save(this);
        }

        /// <summary>
        /// Changes only the object in memory; Save must follow for the new name to be stored.
        /// </summary>
        public void SetName(string name)
        {
            this.name = name;
        }
    }
}
