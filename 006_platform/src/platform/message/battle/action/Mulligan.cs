/*
 * After the main-phase check, asks the core to mulligan, and Kind reports the action as Mulligan.
 */
using CallersBane.Gameplay;
using platform.util;

namespace platform.message.battle.action {
  public class Mulligan : BattleAction {
    public override Game.PlatformAction Kind()
    {
      return Game.PlatformAction.Mulligan;
    }
    public override void DoHandle()
    {
      MainPhase();
      game.Core.Mulligan();
    }
  }
}
