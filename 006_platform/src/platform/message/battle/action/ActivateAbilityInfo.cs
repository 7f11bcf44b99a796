/*
 * Info request about a unit's ability at a given position. After the null checks and the
 * main-phase assertion, it calls the core's ActivateAbilityInfo, and Kind reports it as Info.
 */
using battle;
using CallersBane.Gameplay;

namespace platform.message.battle.action {
  public class ActivateAbilityInfo : BattleAction {
    public string          abilityId;
    public PositionColor unitPosition;

    public override CallersBane.Gameplay.Game.PlatformAction Kind()
    {
      return CallersBane.Gameplay.Game.PlatformAction.Info;
    }

    public override void DoHandle()
    {
      // These throw ArgumentException, which BattleAction.Handle does not catch, so the exception
      // reaches Handle's caller instead of becoming a Fail reply.
      if (abilityId == null) throw new System.ArgumentException("abilityId can't be null");
      if (unitPosition == null) throw new System.ArgumentException("unitPositon can't be null");
      MainPhase();
      game.Core.ActivateAbilityInfo(unitPosition, abilityId);
    }
  }
}
