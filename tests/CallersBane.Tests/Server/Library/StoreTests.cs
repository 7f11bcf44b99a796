/*
 * Tests the in-process store: a MySQL dump is loaded into a database and read and written through
 * entity classes mapped with JPA-style attributes. Options writes the dump into a per-test
 * temporary folder, which Dispose deletes. Open binds a Database to the static Persistence before
 * creating an entity manager, so these tests share one xUnit collection, which keeps them from
 * running in parallel. One test reopens its data folder to check that a commit survives, two use
 * an in-memory database, and one reads raw bytes from a dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CallersBane.Server.Store;
using java.util;
using javax.persistence;
using Xunit;

namespace CallersBane.Tests.Server.Library
{
    // Entities in the style of the server's: field names are property names, [Column] names the column.
    [Entity, Table("players")]
    public class PlayerEntity
    {
        /// <summary>
        /// Stored under its name, matching the dump's enum column values 'Novice' and 'Veteran'.
        /// </summary>
        public enum Rank { Novice, Veteran }
        /// <summary>
        /// Nullable, so a new entity has no id until the store assigns one.
        /// </summary>
        [Id, GeneratedValue] internal long? id;
        internal string name;
        [Column("gold_total"), Balance] internal int gold;
        [Enumerated(EnumType.STRING)] internal Rank rank;
        /// <summary>
        /// The datetime column is read as a Calendar in the zone the options give, which is UTC
        /// here.
        /// </summary>
        [Temporal(TemporalType.TIMESTAMP)] internal Calendar joined;
        /// <summary>
        /// Mapped from the tinyint(1) column.
        /// </summary>
        internal bool active;
    }

    [Entity, Table("items")]
    public class ItemEntity
    {
        [Id, GeneratedValue] internal long? id;
        /// <summary>
        /// owner_id is resolved to the player entity itself, which is the same instance Find
        /// returns for that id.
        /// </summary>
        [ManyToOne, JoinColumn("owner_id")] internal PlayerEntity owner;
        internal string label;
    }

    [Collection("Persistence")]
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// players starts its counter at 3, so the next new player gets id 3. The items are
        /// inserted without ids and get 1 to 3 in the order axe, bow, cap; axe and cap belong to
        /// Ada, who is active, and bow to Bo, who is not.
        /// </summary>
        const string Dump = @"-- test dump
CREATE TABLE `players` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(64) NOT NULL,
  `gold_total` int(11) NOT NULL DEFAULT '0',
  `rank` enum('Novice','Veteran') NOT NULL DEFAULT 'Novice',
  `joined` datetime DEFAULT NULL,
  `active` tinyint(1) NOT NULL DEFAULT '1',
  PRIMARY KEY (`id`),
  UNIQUE KEY `name` (`name`)
) ENGINE=InnoDB AUTO_INCREMENT=3 DEFAULT CHARSET=utf8;
INSERT INTO `players` VALUES (1,'Ada',100,'Veteran','2012-01-15 10:00:00',1),(2,'Bo',5,'Novice',NULL,0);
CREATE TABLE `items` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) DEFAULT NULL,
  `label` varchar(32) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;
INSERT INTO `items` (`owner_id`,`label`) VALUES (1,'axe'),(2,'bow'),(1,'cap');
";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "cb-store-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        /// <summary>
        /// Writes the dump again on every call; the store keeps its own files in the db subfolder.
        /// </summary>
        DatabaseOptions Options()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "seed.sql"), Dump);
            return new DatabaseOptions { DataDir = Path.Combine(dir, "db"), DumpPath = Path.Combine(dir, "seed.sql"), Zone = TimeZoneInfo.Utc };
        }

        static EntityManager Open(Database db)
        {
            // Must come before the factory is created, since the factory takes the database bound
            // here.
            Persistence.Use(db);
            return Persistence.CreateEntityManagerFactory("scrolls", null).CreateEntityManager();
        }

        [Fact]
        public void DumpIsQueriedChangedAndReadBackFromSnapshotAndJournal()
        {
            var options = Options();
            var files = new FileStorePersistence(options);
            var em = Open(Database.Open(options, files));

            // The stored name is 'Ada', so the lowercase letters show that name comparison ignores
            // case.
            var ada = em.Query<PlayerEntity>().Where(r => Sql.Eq(r["name"], "ADA")).GetResultList();
            Assert.Single(ada);
            Assert.Equal(PlayerEntity.Rank.Veteran, ada[0].rank);
            Assert.Equal(2012, ada[0].joined.Get(Calendar.YEAR));
            Assert.Equal(Calendar.JANUARY, ada[0].joined.Get(Calendar.MONTH));

            // The first read began the transaction; changes are written at commit.
            ada[0].gold += 50;
            ada[0].active = false;
            em.Persist(new PlayerEntity { name = "Cy", rank = PlayerEntity.Rank.Novice, active = true });
            em.GetTransaction().Commit();

            // The commit ended the first transaction; these changes are flushed inside a new one
            // and then rolled back, so Bo keeps 5 gold and Ada is not removed.
            em.Find<PlayerEntity>(2L).gold = 999;
            em.Remove(em.Find<PlayerEntity>(1));
            em.Flush();
            em.GetTransaction().Rollback();

            // The process stops without a checkpoint: the journal alone holds the commit.
            files.Dispose();
            // A new FileStorePersistence over the same data folder replays the journal to restore
            // the committed state.
            var reopened = Open(Database.Open(options, new FileStorePersistence(options)));
            var back = reopened.Find<PlayerEntity>(1L);
            Assert.Equal(150, back.gold);
            Assert.False(back.active);
            Assert.Equal(5, reopened.Find<PlayerEntity>(2L).gold);
            var cy = reopened.Query<PlayerEntity>().Where(r => Sql.Eq(r["rank"], PlayerEntity.Rank.Novice) && Sql.Eq(r["active"], true)).GetResultList();
            Assert.Equal("Cy", Assert.Single(cy).name);
            // Taken from the dump's AUTO_INCREMENT value of 3.
            Assert.Equal(3L, cy[0].id);
            // Releases the database still bound to the static Persistence.
            Persistence.Database.Dispose();
        }

        [Fact]
        public void QueriesJoinOrderPageAndUpdateInBulk()
        {
            var options = Options();
            // In memory, nothing is written to the data folder.
            options.InMemory = true;
            var em = Open(Database.Open(options));

            // Only Ada is active, so only axe and cap match, and descending order gives cap first.
            var adaItems = em.Query<ItemEntity>().Where(r => r.Join("owner").Bool("active") && Sql.Ne(r["label"], "zzz"))
                .OrderByDesc("label").Select(r => r.Str("label"));
            Assert.Equal(new List<string> { "cap", "axe" }, adaItems);
            var bow = Assert.Single(em.Query<ItemEntity>().Where(r => Sql.Eq(r["owner"], em.Find<PlayerEntity>(2L))).GetResultList());
            Assert.Same(em.Find<PlayerEntity>(2L), bow.owner);
            // In label order axe, bow, cap, skipping one and taking one gives bow.
            Assert.Equal("bow", em.Query<ItemEntity>().OrderBy("label").SetFirstResult(1).SetMaxResults(1).Select(r => r.Str("label"))[0]);

            // Ada's 100 and Bo's 5 both match, so two rows become 200 and 10, and only Ada is then
            // above 100.
            Assert.Equal(2, em.Query<PlayerEntity>().Where(r => Sql.Ge(r["gold"], 5)).Update(s => s["gold"] = (long)s["gold"] * 2));
            Assert.Equal(1L, em.Query<PlayerEntity>().Where(r => Sql.Gt(r["gold"], 100)).Count());
            // A key changed to one a live row holds is refused, and the row keeps its own.
            Assert.Throws<StoreException>(() => em.Query<ItemEntity>().Where(r => Sql.Eq(r["id"], 2)).Update(s => s["id"] = 3L));
            Assert.Equal(1L, em.Query<ItemEntity>().Where(r => Sql.Eq(r["id"], 2)).Count());
            // Deletes axe and cap, leaving only bow after the commit.
            Assert.Equal(2, em.Query<ItemEntity>().Where(r => Sql.In(r["id"], new[] { 1, 3 })).Delete());
            em.GetTransaction().Commit();
            Assert.Equal(1, em.Query<ItemEntity>().Count());
            // A column that does not exist is refused with ArgumentException, not treated as null.
            Assert.Throws<ArgumentException>(() => em.Query<ItemEntity>().Where(r => r["nope"] == null).Count());
        }

        [Fact]
        public void NamesWithEmojiAreFoundIgnoringCase()
        {
            var options = Options();
            options.InMemory = true;
            var em = Open(Database.Open(options));
            // The emoji lies outside the Basic Multilingual Plane, so it takes two UTF-16 chars;
            // the query uppercases only the letters.
            em.Persist(new PlayerEntity { name = "Cy\U0001F600", rank = PlayerEntity.Rank.Novice, active = true });
            Assert.Single(em.Query<PlayerEntity>().Where(r => Sql.Eq(r["name"], "CY\U0001F600")).GetResultList());
        }

        [Fact]
        public void QuotedBlobKeepsItsBytes()
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "blob.sql");
            // The dump is built as bytes so a raw byte sequence that is not valid UTF-8 can sit
            // inside a quoted literal.
            var dump = new List<byte>(System.Text.Encoding.ASCII.GetBytes(
                "CREATE TABLE `images` (\n  `id` bigint(20) NOT NULL,\n  `data` longblob,\n  PRIMARY KEY (`id`)\n);\nINSERT INTO `images` VALUES (1,'"));
            dump.AddRange(new byte[] { 0xFF, 0xD8 });   // not UTF-8
            dump.AddRange(System.Text.Encoding.ASCII.GetBytes("');\n"));
            File.WriteAllBytes(path, dump.ToArray());
            object data = null;
            // The callback gets each row's schema and values; index 1 is the data column.
            new SqlDumpReader(path, TimeZoneInfo.Utc).Read((schema, row) => data = row[1]);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, ((Blob)data).Get());
        }
    }
}
