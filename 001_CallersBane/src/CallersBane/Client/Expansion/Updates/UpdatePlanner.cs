using System;
using System.Collections.Generic;
using System.IO;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// What an update needs: every new file's sources, and the chunks that must come from the network
    /// (once per chunk SHA, however many files share it). This is only the arithmetic.
    /// </summary>
    public sealed class UpdatePlan
    {
        /// <summary>
        /// The totals are summed once here; both lists are copied, so the totals stay true for the
        /// plan's lifetime.
        /// </summary>
        public UpdatePlan(IList<PlannedFile> files, IList<ManifestChunk> downloads)
        {
            Files = new List<PlannedFile>(files).AsReadOnly();
            Downloads = new List<ManifestChunk>(downloads).AsReadOnly();
            foreach (PlannedFile file in Files)
                BuildBytes += file.File.Size;
            foreach (ManifestChunk chunk in Downloads)
            {
                // StoredSize is what crosses the network and Size is what lands on disk, so each
                // total sums its own field.
                DownloadBytes += chunk.StoredSize;
                DownloadRawBytes += chunk.Size;
            }
        }

        public IReadOnlyList<PlannedFile> Files { get; }
        public IReadOnlyList<ManifestChunk> Downloads { get; }
        /// <summary>The size of the install once the new build is in place.</summary>
        public long BuildBytes { get; }
        /// <summary>What the network must deliver: compressed sizes.</summary>
        public long DownloadBytes { get; }
        /// <summary>The same missing chunks' decompressed sizes.</summary>
        public long DownloadRawBytes { get; }
    }

    /// <summary>
    /// Decides where each byte of the new build comes from, from the two manifests, the install and
    /// the cache.
    ///
    /// A file is taken as installed when its size matches the new manifest and its SHA-256 equals the
    /// own build's record of the same path (or, with no own manifest, on size alone). Each chunk comes
    /// from an installed file of the own build whose size still matches, if one holds it; everything
    /// else that is neither installed nor cached is downloaded, once per chunk SHA.
    /// </summary>
    public static class UpdatePlanner
    {
        public static UpdatePlan Plan(BuildManifest next, BuildManifest own, string installRoot, ChunkCache cache)
        {
            Dictionary<string, ManifestFile> ownFiles = new Dictionary<string, ManifestFile>(StringComparer.Ordinal);
            Dictionary<string, ChunkSource> ownChunks = new Dictionary<string, ChunkSource>(StringComparer.Ordinal);
            // With no own manifest nothing can be reused, and every chunk has to come from the
            // cache or the network.
            if (own != null)
            {
                foreach (ManifestFile file in own.Files)
                {
                    ownFiles[file.Path] = file;
                    string path = Installed(installRoot, file.Path);
                    // A file whose size differs from the own manifest is not trusted as a chunk
                    // source, since its offsets may no longer line up.
                    if (SizeOf(path) != file.Size)
                        continue;
                    // Offsets are positions in the installed file, following the own manifest's chunks.
                    long offset = 0;
                    foreach (ManifestChunk chunk in file.Chunks)
                    {
                        // The first installed copy of a chunk wins; later files holding the same
                        // SHA add nothing.
                        if (!ownChunks.ContainsKey(chunk.Sha256))
                            ownChunks[chunk.Sha256] = new ChunkSource(chunk, path, offset);
                        // Advances even past a duplicate chunk so later offsets stay right; for
                        // example, chunks of 4 and 6 bytes put the third one at offset 10.
                        offset += chunk.Size;
                    }
                }
            }

            List<PlannedFile> files = new List<PlannedFile>();
            List<ManifestChunk> downloads = new List<ManifestChunk>();
            HashSet<string> downloaded = new HashSet<string>(StringComparer.Ordinal);
            foreach (ManifestFile file in next.Files)
            {
                string inPlace = Installed(installRoot, file.Path);
                ManifestFile was;
                bool unchanged = ownFiles.TryGetValue(file.Path, out was);
                // A same-sized file counts as installed only when the own build recorded the same
                // SHA for its path; with no own manifest, size alone decides, and a path the own
                // manifest lacks never counts.
                bool installed = SizeOf(inPlace) == file.Size && (unchanged ? was.Sha256 == file.Sha256 : own == null);
                List<ChunkSource> sources = new List<ChunkSource>();
                foreach (ManifestChunk chunk in file.Chunks)
                {
                    ChunkSource source;
                    if (ownChunks.TryGetValue(chunk.Sha256, out source))
                        sources.Add(source);
                    else
                    {
                        // A null path marks a chunk that has to come from the cache or a download.
                        sources.Add(new ChunkSource(chunk, null, 0));
                        // An installed file needs no download, and the HashSet makes a chunk
                        // shared by several files download once.
                        if (!installed && !cache.Has(chunk) && downloaded.Add(chunk.Sha256))
                            downloads.Add(chunk);
                    }
                }
                // Installed files keep their place on disk; every other file is assembled from its
                // sources.
                files.Add(new PlannedFile(file, installed ? inPlace : null, sources));
            }
            return new UpdatePlan(files, downloads);
        }

        public static string Installed(string root, string path)
        {
            // Manifest paths use '/', which is turned into the platform separator here.
            return Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        private static long SizeOf(string path)
        {
            FileInfo info = new FileInfo(path);
            // -1 marks a missing file; no manifest size can equal it.
            return info.Exists ? info.Length : -1;
        }
    }
}
