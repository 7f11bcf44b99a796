/*
 * After the main-phase check, calls the core's ConvertFromWild; ToString returns a fixed label.
 */
using CallersBane.Gameplay;
using platform.util;

namespace platform.message.battle.action {
  public class ConvertFromWild : BattleAction {
    public override void DoHandle()
    {
      MainPhase();
      game.Core.ConvertFromWild();
    }

    public override string ToString()
    {
      return "ConvertFromWild";
    }
  }
}
