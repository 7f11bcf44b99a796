using System;

namespace CallersBane.Gameplay {
  // Bank timer setup.
  // In this mode the player gets X (turnSeconds) seconds for their turn and Y (bankSeconds) seconds for the
  // entire game.
  // Any time they go over, the time is deducted from the time bank instead.
  // If the time bank is depleted, the game turn will be ended without any cards being played.
  public class BankTimer : TurnTimer {
    /// <summary>
    /// Negative arguments are clamped to 0.
    /// </summary>
    public BankTimer(int turnSeconds, int bankSeconds) {
      TurnSeconds = Math.Max(0, turnSeconds);
      BankSeconds = Math.Max(0, bankSeconds);
    }

    public int TurnSeconds { get; }

    public int BankSeconds { get; private set; }

    public void ElapseTurn(int usedSeconds) {
      // Only time beyond TurnSeconds is taken from the bank, and the bank never drops below 0. For
      // example, with 45s per turn and a 120s bank, a 60s turn leaves 105s, and a 30s turn leaves
      // 120s.
      BankSeconds -= Math.Min(BankSeconds, Math.Max(0, usedSeconds - TurnSeconds));
    }

    public int SecondsLeft() {
      // The sum is done in long and capped at int.MaxValue, so a very large bank cannot wrap to a
      // negative value.
      return (int)Math.Min(int.MaxValue, TurnSeconds + (long)BankSeconds); // avoid overflow
    }

    public TurnTimer.TimeoutAction GetTimeoutAction() {
      return TurnTimer.TimeoutAction.TurnOver;
    }
  }

  public class BankTimerSetup : TimerSetup {
    private readonly int turnSeconds;
    private readonly int bankSeconds;

    public BankTimerSetup(int turnSeconds, int bankSeconds) {
      this.turnSeconds = turnSeconds;
      this.bankSeconds = bankSeconds;
    }

    public override TurnTimer Create() {
      return new BankTimer(turnSeconds, bankSeconds);
    }

    public override string Describe() {
      return "- You have " + turnSeconds + "s every turn, plus a " + bankSeconds + "s time bank"
          + " for the game.\n";
    }
  }

  // Bronstein timer setup.
  // In this mode the player gets X (set) seconds on their first turn, and + Y (delaySeconds) seconds per turn.
  // Any time they use is deducted from the X (set) seconds, unless they use under Y (delaySeconds) seconds, in
  // which case the time is not deducted.
  public class BronsteinTimerSetup : TimerSetup {
    private readonly int seconds;
    private readonly int delay;

    public BronsteinTimerSetup(int seconds, int delaySeconds) {
      this.seconds = seconds;
      delay = delaySeconds;
    }

    public override TurnTimer Create() {
      return new BronsteinTimer(seconds, delay);
    }

    public override string Describe() {
      return "- You have " + seconds + "s + " + delay + "s Bronstein delay.\n";
    }

    private class BronsteinTimer : TurnTimer {
      private int seconds;
      private readonly int delay;

      public BronsteinTimer(int seconds, int delay) {
        this.seconds = seconds;
        this.delay = delay;
      }

      public void ElapseTurn(int usedSeconds) {
        // Used time is refunded up to the delay. For example, with 300s and a 10s delay, a 25s
        // turn leaves 285s and an 8s turn leaves 300s.
        seconds -= usedSeconds;
        seconds += Math.Min(usedSeconds, delay);
      }

      public int SecondsLeft() {
        return seconds;
      }

      public TurnTimer.TimeoutAction GetTimeoutAction() {
        return TurnTimer.TimeoutAction.TurnOver;
      }
    }
  }

  // Byo-Yomi timer setup.
  // In this mode the player gets X (set) seconds for the entire game. If they go over it, they get Y (byoYomi) seconds for
  // each subsequent turn.
  // Any time they use is deducted from the X seconds.
  // If they use more than Y seconds on an extended round, the game round is ended without any cards being played.
  public class ByoYomiTimerSetup : TimerSetup {
    private readonly int seconds;
    private readonly int byoYomi;

    public ByoYomiTimerSetup(int seconds, int byoYomiSeconds) {
      this.seconds = seconds;
      byoYomi = byoYomiSeconds;
    }

    public override TurnTimer Create() {
      return new ByoYomiTimer(seconds, byoYomi);
    }

    public override string Describe() {
      return "- You have " + seconds + "s + " + byoYomi + "s byo-yomi.\n";
    }

    private class ByoYomiTimer : TurnTimer {
      private int seconds;
      private readonly int byoYomi;
      private bool inByoYomiMode;

      public ByoYomiTimer(int seconds, int byoYomi) {
        this.seconds = seconds;
        this.byoYomi = byoYomi;
      }

      public void ElapseTurn(int usedSeconds) {
        // Once the main time reaches 0, byo-yomi mode stays on for the rest of the game.
        seconds -= usedSeconds;
        if (seconds <= 0)
          inByoYomiMode = true;
      }

      public int SecondsLeft() {
        // In byo-yomi mode every turn gets the same fixed allowance, whatever the main time has
        // fallen to.
        return inByoYomiMode ? byoYomi : seconds;
      }

      public TurnTimer.TimeoutAction GetTimeoutAction() {
        return TurnTimer.TimeoutAction.TurnOver;
      }
    }
  }

  public class DefaultTimerSetup : TimerSetup {
    public override TurnTimer Create() {
      return new DefaultTimer();
    }

    public override string Describe() {
      return "";
    }

    public class DefaultTimer : BankTimer {
      /// <summary>
      /// 45s per turn plus a 120s bank for the game, with no description line shown.
      /// </summary>
      public DefaultTimer() : base(45, 120) {
      }
    }
  }

  // Fischer timer setup.
  // In this mode the player gets X (set) seconds for their first turn, and + Y (delaySeconds) seconds per turn.
  public class FischerTimerSetup : TimerSetup {
    private readonly int seconds;
    private readonly int delay;

    public FischerTimerSetup(int seconds, int delaySeconds) {
      this.seconds = seconds;
      delay = delaySeconds;
    }

    public override TurnTimer Create() {
      return new FischerTimer(seconds, delay);
    }

    public override string Describe() {
      return "- You start with a " + seconds + " second timer, and get + "
          + delay + " seconds per turn.\n";
    }

    private class FischerTimer : TurnTimer {
      private int seconds;
      private readonly int delay;

      public FischerTimer(int seconds, int delay) {
        this.seconds = seconds;
        this.delay = delay;
      }

      /// <summary>
      /// The increment is added after the deduction. For example, 60s with a +5s increment and a
      /// 20s turn leaves 45s. The value is not clamped at 0.
      /// </summary>
      public void ElapseTurn(int usedSeconds) {
        seconds -= usedSeconds;
        seconds += delay;
      }

      public int SecondsLeft() {
        return seconds;
      }

      public TurnTimer.TimeoutAction GetTimeoutAction() {
        return TurnTimer.TimeoutAction.TurnOver;
      }
    }
  }
}
