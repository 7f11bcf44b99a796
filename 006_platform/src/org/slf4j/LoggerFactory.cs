using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace org.slf4j {

/// Minimal SLF4J-shaped logging: loggers per name, levels,
/// timestamped lines to stderr or a sink (plus an optional file).
/// Concurrent writers are serialized.
public static class LoggerFactory {
  private static readonly ConcurrentDictionary<string, Logger> Loggers =
      new ConcurrentDictionary<string, Logger>();
  private static readonly object WriteLock = new object();
  private static TextWriter file;

  public static Level RootLevel = Level.INFO;
  /// Optional sink for log lines; replaces stderr when set.
  public static Action<string> Sink;

  /// <summary>
  /// Appends to the file, with output flushed on each line; passing null closes the current file.
  /// </summary>
  public static void LogToFile(string path) {
    lock (WriteLock) {
      file?.Dispose();
      file = path == null
          ? null : new StreamWriter(path, true, new UTF8Encoding(false)) { AutoFlush = true };
    }
  }

  /// <summary>
  /// One logger per name, created on first request and reused after that.
  /// </summary>
  public static Logger GetLogger(string name) => Loggers.GetOrAdd(name, n => new Logger(n));
  public static Logger GetLogger(Type type) => GetLogger(type.FullName);

  internal static void Write(string line) {
    lock (WriteLock) {
      // Under the lock, so lines from different threads never interleave. A slow sink blocks every
      // logger.
      if (Sink != null) Sink(line);
      else Console.Error.WriteLine(line);
      // The file receives lines whether or not a sink is set.
      file?.WriteLine(line);
    }
  }
}
}
