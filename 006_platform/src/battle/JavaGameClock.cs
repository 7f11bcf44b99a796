/*
 * Gives the game core's timers the system time in milliseconds through one shared instance.
 */
#pragma warning disable
using CallersBane.Gameplay;
using java.lang;

namespace battle;

public sealed class JavaGameClock : IGameClock
{
    public static readonly JavaGameClock Instance = new JavaGameClock();

    public long CurrentTimeMillis()
    {
        return JavaSystem.CurrentTimeMillis();
    }
}
