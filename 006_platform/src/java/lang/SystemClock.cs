using System;
using System.Threading;

namespace java.lang {

/// <summary>
/// The clock that <see cref="JavaSystem.CurrentTimeMillis"/> and <see cref="JavaSystem.NanoTime"/> report time through.
/// Tests swap it via <see cref="JavaSystem.Clock"/>, e.g. for a <see cref="FixedClock"/>.
/// </summary>
public interface IClock {
    /// <summary>Milliseconds since the Unix epoch</summary>
    long CurrentTimeMillis();

    /// <summary>A monotonic nanosecond counter, for durations</summary>
    long NanoTime();
}

/// <summary>
/// The real clock: UTC wall time for milliseconds and the high-resolution stopwatch for nanoseconds.
/// </summary>
public sealed class SystemClock : IClock {
    public static readonly SystemClock Instance = new SystemClock();

    //the Unix epoch in DateTime ticks
    private static readonly long Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

    //System.currentTimeMillis
    public long CurrentTimeMillis() => (DateTime.UtcNow.Ticks - Epoch) / TimeSpan.TicksPerMillisecond;

    //System.nanoTime: the stopwatch timestamp scaled to nanoseconds
    public long NanoTime() {
        // Done in double to avoid overflowing timestamp*1e9; precision then falls off for very
        // large timestamps.
        return (long)(System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000.0 / System.Diagnostics.Stopwatch.Frequency));
    }
}

/// <summary>
/// Test-controllable clock: set or advance the time at will; nanoseconds follow the milliseconds.
/// </summary>
public sealed class FixedClock : IClock {
    private long millis;

    public FixedClock(long millis) {
        this.millis = millis;
    }

    public long CurrentTimeMillis() => Interlocked.Read(ref millis);

    /// <summary>
    /// Nanoseconds are milliseconds*1e6, so durations only step in whole milliseconds.
    /// </summary>
    public long NanoTime() => Interlocked.Read(ref millis) * 1000000L;

    public void Set(long value) => Interlocked.Exchange(ref millis, value);

    /// <summary>
    /// Negative deltas move time backwards; nothing keeps NanoTime monotonic here.
    /// </summary>
    public void Advance(long delta) => Interlocked.Add(ref millis, delta);
}
}
