/*
 * Describes a set of cards, either a player's normal hand or the cards offered by a sift rule.
 * Handle posts the game's hand views for the sender directly and returns null, so no separate
 * reply is produced.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity.battle;
using battle;
using platform.service;
using Player = battle.Player;
using GameUtil = battle.GameUtil;

namespace platform.message.battle {
  public class HandView : GameMessage {
    enum HandType {
      Normal, Sift
    }

    readonly HandType type;
    readonly List<Card> cards;
    private readonly int maxScrollsForCycle = 7;

    public HandView(Player player)
    {
      type = HandType.Normal;
      cards = player.hand.GetCards();
    }

    public HandView(SiftRule rule)
    {
      type = HandType.Sift;
      cards = rule.GetCards();
    }

    public override Message Handle()
    {
      // The posted views come from the game itself, not from this message's fields.
      MessageCenter.Post(game.GetHandViews(GameUtil.PlayerFor(game, sender)), sender);
      return null;
    }
  }
}
