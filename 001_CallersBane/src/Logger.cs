/// <summary>
/// Filters by level: messages at or above the threshold become a timestamped LogLine passed to the
/// output delegate, and others are discarded without building one.
/// </summary>
public class Logger {
    public delegate void LogOutputFunc(LogLine line);
    private LogLevel logLevel;
    LogOutputFunc logger;

    public Logger(LogOutputFunc output, LogLevel initialLogLevel) {
        this.setLevel(initialLogLevel);
        this.logger = output;
    }

    public void setLevel(LogLevel level) => this.logLevel = level;
    public void log(LogLevel level, string s) {
        if (level >= this.logLevel) {
            this.logger(new LogLine(level, s));
        }
    }
}
