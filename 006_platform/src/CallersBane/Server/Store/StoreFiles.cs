using System;
using System.IO;
using java.util.zip;

namespace CallersBane.Server.Store;

// The two files the store is made of.
//
//   store.snapshot   CBSTORE1, then the writer's timezone name, then per table
//                    its DDL, next AUTO_INCREMENT, row count and rows.  A value is
//                    a one-byte tag and then the value: long, float, double,
//                    string as written, bytes, or a blob reference.
//
//   store.journal    one commit per record, framed so a record cut short by a
//                    crash is discarded rather than believed.
//
// A lazy blob is written as a reference to where its bytes are found, any
// other blob as its bytes.
static class StoreFiles
{
    public const string SnapshotFile = "store.snapshot";
    public const string JournalFile = "store.journal";
    // Blobs written out while a seed is built.  Relative to the seed folder, so
    // the folder can be moved.
    public const string SeedBlobFile = "store.blobs";

    const string Magic = "CBSTORE1";

    const byte TNull = 0;
    const byte TLong = 1;
    const byte TFloat = 2;
    const byte TDouble = 3;
    const byte TString = 4;
    const byte TBytes = 5;
    const byte TBlobRef = 6;
    /// <summary>
    /// Both reference tags store the path, the offset and the hex length.  Only TBlobFile resolves
    /// its path against the directory passed to ReadValue.
    /// </summary>
    const byte TBlobFile = 7;   // a reference into a directory given at read time

    public static void WriteValue(BinaryWriter w, object v)
    {
        switch (v)
        {
            case null: w.Write(TNull); break;
            case long l: w.Write(TLong); w.Write(l); break;
            case float f: w.Write(TFloat); w.Write(f); break;
            case double d: w.Write(TDouble); w.Write(d); break;
            case string s: w.Write(TString); w.Write(s); break;
            // The Raw case has to come before the plain IsLazy case, because both match a lazy
            // blob.
            case Blob b when b.IsLazy && b.Raw:
                w.Write(TBlobFile); w.Write(b.SourcePath); w.Write(b.Offset); w.Write(b.HexLength);
                break;
            case Blob b when b.IsLazy:
                w.Write(TBlobRef); w.Write(b.SourcePath); w.Write(b.Offset); w.Write(b.HexLength);
                break;
            case Blob b:
            {
                byte[] bytes = b.Get();
                w.Write(TBytes); w.Write(bytes.Length); w.Write(bytes);
                break;
            }
            // An int, a decimal or a DateTime reaching this point throws.  Values must already be
            // in one of the persisted types.
            default: throw new StoreException("Can't persist a " + v.GetType());
        }
    }

    public static object ReadValue(BinaryReader r, string blobDir = null)
    {
        switch (r.ReadByte())
        {
            case TNull: return null;
            case TLong: return r.ReadInt64();
            case TFloat: return r.ReadSingle();
            case TDouble: return r.ReadDouble();
            case TString: return r.ReadString();
            // The length prefix is read first, then exactly that many bytes.
            case TBytes: return new Blob(r.ReadBytes(r.ReadInt32()));
            case TBlobRef: return new Blob(r.ReadString(), r.ReadInt64(), r.ReadInt32());
            case TBlobFile: return new Blob(r.ReadString(), r.ReadInt64(), r.ReadInt32(), blobDir);
            case var tag: throw new StoreException("Corrupt value tag " + tag);
        }
    }

    public static void WriteSnapshot(Database db, string path)
    {
        WriteSnapshot(db, path, null);
    }

    // A seed: the rows, with every blob's bytes set aside into one file and its
    // place in the snapshot recorded instead.
    //
    // The blobs file is written into a temporary name and moved into place once
    // it is complete.
    public static void WriteSeed(Database db, string dir)
    {
        Directory.CreateDirectory(dir);
        string blobsName = Path.Combine(dir, SeedBlobFile);
        using (var blobs = new FileStream(blobsName + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None, 65536))
        {
            WriteSnapshot(db, Path.Combine(dir, SnapshotFile), b =>
            {
                byte[] bytes = b.Get();
                // The offset is taken before the write, so it marks where this blob's bytes begin
                // in store.blobs.
                var lazy = new Blob(SeedBlobFile, blobs.Position, bytes.Length, dir);
                blobs.Write(bytes, 0, bytes.Length);
                return lazy;
            });
            // The blob bytes are forced to disk before the rename, so the new name never refers to
            // a partial file.
            blobs.Flush(true);
        }
        // File.Move will not overwrite, so any old blobs file is removed first.  Between these two
        // lines no blobs file exists.
        if (File.Exists(blobsName)) File.Delete(blobsName);
        File.Move(blobsName + ".tmp", blobsName);
    }

    // seedBlob rewrites a blob value as it is written out; null writes it in full.
    static void WriteSnapshot(Database db, string path, Func<Blob, Blob> seedBlob)
    {
        string tmp = path + ".tmp";
        using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
        using (var w = new BinaryWriter(fs, System.Text.Encoding.UTF8))
        {
            w.Write(Magic);
            // This is written for inspection only.  ReadSnapshot ignores it and parses with
            // db.Zone.
            w.Write(db.Zone.Id);
            w.Write(db.Tables.Count);
            foreach (Table t in db.Tables)
            {
                w.Write(t.Schema.Ddl);
                w.Write(t.NextAutoIncrement);
                // The count is written from the same list that is iterated, so the header and the
                // rows always agree.
                var rows = t.SnapshotRows();
                w.Write(rows.Count);
                foreach (object[] row in rows)
                    foreach (object v in row)
                        WriteValue(w, seedBlob != null && v is Blob b ? seedBlob(b) : v);
            }
            w.Flush();
            // Flushing to disk before the swap means a crash leaves either the old snapshot or the
            // complete new one.
            fs.Flush(true);
        }
        // File.Replace needs the destination to exist.
        if (File.Exists(path)) File.Replace(tmp, path, null);
        else File.Move(tmp, path);
    }

    public static void ReadSnapshot(Database db, string path)
    {
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536);
        using var r = new BinaryReader(fs, System.Text.Encoding.UTF8);

        if (r.ReadString() != Magic)
            throw new StoreException(path + " is not a store snapshot");
        // Reading uses db.Zone, not the zone recorded here.
        r.ReadString();   // the writer's timezone

        int tables = r.ReadInt32();
        for (int t = 0; t < tables; t++)
        {
            TableSchema schema = DdlParser.Parse(r.ReadString(), db.Zone);
            Table table = db.GetOrAddTable(schema);
            long next = r.ReadInt64();
            int count = r.ReadInt32();
            int cols = schema.Columns.Count;
            for (int i = 0; i < count; i++)
            {
                var row = new object[cols];
                for (int c = 0; c < cols; c++) row[c] = ReadValue(r, db.BlobDir);
                table.PutCommitted(row);
            }
            // The counter is set after the rows are put, so the stored value wins over anything
            // PutCommitted may have changed.
            table.SetNextAutoIncrement(next);
        }
    }

    // CRC-32, as java.util.zip computes it.
    internal static uint Crc(byte[] payload)
    {
        var crc = new CRC32();
        crc.Update(payload);
        return (uint)crc.GetValue();
    }

    // --- replay ---

    // Applies every complete record, and returns how many there were.  A partial
    // tail - a crash mid-append - is cut off rather than believed.
    public static int Replay(Database db, string path)
    {
        if (!File.Exists(path)) return 0;
        int applied = 0;
        long goodEnd = 0;
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var r = new BinaryReader(fs))
        {
            while (fs.Position < fs.Length)
            {
                long start = fs.Position;
                // Under 8 bytes cannot even hold a length and a CRC, so it is a torn tail.
                if (fs.Length - start < 8) break;
                int len = r.ReadInt32();
                // A length of zero or less can only be garbage, since a record body always holds
                // at least a sequence number and a count.
                if (len <= 0) break;
                // The check is done in long arithmetic, so a huge corrupt length cannot overflow
                // before it is checked.
                if (fs.Length - fs.Position < len + 4L) break;
                byte[] body = r.ReadBytes(len);
                uint crc = r.ReadUInt32();
                // A failed checksum ends replay.  Records after a bad one are never applied, even
                // if they are intact.
                if (Crc(body) != crc) break;

                ApplyRecord(db, body);
                applied++;
                goodEnd = fs.Position;
            }
        }
        if (goodEnd < new FileInfo(path).Length)
        {
            Database.Log("journal: cutting an incomplete tail at byte " + goodEnd);
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Write);
            // Truncating here lets new appends follow directly after the last good record.
            // Without it they would land behind the garbage and never be replayed.
            fs.SetLength(goodEnd);
        }
        return applied;
    }

    static void ApplyRecord(Database db, byte[] payload)
    {
        using var r = new BinaryReader(new MemoryStream(payload), System.Text.Encoding.UTF8);
        r.ReadInt64();   // the sequence, kept for inspection
        int n = r.ReadInt32();
        for (int i = 0; i < n; i++)
        {
            byte kind = r.ReadByte();
            Table table = db.Table(r.ReadString());
            int cols = r.ReadInt32();
            var row = new object[cols];
            for (int c = 0; c < cols; c++) row[c] = ReadValue(r, db.BlobDir);
            // A delete record carries only the key parts, so RowKey is built from that shorter
            // array.
            if (kind == Journal.Upsert) table.PutCommitted(row);
            else table.DeleteCommitted(new RowKey(row));
        }
    }
}
