/*
 * Writes each file of an update plan into a target directory and checks every result against its
 * manifest size and SHA-256. For each file it first tries to copy an existing whole source file.
 * If there is no source, or the copy fails its check, it rebuilds the file from chunks in order.
 * Each chunk comes from a byte range of a local file when that range verifies, otherwise from the
 * chunk cache, downloading it if absent.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace CallersBane.Client.Expansion.Updates
{
    public sealed class BuildAssembler
    {
        private readonly ChunkCache cache;
        private readonly ChunkDownloader downloader;
        private readonly IUpdateSystem system;

        public BuildAssembler(ChunkCache cache, ChunkDownloader downloader, IUpdateSystem system)
        {
            this.cache = cache;
            this.downloader = downloader;
            this.system = system;
        }

        /// <summary>
        /// Cancellation is checked between files and between chunks. A chunk-built file that fails
        /// verification throws, and the remaining files are not processed, while files already
        /// written stay in place.
        /// </summary>
        public void Assemble(UpdatePlan plan, string targetDir, System.Action<long> written,
            CancellationToken cancel)
        {
            foreach (PlannedFile planned in plan.Files)
            {
                cancel.ThrowIfCancellationRequested();
                string target = UpdatePlanner.Installed(targetDir, planned.File.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Because of short-circuiting, CopyWhole runs only when a whole source exists, and
                // a false result falls back to chunk assembly.
                if (planned.WholeSource == null || !CopyWhole(planned.WholeSource, target, planned.File))
                    WriteChunks(planned, target, cancel);
                if (planned.File.Executable)
                    system.SetMode(target, planned.File.Mode);
                // Progress reports the manifest size, not a count of bytes actually copied.
                written(planned.File.Size);
            }
        }

        /// <summary>
        /// Hashes while copying, so the source is read only once. An I/O or access error, or a
        /// mismatch, deletes the partial target and returns false instead of throwing.
        /// </summary>
        private static bool CopyWhole(string source, string target, ManifestFile file)
        {
            try
            {
                using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] buffer = new byte[1 << 20];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        sha.TransformBlock(buffer, 0, count, null, 0);
                        output.Write(buffer, 0, count);
                    }
                    // A zero-length final block completes the hash so sha.Hash can be read.
                    sha.TransformFinalBlock(buffer, 0, 0);
                    // Size and hash must both match, so a file of the right length with different
                    // content still falls back to chunks.
                    if (output.Length == file.Size && UpdateText.Hex(sha.Hash) == file.Sha256)
                        return true;
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            if (File.Exists(target))
                File.Delete(target);
            return false;
        }

        /// <summary>
        /// Chunks are written in Sources order. Each is verified on its own, and the whole-file
        /// check also catches wrong order or missing chunks.
        /// </summary>
        private void WriteChunks(PlannedFile file, string target, CancellationToken cancel)
        {
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            using (SHA256 sha = SHA256.Create())
            {
                foreach (ChunkSource source in file.Sources)
                {
                    cancel.ThrowIfCancellationRequested();
                    // ReadLocal yields null on any failure, which hands the chunk to the cache
                    // path.
                    byte[] bytes = ReadLocal(source) ?? ReadCached(source.Chunk, cancel);
                    sha.TransformBlock(bytes, 0, bytes.Length, null, 0);
                    output.Write(bytes, 0, bytes.Length);
                }
                sha.TransformFinalBlock(new byte[0], 0, 0);
                if (output.Length != file.File.Size || UpdateText.Hex(sha.Hash) != file.File.Sha256)
                    throw new InvalidDataException(file.File.Path + " does not match its hash once written");
            }
        }

        private static byte[] ReadLocal(ChunkSource source)
        {
            if (source.LocalPath == null)
                return null;
            try
            {
                // A local file too short for Offset plus Size gives a zero-byte read and null. For
                // example, a 4096-byte chunk at offset 8192 in a 10000-byte file reads 1808 bytes,
                // then 0.
                byte[] bytes = new byte[source.Chunk.Size];
                using (FileStream file = new FileStream(source.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    file.Seek(source.Offset, SeekOrigin.Begin);
                    int offset = 0;
                    while (offset < bytes.Length)
                    {
                        int count = file.Read(bytes, offset, bytes.Length - offset);
                        if (count <= 0)
                            return null;
                        offset += count;
                    }
                }
                return Matches(bytes, source.Chunk) ? bytes : null;
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        /// <summary>
        /// Makes two attempts: a cached copy that fails verification is deleted, so the second pass
        /// downloads it again. A second failure throws.
        /// </summary>
        private byte[] ReadCached(ManifestChunk chunk, CancellationToken cancel)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (!cache.Has(chunk))
                    downloader.Fetch(chunk, cancel);
                byte[] bytes = File.ReadAllBytes(cache.PathOf(chunk.Sha256));
                if (Matches(bytes, chunk))
                    return bytes;
                File.Delete(cache.PathOf(chunk.Sha256));
            }
            throw new InvalidDataException("chunk " + chunk.Sha256 + " does not match its hash");
        }

        private static bool Matches(byte[] bytes, ManifestChunk chunk)
        {
            using (SHA256 sha = SHA256.Create())
                return bytes.Length == chunk.Size && UpdateText.Hex(sha.ComputeHash(bytes)) == chunk.Sha256;
        }
    }
}
