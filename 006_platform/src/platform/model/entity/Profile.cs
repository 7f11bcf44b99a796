/*
 * Maps player profiles to the "profiles" table and provides the static lookups and statistics used
 * on them. The static constructor registers in-memory implementations of the named queries
 * declared in the attributes, under the same names. The shared Dao then runs them by name, with
 * the first positional parameter read as p[1]. Finders delegate to that Dao. The counting methods
 * scan raw "profiles" rows by column position. Fields marked Transient, such as featureType,
 * localData and isParentalConsentNeeded, are kept only on the in-memory instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using java.util;
using java.lang;
using com.google.gson.annotations;
using javax.persistence;
using org.hibernate.annotations;
using static javax.persistence.Sql;
using platform.message;
using platform.util;

namespace platform.model.entity
{
    [Entity]
    [Table("profiles")]
    [org.hibernate.annotations.Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE,
        region = "Lobby")]
    [NamedQuery("Profile.findByUuid",
            "FROM Profile p WHERE p.uuid=?")]
    [NamedQuery("Profile.findByUserUuid",
            "FROM Profile p WHERE p.userUuid=?")]
    [NamedQuery("Profile.findByName",
            "FROM Profile p WHERE p.name=?")]
    [NamedQuery("Profile.findByNameIgnoreCase",
            "FROM Profile p WHERE LOWER(p.name)=LOWER(?)")]
    [NamedQuery("Profile.findSystemProfiles",
            "SELECT p FROM Profile p WHERE adminRole='System'")]
    [NamedQuery("Profile.count", "SELECT count(*) AS cnt FROM Profile p")]
    public class Profile : BaseEntity<int?>
    {

        static readonly Dao<Profile, int?> dao = new Dao<Profile, int?>();
        public const String FIND_BY_UUID_QUERY_NAME = "Profile.findByUuid";
        public const String FIND_BY_NAME_QUERY_NAME = "Profile.findByName";
        public const String FIND_BY_NAME_QUERY_NAME_IGNORE_CASE = "Profile.findByNameIgnoreCase";
        public const String FIND_BY_USER_UUID_QUERY_NAME = "Profile.findByUserUuid";
        const String FIND_SYSTEM_PROFILES_QUERY_NAME = "Profile.findSystemProfiles";
        [Id, GeneratedValue]
        int? id;
        [SkipInMessage]
        String uuid;
        [Column("user_uuid"), SkipInMessage]
        public String userUuid;
        public String name;
        [Column("admin_role"), Enumerated(EnumType.STRING)]
        public Profile.AdminRole adminRole;
        [Column("login_date"), SkipInMessage]
        [Temporal(TemporalType.TIMESTAMP)]
        public Calendar loginDate;
        [Transient]
        public Profile.FeatureType featureType;
        [Temporal(TemporalType.TIMESTAMP), SkipInMessage]
        public Calendar created;
        [Transient, SkipInMessage]
        private readonly ProfileLocalData localData = new ProfileLocalData();
        [Transient]
        public bool isParentalConsentNeeded;

        static Profile()
        {
            // Registers a lowercase text form for AdminRole values, so for example Moderator is
            // rendered as "moderator".
            JavaEnums.RegisterToString<AdminRole>(r => r.ToString().ToLowerInvariant());
            NamedQueries.Register(FIND_BY_UUID_QUERY_NAME, (em, p) => em.Query<Profile>().Where(r => Eq(r["uuid"], p[1])).GetResultList());
            NamedQueries.Register(FIND_BY_USER_UUID_QUERY_NAME, (em, p) => em.Query<Profile>().Where(r => Eq(r["userUuid"], p[1])).GetResultList());
            NamedQueries.Register(FIND_BY_NAME_QUERY_NAME, (em, p) => em.Query<Profile>().Where(r => Eq(r["name"], p[1])).GetResultList());
            // Case-insensitive match made by lowering both the stored name and the argument, so
            // "Bob" finds a row named "bob".
            NamedQueries.Register(FIND_BY_NAME_QUERY_NAME_IGNORE_CASE, (em, p) => em.Query<Profile>().Where(r => Eq(Lower(r["name"]), Lower(p[1]))).GetResultList());
            NamedQueries.Register(FIND_SYSTEM_PROFILES_QUERY_NAME, (em, p) => em.Query<Profile>().Where(r => Eq(r["adminRole"], "System")).GetResultList());
            // The count is wrapped in a one-element array because Count() reads it back through
            // GetSingleResult.
            NamedQueries.Register("Profile.count", (em, p) => new[] { em.Query<Profile>().Count() });
        }

        /// <summary>
        /// Declaration order is significant: IsAtLeast compares by position, so None &lt; System
        /// &lt; Moderator &lt; Admin, and System does not rank at least Moderator.
        /// </summary>
        public enum AdminRole
        {
            None,
            System,
            Moderator,
            Admin
        }

        public enum FeatureType
        {
            PREMIUM,
            DEMO
        }

        public Profile()
        {
        }

        /// <summary>
        /// Chains to the three-argument constructor first, so adminRole is still set to None before
        /// the explicit id is assigned.
        /// </summary>
        public Profile(int? id, String uuid, String name, String userUuid) : this(uuid, name, userUuid)
        {
            this.id = id;
        }

        /// <summary>
        /// Leaves id null so the generated key is assigned on save, and starts every new profile
        /// with no admin role.
        /// </summary>
        public Profile(String uuid, String name, String userUuid)
        {
            this.uuid = uuid;
            this.name = name;
            this.userUuid = userUuid;
            this.adminRole = Profile.AdminRole.None;
        }

        public override int? Id()
        {
            return this.id;
        }

        /// <summary>
        /// Persists through the shared Dao and returns the Dao's result.
        /// </summary>
        public Profile Save()
        {
            return dao.Save(this);
        }

        public static void DeleteFor(Profile p)
        {
            dao.Delete(p);
        }

        /// <summary>
        /// Despite the name, this overload matches on uuid through the named query, while the int?
        /// overload below uses the primary key.
        /// </summary>
        public static Profile FindById(String uuid)
        {
            return dao.FindOneByNamedQuery(FIND_BY_UUID_QUERY_NAME, uuid);
        }

        public static Profile FindById(int? id)
        {
            return dao.FindById(id);
        }

        public static Profile FindByUserUuid(String userUuid)
        {
            return dao.FindOneByNamedQuery(FIND_BY_USER_UUID_QUERY_NAME, userUuid);
        }

        public static long Count()
        {
            return Dao.EntityManager().CreateNamedQuery<long>("Profile.count").GetSingleResult();
        }

        public static Profile FindByName(String name)
        {
            return dao.FindOneByNamedQuery(FIND_BY_NAME_QUERY_NAME, name);
        }

        public static Profile FindByNameIgnoreCase(String name)
        {
            return dao.FindOneByNamedQuery(FIND_BY_NAME_QUERY_NAME_IGNORE_CASE, name);
        }

        public static List<Profile> FindSystemProfiles()
        {
            return dao.FindByNamedQuery(FIND_SYSTEM_PROFILES_QUERY_NAME);
        }

        public static long CountLogins(long hours)
        {
            // Converts the window from hours to milliseconds: 24 hours gives a cutoff 86,400,000
            // ms before now, and rows with login_date at or after it are counted.
            long since = JavaSystem.CurrentTimeMillis() - hours * 3600000L;
            // The column position is resolved once, outside the row predicate, so each row is
            // indexed directly.
            int login = ProfilesColumn("login_date");
            return Dao.EntityManager().SelectRows("profiles", r => Ge(r[login], since)).Count;
        }

        /// <summary>
        /// Only id is set; uuid and name stay null and adminRole keeps its default value, None.
        /// </summary>
        public static Profile ForTest(int? id)
        {
            return new Profile { id = id };
        }

        public bool IsSystemProfile()
        {
            return this.adminRole == Profile.AdminRole.System;
        }

        public bool IsDemoProfile()
        {
            // Needs a non-null uuid; "demo-42" counts as a demo profile, while "demo-a@b" does not
            // because it contains '@'.
            return this.uuid.StartsWith("demo-", StringComparison.Ordinal) && !this.uuid.Contains("@");
        }

        public bool IsAdmin()
        {
            return this.adminRole == Profile.AdminRole.Admin;
        }

        public bool IsModerator()
        {
            return this.adminRole == Profile.AdminRole.Moderator;
        }

        public virtual bool IsDemo()
        {
            return false;
        }

        public void SetFeatureType(Profile.FeatureType featureType)
        {
            this.featureType = featureType;
        }

        public ProfileLocalData LocalData()
        {
            return this.localData;
        }

        /// <summary>
        /// Counts profiles created in the half-open window [now - (daysAgo + sampleInterval) days,
        /// now - daysAgo days). For example, daysAgo 7 and sampleInterval 7 cover creations from 14
        /// up to but not including 7 days ago.
        /// </summary>
        public static long? CountCreated(int daysAgo, int sampleInterval)
        {
            int createdStart = daysAgo + sampleInterval;
            int createdStop = daysAgo;
            long now = JavaSystem.CurrentTimeMillis();
            int created = ProfilesColumn("created");
            return Dao.EntityManager().SelectRows("profiles", r =>
                Ge(r[created], now - createdStart * 86400000L) && Lt(r[created], now - createdStop * 86400000L)).Count;
        }

        /// <summary>
        /// Uses the same creation window as CountCreated but also requires a login within the last
        /// sampleInterval days. With 7 and 7, this counts profiles created 14 to 7 days ago that
        /// logged in during the past week.
        /// </summary>
        public static long? CountStillActive(int daysAgo, int sampleInterval)
        {
            int createdStart = daysAgo + sampleInterval;
            int createdStop = daysAgo;
            long now = JavaSystem.CurrentTimeMillis();
            int created = ProfilesColumn("created");
            int login = ProfilesColumn("login_date");
            return Dao.EntityManager().SelectRows("profiles", r =>
                Ge(r[login], now - sampleInterval * 86400000L) &&
                Ge(r[created], now - createdStart * 86400000L) && Lt(r[created], now - createdStop * 86400000L)).Count;
        }

        /// <summary>
        /// Looks up the position of a named column in the "profiles" table schema, for use with raw
        /// row indexing.
        /// </summary>
        private static int ProfilesColumn(String name)
        {
            return Dao.EntityManager().Database.Table("profiles").Schema.ColumnIndex(name);
        }

        /// <summary>
        /// Detaches the instance from the entity manager so that later field changes are not
        /// tracked, and returns it so calls can be chained.
        /// </summary>
        public Profile Detach()
        {
            Dao.EntityManager().Detach(this);
            return this;
        }

        public String GetUuid()
        {
            return this.uuid;
        }

        public void SetUuid(String uuid)
        {
            this.uuid = uuid;
        }

    }

    public static class AdminRoleExtensions
    {
        /// <summary>
        /// Relies on the enum's declaration order: Admin.IsAtLeast(Moderator) is true, and
        /// Moderator.IsAtLeast(Admin) is false.
        /// </summary>
        public static bool IsAtLeast(this Profile.AdminRole self, Profile.AdminRole role)
        {
            return self.CompareTo(role) >= 0;
        }
    }
}
