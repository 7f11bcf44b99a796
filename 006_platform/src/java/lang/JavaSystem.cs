using System;
using System.Collections.Concurrent;

namespace java.lang {

/// <summary>
/// java.lang.System over a swappable clock and a dictionary of system properties.
/// </summary>
public static class JavaSystem {
    private static IClock _clock = SystemClock.Instance;

    /// <summary>The clock all time reads go through - swap for tests; null restores the system clock.</summary>
    public static IClock Clock {
        get { return _clock; }
        // Assignment is unsynchronized; swap before threads start reading time.
        set { _clock = value ?? SystemClock.Instance; }
    }

    //java.lang.System.currentTimeMillis
    public static long CurrentTimeMillis() => _clock.CurrentTimeMillis();

    //java.lang.System.nanoTime
    public static long NanoTime() => _clock.NanoTime();

    /// <summary>
    /// Keyed system-property store (java.lang.System.getProperty/setProperty).
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> Properties = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

    /// <summary>getProperty - the stored value, or null if unset.</summary>
    public static string GetProperty(string key) {
        string v;
        return Properties.TryGetValue(key, out v) ? v : null;
    }

    /// <summary>getProperty with default fallback, stored property or def</summary>
    public static string GetProperty(string key, string def) => GetProperty(key) ?? def;

    /// <summary>setProperty - installs/overwrites a property (null removes it), returns the previous value</summary>
    public static string SetProperty(string key, string value) {
        // Reading then writing is not atomic; concurrent setters can both report the same previous
        // value.
        var prev = GetProperty(key);
        if (value == null) {
            string removed;
            // A null value removes the key, since the store holds no nulls.
            Properties.TryRemove(key, out removed);
        } else
            Properties[key] = value;
        return prev;
    }
}
}
