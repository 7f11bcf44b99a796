using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// Fetches chunks from an update location into the cache. A chunk is published at
    /// <c>chunks/&lt;sha256&gt;</c>: as it is where its stored size is its size, gzipped otherwise.
    /// Each one is unpacked and checked against its size and SHA-256 before it is cached.
    /// </summary>
    public sealed class ChunkDownloader
    {
        private readonly IUpdateHttp http;
        private readonly IUpdateSystem system;
        private readonly ChunkCache cache;
        private readonly string baseUrl;
        private readonly int parallel;
        private readonly int tries;

        /// <param name="parallel">How many chunks download at once.</param>
        /// <param name="tries">How often a chunk is asked for before a network failure stops the update.</param>
        public ChunkDownloader(IUpdateHttp http, IUpdateSystem system, ChunkCache cache, string baseUrl, int parallel, int tries)
        {
            this.http = http;
            this.system = system;
            this.cache = cache;
            this.baseUrl = baseUrl;
            this.parallel = Math.Max(1, parallel);
            this.tries = Math.Max(1, tries);
        }

        public static string Key(string sha256)
        {
            return "chunks/" + UpdateText.Sha256(sha256);
        }

        /// <summary>Every chunk, several at once, each one's stored size reported once it is cached; the first failure stops the rest.</summary>
        public void Download(IReadOnlyList<ManifestChunk> chunks, Action<long> downloaded, CancellationToken cancel)
        {
            int next = -1;
            Exception failed = null;
            using (CancellationTokenSource stop = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                List<Thread> workers = new List<Thread>();
                for (int i = 0; i < Math.Min(parallel, chunks.Count); i++)
                {
                    Thread worker = new Thread(() =>
                    {
                        try
                        {
                            for (int at; (at = Interlocked.Increment(ref next)) < chunks.Count;)
                            {
                                Fetch(chunks[at], stop.Token);
                                downloaded(chunks[at].StoredSize);
                            }
                        }
                        catch (Exception e)
                        {
                            Interlocked.CompareExchange(ref failed, e, null);
                            stop.Cancel();
                        }
                    }) { IsBackground = true, Name = "ChunkDownloader" };
                    workers.Add(worker);
                    worker.Start();
                }
                foreach (Thread worker in workers)
                    worker.Join();
            }
            cancel.ThrowIfCancellationRequested();
            if (failed != null)
                ExceptionDispatchInfo.Capture(failed).Throw();
        }

        /// <summary>One chunk into the cache. A network failure is tried again, a chunk that does not match is not.</summary>
        public void Fetch(ManifestChunk chunk, CancellationToken cancel)
        {
            for (int attempt = 1; ; attempt++)
            {
                cancel.ThrowIfCancellationRequested();
                if (cache.Has(chunk))
                    return;
                try
                {
                    byte[] stored = http.Get(baseUrl + "/" + Key(chunk.Sha256), (int)Math.Min(chunk.StoredSize, int.MaxValue));
                    if (stored == null)
                        throw new IOException("the update has no chunk " + chunk.Sha256);
                    Store(chunk, Unpack(chunk, stored));
                    return;
                }
                catch (IOException) when (attempt < tries)
                {
                    system.Sleep(1000 * attempt, cancel);
                }
            }
        }

        private static byte[] Unpack(ManifestChunk chunk, byte[] stored)
        {
            if (stored.Length != chunk.StoredSize)
                throw new InvalidDataException("chunk " + chunk.Sha256 + " is " + stored.Length + " bytes, not " + chunk.StoredSize);
            byte[] bytes = stored;
            if (chunk.StoredSize != chunk.Size)
            {
                // Unpacked up to one byte past the size, so a chunk that grows beyond it is caught
                // without unpacking it all.
                bytes = new byte[chunk.Size + 1];
                int length = 0;
                using (GZipStream gzip = new GZipStream(new MemoryStream(stored), CompressionMode.Decompress))
                {
                    int count;
                    while (length < bytes.Length && (count = gzip.Read(bytes, length, bytes.Length - length)) > 0)
                        length += count;
                }
                Array.Resize(ref bytes, length);
            }
            using (SHA256 sha = SHA256.Create())
                if (bytes.Length != chunk.Size || UpdateText.Hex(sha.ComputeHash(bytes)) != chunk.Sha256)
                    throw new InvalidDataException("chunk " + chunk.Sha256 + " does not match its hash");
            return bytes;
        }

        private void Store(ManifestChunk chunk, byte[] bytes)
        {
            Directory.CreateDirectory(cache.Dir);
            string target = cache.PathOf(chunk.Sha256);
            // A part per thread, so two downloads of one chunk never write one file.
            string part = target + "." + Environment.CurrentManagedThreadId + ChunkCache.PartSuffix;
            File.WriteAllBytes(part, bytes);
            File.Move(part, target, true);
        }
    }
}
