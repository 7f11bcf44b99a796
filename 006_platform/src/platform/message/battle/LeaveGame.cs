/*
 * Lets a player leave a finished game by sending this message, stamped with the player's name, to
 * the opponent. Because it implements NoGameRequired, Init does not throw when no game exists, and
 * Handle then does nothing.
 */
using CallersBane.Gameplay;
using platform.model.entity;
using platform.model.entity.battle;
using battle;
using platform.service;
using GameUtil = battle.GameUtil;

namespace platform.message.battle {
  public class LeaveGame : GameMessage, NoGameRequired {
    string from;

    public override Message Handle()
    {
      if (game == null) return null;

      // Leaving a game that has not ended throws instead of forwarding.
      if (!game.IsGameOver())
        throw new platform.util.IllegalActionException("Can only leave game that has ended");

      from = sender.name;
      MessageCenter.Post(this, GameUtil.OpponentFor(game, sender));
      return null;
    }
  }
}
