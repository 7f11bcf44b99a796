/*
 * Asks the game core to activate a named ability of one of the active player's units, optionally
 * with a target tile packed into a DataMap. DoHandle checks whose turn it is and that the ability
 * id and position are present, then finds the unit on the active player's board. It then asserts
 * the main phase and passes the unit's tile, the ability id and the converted data to the core.
 */
using System;
using CallersBane.Gameplay;
using platform.util;
using battle;
using platform.model.entity.battle;
using DataMap = platform.util.DataMap;

namespace platform.message.battle.action {
  public class ActivateAbility : BattleAction {
    public String abilityId;
    public CallersBane.Gameplay.PositionColor unitPosition;
    public DataMap data;

    /// <summary>
    /// Neither constructor sets this field; DoHandle fills it from unitPosition.
    /// </summary>
    public Unit unit;

    public ActivateAbility() { } // for serializing, do not delete

    public ActivateAbility(AbilityRule ability, Unit unit, Tile target)
    {
      abilityId = ability.Id();
      Tile pos = unit.Tile();
      unitPosition = new CallersBane.Gameplay.PositionColor(pos.Position, pos.Color);
      // Only one target is packed, and the second tile is null.
      data = new DataMap(target, null);
    }

    public ActivateAbility(AbilityRule ability, Unit unit)
    {
      abilityId = ability.Id();
      Tile pos = unit.Tile();
      unitPosition = new CallersBane.Gameplay.PositionColor(pos.Position, pos.Color);
    }

    public override void DoHandle()
    {
      // All of these checks throw platform IllegalActionException, which Handle turns into a Fail
      // reply.
      if (!sender.Equals(game.ActivePlayer().profile))
        throw new platform.util.IllegalActionException("Not your turn!");
      else if(abilityId == null)
        throw new platform.util.IllegalActionException("abilityId can't be null");
      else if(unitPosition == null)
        throw new platform.util.IllegalActionException("unitPosition can't be null");

      // The lookup uses only the position on the active player's board, so the color in
      // unitPosition is not consulted here.
      unit = game.ActivePlayer().board.GetUnit(unitPosition.Position);
      if(unit == null)
        throw new platform.util.IllegalActionException("No unit on that position");

      MainPhase();
      game.Core.ActivateAbility(unit.Tile(), abilityId, DataMap.ToGameplay(game, data));
    }
  }
}
