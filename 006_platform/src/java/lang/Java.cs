/*
 * Declares Java-style string and hash code hooks for types that need them alongside the .NET
 * members. Also declares a blocking queue contract and the time units its timed Offer and Poll
 * take.
 */
namespace java.lang
{
    public interface IJavaToString
    {
        string JavaToString();
    }
}

namespace java.util
{
    public interface IJavaHashCode
    {
        int JavaHashCode();
    }
}

namespace java.util.concurrent
{
    public interface BlockingQueue<E>
    {
        bool Offer(E e);
        bool Offer(E e, long timeout, TimeUnit unit);
        E Take();
        E Poll(long timeout, TimeUnit unit);
        int Size();
        int RemainingCapacity();
    }

    public enum TimeUnit
    {
        NANOSECONDS = 0,
        MICROSECONDS = 1,
        MILLISECONDS = 2,
        SECONDS = 3,
        MINUTES = 4,
        HOURS = 5,
        DAYS = 6
    }
}
