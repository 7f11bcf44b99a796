using System;
using System.IO;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// Where a chunk of a new build is read from: an installed file at an offset, or, with no local
    /// path, the cache (downloading it first where it is not there).
    /// </summary>
    public sealed class ChunkSource
    {
        public ChunkSource(ManifestChunk chunk, string localPath, long offset)
        {
            Chunk = chunk;
            LocalPath = localPath;
            Offset = offset;
        }

        public ManifestChunk Chunk { get; }
        /// <summary>The installed file holding the chunk, or null.</summary>
        public string LocalPath { get; }
        public long Offset { get; }
    }

    /// <summary>
    /// Downloaded chunks, as they are once unpacked, one file per chunk named by its SHA-256. A
    /// download is written to <c>&lt;sha256&gt;.part</c> and renamed once whole, so only parts can be
    /// left half written.
    /// </summary>
    public sealed class ChunkCache
    {
        public const string PartSuffix = ".part";

        public ChunkCache(string dir)
        {
            Dir = dir;
        }

        public string Dir { get; }

        public string PathOf(string sha256)
        {
            return Path.Combine(Dir, UpdateText.Sha256(sha256));
        }

        /// <summary>Whether the chunk is cached at its size; its hash is checked where it is read.</summary>
        public bool Has(ManifestChunk chunk)
        {
            FileInfo file = new FileInfo(PathOf(chunk.Sha256));
            return file.Exists && file.Length == chunk.Size;
        }

        /// <summary>Removes the parts that an interrupted run left.</summary>
        public void SweepParts()
        {
            if (!Directory.Exists(Dir))
                return;
            foreach (string part in Directory.GetFiles(Dir, "*" + PartSuffix))
            {
                try { File.Delete(part); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
        }
    }
}
