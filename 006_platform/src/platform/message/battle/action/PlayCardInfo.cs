/*
 * Info request about a card in the sender's hand. DoHandle looks the card up by id from the hand
 * every time, replacing any card set by the constructor. It then asserts the main phase and calls
 * the core's PlayCardInfo, and Kind reports it as Info.
 */
using CallersBane.Gameplay;
using platform.util;

namespace platform.message.battle.action {
  public class PlayCardInfo : BattleAction {
    public long    card;
    [System.NonSerialized]
    public Card theCard;

    public PlayCardInfo() // for serializing, do not delete
    {
    }

    public PlayCardInfo(Card c)
    {
      this.card = c.Id;
      this.theCard = c;
    }

    public override Game.PlatformAction Kind()
    {
      return Game.PlatformAction.Info;
    }

    public override void DoHandle()
    {
      theCard = global::battle.GameUtil.PlayerFor(game, sender).hand.Get(card);
      if (theCard == null) throw new platform.util.IllegalActionException("Card not in hand");

      MainPhase();
      game.Core.PlayCardInfo(card);
    }
  }
}
