/*
 * Exports competitive games from a config's store without touching the live files. Run has
 * CopyStoreFiles copy the on-disk snapshot and journal into a temp directory, points the database
 * options at that copy, opens it with the content overlay applied, and writes the export text to
 * the output path. An in-memory store is opened directly with no copy. The temp directory is
 * deleted in the outer finally whether the export succeeds or throws.
 */
using System;
using System.IO;
using CallersBane.Server.Balance;
using platform.model.entity;

namespace CallersBane.Server.Host
{
    /// <summary>
    /// "export.competitive" [= output path]: writes the competitive games recorded in a config's
    /// store (<see cref="CompetitiveExport"/>) to a file.
    /// </summary>
    /// <remarks>
    /// The store's snapshot and journal are copied to a temp directory first, so the running
    /// game keeps its files while the export reads the copy.
    /// </remarks>
    public static class CompetitiveExportCommand
    {
        public const string Key = "export.competitive";

        const int CopyAttempts = 5;

        /// <returns>0.</returns>
        public static int Run(ServerConfig config, string outPath)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            var options = config.DatabaseOptions();
            string copy = null;
            try
            {
                if (!options.InMemory)
                {
                    // The live DataDir is swapped for the temp copy, and the copy path is kept so
                    // that only the temp directory is deleted afterwards.
                    copy = CopyStoreFiles(options.DataDir);
                    options.DataDir = copy;
                }
                string result;
                using (var db = CallersBane.Server.Store.Database.Open(options))
                {
                    ContentOverlayStore.Apply(db, ContentOverlayStore.Directory(config));
                    javax.persistence.Persistence.Use(db);
                    // The entity manager is closed in the finally, so a failed export still
                    // releases it before the database is disposed.
                    try { result = CompetitiveExport.Export(java.lang.JavaSystem.CurrentTimeMillis()).ToString(); }
                    finally { Dao.SafeSilentCloseEntityManager(); }
                }
                string dir = Path.GetDirectoryName(Path.GetFullPath(outPath));
                // GetDirectoryName gives null or an empty string for a root path, so creating the
                // directory is skipped then.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(outPath, result + "\n");
                Console.Error.WriteLine("competitive games written to " + Path.GetFullPath(outPath));
                return 0;
            }
            finally { if (copy != null) Directory.Delete(copy, true); }
        }

        /// <summary>Copies the store's snapshot and journal to a new temp directory, repeating the
        /// copy while the snapshot changes under it.</summary>
        /// <returns>The temp directory.</returns>
        public static string CopyStoreFiles(string dataDir)
        {
            string snapshot = Path.Combine(dataDir, "store.snapshot");
            if (!File.Exists(snapshot))
                throw new FileNotFoundException("No store in " + Path.GetFullPath(dataDir), snapshot);
            string journal = Path.Combine(dataDir, "store.journal");
            string temp = Path.Combine(Path.GetTempPath(), "callersbane-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            for (int attempt = 1; ; attempt++)
            {
                var before = File.GetLastWriteTimeUtc(snapshot);
                CopyShared(snapshot, Path.Combine(temp, "store.snapshot"));
                string temped = Path.Combine(temp, "store.journal");
                // If the journal has vanished since an earlier attempt, its stale copy is removed
                // so the temp pair matches the live files.
                if (File.Exists(journal)) CopyShared(journal, temped);
                else if (File.Exists(temped)) File.Delete(temped);
                // An unchanged snapshot write time means no checkpoint rewrote it mid-copy.
                // Otherwise the copy is retried, and on the fifth changed attempt the temp
                // directory is removed and an IOException is thrown.
                if (File.GetLastWriteTimeUtc(snapshot) == before) return temp;
                if (attempt == CopyAttempts)
                {
                    Directory.Delete(temp, true);
                    throw new IOException("The store checkpointed during every copy: " + Path.GetFullPath(dataDir));
                }
            }
        }

        static void CopyShared(string from, string to)
        {
            // Sharing read, write and delete lets the running server keep writing or replacing the
            // file while it is copied.
            using (var src = new FileStream(from, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var dest = new FileStream(to, FileMode.Create, FileAccess.Write, FileShare.None))
                src.CopyTo(dest);
        }
    }
}
