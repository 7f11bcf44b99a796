/*
 * Sacrifices a card either for a resource or for cards. The private constructor is reached through
 * ForResource, which maps the resource to its sacrifice type, or through ForCards. DoHandle checks
 * that a sacrifice type is present, asserts the main phase and passes the card id and the type to
 * the core.
 */
using System;
using CallersBane.Gameplay;
using platform.util;
using battle;

namespace platform.message.battle.action {
  public class SacrificeCard : BattleAction {
    public readonly long card;
    public readonly SacrificeType? resource;
    readonly Card theCard;

    SacrificeCard(Card card, SacrificeType resource)
    {
      this.card = card.Id;
      this.resource = resource;
      theCard = card;
    }

    public static SacrificeCard ForResource(Card card, ResourceType resource)
    {
      // ToSacrifice turns the chosen resource type into the matching sacrifice type.
      return new SacrificeCard(card, resource.ToSacrifice());
    }

    public static SacrificeCard ForCards(Card card)
    {
      return new SacrificeCard(card, SacrificeType.CARDS);
    }

    public override void DoHandle()
    {
      // This ArgumentException is not converted into a Fail reply by Handle.
      if (resource == null) throw new ArgumentException("Missing 'resource' argument in message SacrificeCard.");

      MainPhase();
      game.Core.Sacrifice(card, resource.Value);
    }

    public override string ToString()
    {
      return "SacrificeCard: " + theCard + " for " + resource;
    }
  }
}
