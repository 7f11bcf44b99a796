using System;
using System.IO;

namespace CallersBane.Server.Host
{
    /// <summary>
    /// A per-content generic-cost table (CallersBane.Gameplay CostTable):
    /// <code>{ContentDir}/generic-costs.csv</code> -> battle GameplayCards. No file means the
    /// stock costs.
    /// </summary>
    public static class ContentCostTable
    {
        /// <returns>The table's path, or null when the content has no table.</returns>
        public static string TablePath(string contentDir)
        {
            if (string.IsNullOrEmpty(contentDir)) return null;
            string path = Path.Combine(contentDir, "generic-costs.csv");
            return File.Exists(path) ? path : null;
        }

        /// <returns>The table now in effect, or null when there is no file.</returns>
        public static CallersBane.Gameplay.CostTable Apply(string contentDir)
        {
            string path = TablePath(contentDir);
            // A null table is passed on too, which puts back the stock costs when a content has no
            // file.
            var table = path == null ? null : CallersBane.Gameplay.CostTable.Parse(File.ReadAllText(path));
            try { battle.setup.GameplayCards.UseCostTable(table); }
            finally
            {
                // The entity manager is closed even when installing the table throws.
                platform.model.entity.Dao.CloseEntityManager();
            }
            if (table != null)
                Console.Error.WriteLine("[generic costs] " + table.Entries.Count + " card cost(s) from " + Path.GetFullPath(path));
            return table;
        }
    }
}
