/*
 * A named logger whose level checks and output all compare against the shared, changeable
 * LoggerFactory.RootLevel. A message is written only if its level is not below RootLevel. Changing
 * RootLevel affects every logger at once. Each kept message is formatted as one line, with any
 * exception on the following lines, and handed to LoggerFactory.Write. That method sends it to the
 * sink or stderr and to the file if set.
 */
using System;
using System.Text;

namespace org.slf4j {
public sealed class Logger {
  private readonly string name;

  /// <summary>
  /// The constructor is internal, so loggers come from LoggerFactory.GetLogger, which makes one per
  /// name and reuses it.
  /// </summary>
  internal Logger(string name) {
    this.name = name;
  }

  public string GetName() { return name; }
  public bool IsTraceEnabled() { return LoggerFactory.RootLevel <= Level.TRACE; }
  public bool IsDebugEnabled() { return LoggerFactory.RootLevel <= Level.DEBUG; }
  public bool IsInfoEnabled() { return LoggerFactory.RootLevel <= Level.INFO; }
  public bool IsWarnEnabled() { return LoggerFactory.RootLevel <= Level.WARN; }
  public bool IsErrorEnabled() { return LoggerFactory.RootLevel <= Level.ERROR; }

  public void Trace(string msg) { Log(Level.TRACE, msg, null); }
  public void Debug(string msg) { Log(Level.DEBUG, msg, null); }
  public void Info(string msg) { Log(Level.INFO, msg, null); }
  public void Info(string msg, Exception t) { Log(Level.INFO, msg, t); }
  public void Warn(string msg) { Log(Level.WARN, msg, null); }
  public void Warn(string msg, Exception t) { Log(Level.WARN, msg, t); }
  public void Error(string msg) { Log(Level.ERROR, msg, null); }
  public void Error(string msg, Exception t) { Log(Level.ERROR, msg, t); }

  /// <summary>
  /// Example line: "14:03:07.215 [worker-1] INFO  some.Name - text". The thread's managed id is
  /// used when the thread has no name, and PadRight(5) lines up the level names.
  /// </summary>
  private void Log(Level level, string msg, Exception t) {
    if (level < LoggerFactory.RootLevel) return;
    StringBuilder sb = new StringBuilder();
    sb.Append(DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture))
        .Append(" [")
        .Append(System.Threading.Thread.CurrentThread.Name
            ?? System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(
                   System.Globalization.CultureInfo.InvariantCulture))
        .Append("] ")
        .Append(level.ToString().PadRight(5))
        .Append(' ').Append(name).Append(" - ").Append(msg);
    // The exception's ToString(), which includes its stack trace, goes on a new line after the
    // message.
    if (t != null) sb.Append(Environment.NewLine).Append(t);
    LoggerFactory.Write(sb.ToString());
  }
}
}
