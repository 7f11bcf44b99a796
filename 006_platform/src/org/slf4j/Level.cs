/*
 * Six logging levels in declaration order, TRACE = 0 through OFF = 5, so numeric comparison
 * follows that order.
 */
namespace org.slf4j {
    public enum Level {
        TRACE,
        DEBUG,
        INFO,
        WARN,
        ERROR,
        OFF
    }
}
