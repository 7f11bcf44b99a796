/*
 * After the main-phase check, passes the chosen card id to the core's Sift, and Kind reports the
 * action as Sift.
 */
using CallersBane.Gameplay;
using platform.util;

namespace platform.message.battle.action {
  public class SiftCard : BattleAction {
    public long cardId;

    public SiftCard(long cardId)
    {
      this.cardId = cardId;
    }

    public override Game.PlatformAction Kind()
    {
      return Game.PlatformAction.Sift;
    }

    public override void DoHandle()
    {
      MainPhase();
      game.Core.Sift(cardId);
    }
  }
}
