using System.Collections.Generic;
using System.Threading;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>Fetches a URL for the updater, reading at most maxBytes.</summary>
    public interface IUpdateHttp
    {
        /// <summary>
        /// Reads at most maxBytes, so the caller caps how much a reply can fill memory.
        /// </summary>
        byte[] Get(string url, int maxBytes);
    }

    /// <summary>Process services the updater needs.</summary>
    public interface IUpdateSystem
    {
        /// <summary>
        /// The process ID paired with its start ticks can tell two processes that share a reused ID
        /// apart.
        /// </summary>
        int ProcessId { get; }

        /// <summary>
        /// Start time of this process in ticks, compared against ProcessId to catch reuse.
        /// </summary>
        long ProcessStartTicks { get; }

        /// <summary>Run a program detached: a separate process that outlives ours.</summary>
        void StartDetached(string fileName, string arguments, IDictionary<string, string> environment);

        /// <summary>chmod on a POSIX path.</summary>
        void SetMode(string path, int mode);

        /// <summary>Free bytes on the volume holding path.</summary>
        long FreeBytes(string path);

        /// <summary>The filesystem or drive that holds path.</summary>
        string VolumeOf(string path);
        /// <summary>
        /// Sleep for milliseconds, waking early once cancel is signalled.
        /// </summary>
        void Sleep(int milliseconds, CancellationToken cancel);
    }
}
