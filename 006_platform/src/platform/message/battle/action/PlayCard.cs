/*
 * Plays a card by id with optional tile data. DoHandle takes the card from the sender's hand when
 * it is not already set and rejects a card that is not there. It then asserts the main phase and
 * passes the id and the converted target data to the core.
 */
using System;
using System.Globalization;
using CallersBane.Gameplay;
using platform.util;
using DataMap = platform.util.DataMap;

namespace platform.message.battle.action {
  public class PlayCard : BattleAction {

    public long card;
    /// <summary>
    /// NonSerialized means a received message carries only the id, so theCard is null there and
    /// DoHandle looks the card up.
    /// </summary>
    [NonSerialized]
    public Card theCard;
    public DataMap data;

    public PlayCard(Card card, Tile t1, Tile t2)
    {
      this.card = card.Id;
      this.theCard = card;
      // Without a first tile no data map is created, and a second tile on its own is dropped.
      if (t1 != null) {
        data = new DataMap(t1, t2);
      }
    }

    public override void DoHandle()
    {
      if (theCard == null) {
        theCard = global::battle.GameUtil.PlayerFor(game, sender).hand.Get(card);
      }

      if (theCard == null) throw new platform.util.IllegalActionException("Card not in hand");
      
      MainPhase();
      game.Core.PlayCard(card, DataMap.ToGameplay(game, data));
    }

    public override string ToString()
    {
      // Without the card object only the numeric id is printed, using invariant culture. The
      // target suffix shows data's first position, or NA when it has none.
      string s = theCard != null ? "PlayCard: " + theCard?.ToString() : Convert.ToString(card, CultureInfo.InvariantCulture);
      if (data != null) {
        PositionColor pos = data.Pos1();
        s += " at " + ((pos != null) ? pos.ToString() : "NA");
      }

      return s;
    }
  }
}
