/*
 * Static front for logging that converts each argument with ToString and forwards it at a fixed
 * level to one shared logger, which starts as the Unity console logger.
 */
using UnityEngine;

public class Log {
    private static Logger _logger = Loggers.UnityLogger();
    public static void print(object s) => verbose(s);
    public static void verbose(object s) => _logger.log(LogLevel.VERBOSE, s.ToString());
    public static void info(object s) => _logger.log(LogLevel.INFO, s.ToString());
    public static void warning(object s) => _logger.log(LogLevel.WARNING, s.ToString());
    public static void error(object s) => _logger.log(LogLevel.ERROR, s.ToString());
    public static void critical(object s) => _logger.log(LogLevel.CRITICAL, s.ToString());
    /// <summary>
    /// This changes the threshold of the shared logger, so it affects every caller of Log and
    /// anyone holding the result of getDefaultLogger.
    /// </summary>
    public static void setLevel(LogLevel level) => _logger.setLevel(level);
    public static Logger getDefaultLogger() => _logger;
}
