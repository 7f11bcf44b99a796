namespace CallersBane.Gameplay
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// System-clock-backed IGameClock (ms since UTC epoch). The live-game default.
  /// </summary>
  public sealed class SystemGameClock : IGameClock
  {
    public static readonly SystemGameClock Instance = new SystemGameClock();

    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public long CurrentTimeMillis()
    {
      // Sub-millisecond parts are truncated by the cast.
      return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
    }
  }

  /// <summary>
  /// Manually driven IGameClock: time only moves when advanced or set.
  /// </summary>
  public sealed class ManualGameClock : IGameClock
  {
    private long now;

    public ManualGameClock(long startMillis = 0L)
    {
      now = startMillis;
    }

    public long CurrentTimeMillis()
    {
      return now;
    }

    public void Advance(long millis)
    {
      // A negative value moves time back; pending timers then fire later.
      now += millis;
    }

    public void Set(long millis)
    {
      now = millis;
    }
  }

  /// <summary>
  /// Factory + wrapped-timeout types for per-phase timers. A timer fires via GameTimers.Poll once its deadline
  /// passes and it's neither cancelled nor already fired. Timers are evaluated lazily on poll, never in the background.
  /// Singleplayer games and spectator clones get no timers.
  /// </summary>
  public static class TimerFactory
  {
    /// <summary>
    /// Fixed phase lengths in seconds, converted to ms when armed.
    /// </summary>
    public const int INIT_TIME_SECONDS = 30;

    public const int PRE_MAIN_TIME_SECONDS = 20;

    internal static WrappedTimeout CreateInitTimer(Game.GamePhase phase)
    {
      if (!HasTimer(phase))
      {
        return null;
      }

      // Returns null when no timer applies, so callers must allow a null handle.
      return phase.Game.Timers.NewTimeout(phase, INIT_TIME_SECONDS * 1000L);
    }

    internal static WrappedTimeout CreatePreMainTimer(Game.GamePhase phase)
    {
      if (!HasTimer(phase))
      {
        return null;
      }

      return phase.Game.Timers.NewTimeout(phase, PRE_MAIN_TIME_SECONDS * 1000L);
    }

    internal static WrappedTimeout CreateMainTimer(Game.GamePhase phase, int seconds)
    {
      if (!HasTimer(phase))
      {
        return null;
      }

      // Multiplying by 1000L keeps the product in long, so large seconds values don't overflow
      // int.
      return phase.Game.Timers.NewTimeout(phase, seconds * 1000L);
    }

    private static bool HasTimer(Game.GamePhase phase)
    {
      // Singleplayer games and spectator clones never arm timers.
      return !GameTypes.IsSingleplayer(phase.Game.Type) && !phase.Game.IsSpectateClone;
    }

    public sealed class WrappedTimeout
    {
      internal readonly Game.GamePhase Phase;

      public readonly long DeadlineMillis;

      private bool expired;

      private bool cancelled;

      internal WrappedTimeout(Game.GamePhase phase, long deadlineMillis)
      {
        Phase = phase;
        DeadlineMillis = deadlineMillis;
      }

      public bool IsExpired()
      {
        return expired;
      }

      public bool IsCancelled()
      {
        return cancelled;
      }

      /// <summary>
      /// Cancels a pending timeout; returns true if it was cancelled, false if it had already fired or
      /// been cancelled. A fired timeout stays expired — callers cancel before the deadline.
      /// </summary>
      public bool Cancel()
      {
        if (expired || cancelled)
        {
          return false;
        }

        cancelled = true;
        return true;
      }

      internal bool TryFire(long now)
      {
        // Fires at most once, and only at or after the deadline: a deadline of 5000 fires on a
        // poll at 5000.
        if (expired || cancelled || now < DeadlineMillis)
        {
          return false;
        }

        // Marked expired before the handler runs, so a re-entrant Poll or Cancel from the handler
        // won't fire it again.
        expired = true;
        Phase.OnTimeout();
        return true;
      }
    }
  }

  /// <summary>
  /// Per-game timer registry. NewTimeout arms a timer and returns a cancellable handle; Poll fires due ones.
  /// Time comes from the injected IGameClock.
  /// </summary>
  public sealed class GameTimers
  {
    private readonly List<TimerFactory.WrappedTimeout> pending = new List<TimerFactory.WrappedTimeout>();

    public IGameClock Clock = SystemGameClock.Instance;

    public long Now()
    {
      return Clock.CurrentTimeMillis();
    }

    internal TimerFactory.WrappedTimeout NewTimeout(Game.GamePhase phase, long delayMillis)
    {
      // The deadline is fixed when armed; changing the clock afterwards doesn't move it.
      TimerFactory.WrappedTimeout t = new TimerFactory.WrappedTimeout(phase, Now() + delayMillis);
      pending.Add(t);
      return t;
    }

    /// <summary>
    /// Fires every pending timeout whose deadline has passed, in deadline order. Returns the count fired.
    /// Re-entrancy note: a fired handler may cancel/arm timeouts, so iteration is over a snapshot.
    /// </summary>
    public int Poll()
    {
      // Drops handles finished since the last poll so the snapshot holds only live ones.
      pending.RemoveAll(delegate (TimerFactory.WrappedTimeout t)
      {
        return t.IsCancelled() || t.IsExpired();
      });
      int num = 0;
      long now = Now();
      // Iterating a copy lets a handler add to pending; a timer armed during this poll waits for
      // the next poll even if already due.
      List<TimerFactory.WrappedTimeout> snapshot = new List<TimerFactory.WrappedTimeout>(pending);
      // Timers with equal deadlines fire in an unspecified order, since List.Sort is not stable.
      snapshot.Sort(delegate (TimerFactory.WrappedTimeout a, TimerFactory.WrappedTimeout b)
      {
        return a.DeadlineMillis.CompareTo(b.DeadlineMillis);
      });
      foreach (TimerFactory.WrappedTimeout t in snapshot)
      {
        // TryFire rechecks cancellation, so a timer cancelled by an earlier handler in this pass
        // is skipped.
        if (t.TryFire(now))
        {
          num++;
        }
      }

      pending.RemoveAll(delegate (TimerFactory.WrappedTimeout t)
      {
        return t.IsCancelled() || t.IsExpired();
      });
      return num;
    }

    public int PendingCount()
    {
      pending.RemoveAll(delegate (TimerFactory.WrappedTimeout t)
      {
        return t.IsCancelled() || t.IsExpired();
      });
      return pending.Count;
    }
  }
}
