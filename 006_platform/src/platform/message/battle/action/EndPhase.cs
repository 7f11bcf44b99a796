/*
 * Ends the current phase for the sender. In Init it marks the sender's color as ready, in PreMain
 * and Main it calls the core's EndPhase, and any other phase is rejected as an illegal action. The
 * static factories create instances labelled with a phase, and NewTimeout also sets the timeout
 * flag.
 */
using platform.message.battle;
using platform.util;
using CallersBane.Gameplay;
using battle;
using GameUtil = battle.GameUtil;

namespace platform.message.battle.action {
  public class EndPhase : BattleAction {
    /// <summary>
    /// This field is only a label used by ToString; DoHandle reads the actual phase from the game's
    /// state handler.
    /// </summary>
    public GamePhaseType? phase;

    /// <summary>
    /// End phase initiated by action timeout
    /// </summary>
    public bool timeout;

    public EndPhase() { } // keep

    EndPhase(GamePhaseType phase)
    {
      this.phase = phase;
    }

    public static EndPhase NewInit()
    {
      return new EndPhase(GamePhaseType.Init);
    }

    public static EndPhase NewMain()
    {
      return new EndPhase(GamePhaseType.Main);
    }

    public static EndPhase NewPreMain()
    {
      return new EndPhase(GamePhaseType.PreMain);
    }

    public static EndPhase NewTimeout(GamePhaseType phase) {
      return new EndPhase(phase) {timeout = true};
    }

    public override CallersBane.Gameplay.Game.PlatformAction Kind()
    {
      return CallersBane.Gameplay.Game.PlatformAction.EndPhase;
    }

    public override void DoHandle()
    {
      var phase = game.StateHandler();
      switch (phase.Phase()) {
      case GamePhaseType.Init:
        // Init uses the sender's own color, not the active player's.
        game.Core.Ready(GameUtil.PlayerFor(game, sender).board.Color);
        break;
      case GamePhaseType.PreMain:
      case GamePhaseType.Main:
        game.Core.EndPhase();
        break;
      default:
        // This exception is converted into a Fail reply by Handle.
        throw new platform.util.IllegalActionException(phase, this);
      }
    }

    public override string ToString()
    {
      return "EndPhase." + phase;
    }
  }
}
