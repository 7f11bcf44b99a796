/*
 * Dev-mode-only request that returns the cards in one player's graveyard. The player is chosen by
 * the requested color, or is the sender's own player when no color is given.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity.battle;
using platform.util;
using battle;
using Player = battle.Player;
using GameUtil = battle.GameUtil;

namespace platform.message.battle {
  public class GraveyardView : GameMessage {
    public PlayerColor? color;
    ICollection<Card> cards;

    public GraveyardView()
    {
    }

    public GraveyardView(PlayerColor? color, CardStack graveyard)
    {
      this.color  = color;
      // The cards go into a new list, so changes to that list do not touch the collection returned
      // by GetCards.
      this.cards  = new List<Card>(graveyard.GetCards());
    }

    public override Message Handle()
    {
      // Outside dev mode the request throws instead of replying.
      if (!Config.IsDevMode()) {
        throw new platform.util.IllegalActionException("Action not allowed");
      }
      
      // A null color matches neither comparison and falls through to the sender's own player.
      Player player = color == PlayerColor.WHITE 
        ? game.WhitePlayer() : color == PlayerColor.BLACK 
          ? game.BlackPlayer() : GameUtil.PlayerFor(game, sender);
        
      return new GraveyardView(color, player.graveyard);
    }
  }
}
