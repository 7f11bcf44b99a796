using System;
using System.Collections.Generic;
using System.IO;
using Blob = CallersBane.Server.Store.Blob;

namespace CallersBane.Server.Store;

// A seed is a directory of ordinary files, so a world builder diffs it in git:
//
//   Seeds/<name>/database.sql                       the tables
//   Seeds/<name>/blobs/<table>/<id>.<ext>           a table's blob column, as a file
//
// A seed folder may have no blobs folder.  Then every blob is inline in
// database.sql.  No database.sql means no seed.
//
// Attaching a file touches only the blob column; every other value is still
// parsed from database.sql.  The file is handed over as a Blob reference and
// never read here.
//
// Extension is only there for a person to open.  Lookup is by the primary key,
// the file name without its extension.
public sealed class SeedFolder
{
    public const string DatabaseFile = "database.sql";
    public const string BlobsFolder = "blobs";

    // table, then primary key, then the path.  Built once, when the folder is
    // opened, by listing rather than opening the files.
    readonly Dictionary<string, Dictionary<string, string>> blobFiles =
        new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);

    public SeedFolder(string dir)
    {
        Dir = Path.GetFullPath(dir);
        if (!File.Exists(DatabasePath))
            throw new FileNotFoundException("not a seed folder (no database.sql)", DatabasePath);

        string blobs = Path.Combine(Dir, BlobsFolder);
        if (!Directory.Exists(blobs)) return;

        foreach (string tableDir in Directory.GetDirectories(blobs))
        {
            // Keys are matched ordinally, so "7" and "07" are different files.  Two files with the
            // same name but different extensions throw here.
            var byKey = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string file in Directory.GetFiles(tableDir))
                byKey.Add(Path.GetFileNameWithoutExtension(file), file);
            // The folder name is the table name, matched without regard to case.
            blobFiles[Path.GetFileName(tableDir)] = byKey;
        }
    }

    public string Dir { get; }
    public string DatabasePath => Path.Combine(Dir, DatabaseFile);

    public static bool IsSeedFolder(string path) =>
        !string.IsNullOrEmpty(path) && Directory.Exists(path) &&
        File.Exists(Path.Combine(path, DatabaseFile));

    // Called for every row, so the common case must stay a dictionary miss.
    public void AttachBlob(TableSchema schema, object[] row)
    {
        // A table with no blobs folder leaves its rows untouched, whatever their shape.
        if (!blobFiles.TryGetValue(schema.Name, out Dictionary<string, string> byKey)) return;

        if (schema.PrimaryKey.Length != 1)
            throw new FormatException("blob files for " + schema.Name +
                ", whose primary key is not one column");
        // The key is formatted with the invariant culture, so a numeric id reads as "42" and
        // matches the file 42.png on any machine.
        string key = Convert.ToString(row[schema.PrimaryKey[0]], System.Globalization.CultureInfo.InvariantCulture);
        if (!byKey.TryGetValue(key, out string path)) return;

        int col = BlobColumn(schema);
        // Missing means the INSERT had no value for the column, and null means an explicit NULL.
        // Either one may take a file, but an inline value may not.
        if (row[col] != null && !ReferenceEquals(row[col], SqlDumpReader.Missing))
            throw new FormatException(schema.Name + " " + key + " has its blob both in " +
                DatabaseFile + " and in " + path);

        long length = new FileInfo(path).Length;
        // Blob lengths are ints, so a file of 2 GiB or more cannot be referenced.
        if (length > int.MaxValue)
            throw new FormatException(path + " is too large for a blob");

        row[col] = new Blob(path, 0, (int)length, null);
        // The path is recorded so that CheckEveryBlobAttached can find files no row claimed.  It
        // only makes sense after every row has been read.
        attached.Add(path);
    }

    // A file whose name matches no row's primary key is content that would
    // silently never be served.  Say which one.
    public void CheckEveryBlobAttached()
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> entry in blobFiles)
            foreach (string path in entry.Value.Values)
                if (!attached.Contains(path))
                    throw new FormatException(path + ": no row of " + entry.Key +
                        " in " + DatabaseFile + " has that primary key");
    }

    static int BlobColumn(TableSchema schema)
    {
        // Exactly one blob column is allowed, because the file must go into an unambiguous place.
        int found = -1;
        foreach (ColumnSchema col in schema.Columns)
            if (col.Kind == ColumnKind.Blob)
            {
                if (found >= 0)
                    throw new FormatException("blob files for " + schema.Name +
                        ", which has more than one blob column");
                found = col.Ordinal;
            }
        if (found < 0)
            throw new FormatException("blob files for " + schema.Name + ", which has no blob column");
        return found;
    }
}
