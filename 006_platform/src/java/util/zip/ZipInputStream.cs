using System;
using System.IO;
using System.IO.Compression;

namespace java.util.zip
{
    /// <summary>
    /// Reads the entries of a zip archive one after another, over System.IO.Compression: each
    /// GetNextEntry opens the next entry, and Read returns its bytes until -1.
    /// </summary>
    public class ZipInputStream : IDisposable
    {
        private readonly Stream source;
        private ZipArchive archive;
        private int next;
        private Stream current;

        public ZipInputStream(Stream source)
        {
            this.source = source ?? throw new java.lang.NullPointerException();
        }

        /// <summary>The next entry, positioned at its start; null after the last one.</summary>
        public ZipEntry GetNextEntry()
        {
            CloseEntry();
            try
            {
                archive ??= new ZipArchive(source, ZipArchiveMode.Read, true);
            }
            catch (InvalidDataException e)
            {
                throw new ZipException(e.Message);
            }
            if (next >= archive.Entries.Count) return null;
            ZipArchiveEntry entry = archive.Entries[next++];
            ZipEntry result = new ZipEntry(entry.FullName);
            result.SetSize(entry.Length);
            result.SetCompressedSize(entry.CompressedLength);
            result.SetCrc(entry.Crc32);
            result.SetTime(entry.LastWriteTime.ToUnixTimeMilliseconds());
            current = entry.Open();
            return result;
        }

        /// <summary>Up to len bytes of the current entry; -1 at its end or with no entry open.</summary>
        public int Read(byte[] b, int off, int len)
        {
            if (current == null) return -1;
            if (len == 0) return 0;
            int n = current.Read(b, off, len);
            return n == 0 ? -1 : n;
        }

        public int Read(byte[] b) => Read(b, 0, b.Length);

        public void CloseEntry()
        {
            current?.Dispose();
            current = null;
        }

        /// <summary>Mark and reset are not supported, as for Java's zip stream.</summary>
        public bool MarkSupported() => false;

        public void Reset() => throw new IOException("mark/reset not supported");

        public void Close()
        {
            CloseEntry();
            archive?.Dispose();
            source.Dispose();
        }

        public void Dispose() => Close();
    }
}
