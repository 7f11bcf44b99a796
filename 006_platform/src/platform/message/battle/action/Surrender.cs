/*
 * Surrenders for the sender's color with a surrender state and an effects flag. Received messages
 * use the parameterless constructor and state USER, while the other constructor sets the game,
 * sender and state directly. DoHandle does not assert the main phase, so the action runs in any
 * phase that CheckAllowed accepts.
 */
using CallersBane.Gameplay;
using platform.model.entity;
using battle;
using platform.util;
using GameUtil = battle.GameUtil;

namespace platform.message.battle.action {
  public class Surrender : BattleAction {
    public readonly CallersBane.Gameplay.Surrender.SurrenderState state;
    /// <summary>
    /// Defaults to true and is passed unchanged to the core's Surrender.
    /// </summary>
    public bool sendEffects = true;

    /// <summary>
    /// Received messages always mean USER.
    /// </summary>
    public Surrender()
    {
      state = CallersBane.Gameplay.Surrender.SurrenderState.USER;
    }

    public Surrender(global::battle.Game game, Profile sender, CallersBane.Gameplay.Surrender.SurrenderState state)
    {
      this.game = game;
      this.sender = sender;
      this.state = state;
    }

    public override CallersBane.Gameplay.Game.PlatformAction Kind()
    {
      return CallersBane.Gameplay.Game.PlatformAction.Surrender;
    }

    public override void DoHandle()
    {
      game.Core.Surrender(GameUtil.PlayerFor(game, sender).board.Color, state, sendEffects);
    }
  }
}
