using System;
using System.IO;

namespace CallersBane.Server.Store;

// The commit log: a binary record per commit, replayed over the snapshot at
// start.  It makes a commit durable in one write, so the snapshot need not be
// rewritten for every one.
//
// Each record is length-prefixed and checksummed, and replay stops at the first
// record that does not check out - which finds a crash mid-append without
// having to know that one happened.
sealed class Journal : IDisposable
{
    public const byte Upsert = 1;
    public const byte Delete = 2;

    readonly string path;
    readonly bool fsync;
    readonly Func<string, FileMode, Stream> open;
    Stream stream;
    bool broken;

    public Journal(string path, bool fsync, Func<string, FileMode, Stream> open = null)
    {
        this.path = path;
        this.fsync = fsync;
        this.open = open ?? ((p, mode) =>
            new FileStream(p, mode, FileAccess.Write, FileShare.Read, 1));
        // Opening in append mode keeps the records that replay left in place.
        stream = this.open(path, FileMode.Append);
    }

    void Flush(bool toDisk)
    {
        if (stream is FileStream fs) fs.Flush(toDisk);
        else stream.Flush();
    }

    public long Length => stream.Length;

    public void Append(long seq, System.Collections.Generic.IReadOnlyList<RowChange> ops)
    {
        if (broken)
            throw new IOException("The journal could not be cut back after a failed write; restart the server");
        var body = new MemoryStream();
        using (var w = new BinaryWriter(body, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            w.Write(seq);
            w.Write(ops.Count);
            foreach (RowChange c in ops)
            {
                w.Write(c.IsDelete ? Delete : Upsert);
                w.Write(c.Table.Name);
                object[] row = c.Row ?? c.Key.Parts;
                w.Write(row.Length);
                foreach (object v in row) StoreFiles.WriteValue(w, v);
            }
        }
        byte[] payload = body.ToArray();
        var frame = new byte[payload.Length + 8];
        // The frame is a 4-byte length, then the payload, then a 4-byte CRC, in host byte order as
        // read back by BinaryReader.  A 20-byte payload makes a 28-byte frame.
        BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
        payload.CopyTo(frame, 4);
        BitConverter.GetBytes(StoreFiles.Crc(payload)).CopyTo(frame, payload.Length + 4);

        // If the write throws partway, the tail is indistinguishable from a
        // crash mid-append - which replay handles.  Cut back to where it began
        // so the next commit cannot land behind a hole.
        long good = stream.Length;
        try
        {
            stream.Write(frame, 0, frame.Length);
            Flush(fsync);
        }
        catch (IOException)
        {
            // If the cut-back itself fails, Append refuses all further writes until Truncate runs.
            try { stream.SetLength(good); Flush(fsync); }
            catch (IOException) { broken = true; }
            throw;
        }
    }

    // Empty the log once a snapshot subsumes it.  The stream is reopened rather
    // than just truncated, because truncating under an append-mode stream
    // leaves its next write past the new end on some platforms.
    public void Truncate()
    {
        stream.Dispose();
        // FileMode.Create empties the file.  The reopened stream keeps the same open delegate as
        // before.
        stream = open(path, FileMode.Create);
        Flush(true);
        // A fresh empty file has no hole, so the broken state is cleared.
        broken = false;
    }

    public void Dispose() => stream.Dispose();
}
