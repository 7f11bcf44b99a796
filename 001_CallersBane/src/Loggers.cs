/*
 * Builds two Logger setups: one writes lines to the Unity console starting at INFO, and the other
 * discards everything.
 */
using UnityEngine;

public static class Loggers {
    public static Logger UnityLogger() {
        return new Logger((LogLine line) => {
            var ls = line.getDefaultFormatting();
            // CRITICAL and ERROR both go to LogError, with CRITICAL prefixed to tell them apart;
            // WARNING goes to LogWarning, and every other level goes to Log.
            switch (line.level) {
                case LogLevel.CRITICAL:
                    Debug.LogError("CRITICAL: " + ls);
                    break;
                case LogLevel.ERROR:
                    Debug.LogError(ls);
                    break;
                case LogLevel.WARNING:
                    Debug.LogWarning(ls);
                    break;
                default:
                    Debug.Log(ls);
                    break;
            }
        }, LogLevel.INFO);
    }

    /// <summary>
    /// The output delegate ignores every line, so the CRITICAL threshold only avoids building
    /// lines.
    /// </summary>
    public static Logger NullLogger() => new Logger((line) => {}, LogLevel.CRITICAL);
}
