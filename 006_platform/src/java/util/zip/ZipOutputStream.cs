using System;
using System.IO;
using System.IO.Compression;

namespace java.util.zip
{
    /// <summary>
    /// Writes a zip archive entry by entry, over System.IO.Compression: PutNextEntry starts an
    /// entry, Write adds its bytes, CloseEntry ends it, and Close writes the directory.
    /// </summary>
    public class ZipOutputStream : IDisposable
    {
        private readonly Stream target;
        private readonly ZipArchive archive;
        private Stream current;

        public ZipOutputStream(Stream target)
        {
            this.target = target ?? throw new java.lang.NullPointerException();
            archive = new ZipArchive(target, ZipArchiveMode.Create, true);
        }

        public void PutNextEntry(ZipEntry e)
        {
            CloseEntry();
            ZipArchiveEntry entry = archive.CreateEntry(e.GetName(),
                e.GetMethod() == ZipEntry.STORED ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            long time = e.GetTime();
            if (time != -1) entry.LastWriteTime = DateTimeOffset.FromUnixTimeMilliseconds(time);
            current = entry.Open();
        }

        public void Write(byte[] b) => Write(b, 0, b.Length);

        public void Write(byte[] b, int off, int len)
        {
            if (current == null) throw new ZipException("no current ZIP entry");
            current.Write(b, off, len);
        }

        public void CloseEntry()
        {
            current?.Dispose();
            current = null;
        }

        public void Flush()
        {
            current?.Flush();
            target.Flush();
        }

        /// <summary>Finishes the archive and closes the underlying stream.</summary>
        public void Close()
        {
            CloseEntry();
            archive.Dispose();
            target.Dispose();
        }

        public void Dispose() => Close();
    }
}
