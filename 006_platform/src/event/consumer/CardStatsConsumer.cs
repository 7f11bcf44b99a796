/*
 * Builds per-card statistics from game events: sacrifices, plays, damage, heals, kills, deaths,
 * games and wins. Each update goes through GetFor, which finds or creates a CardStatEntity by card
 * id and returns null for cards that are not tracked. Non-game events are ignored. Only non-token
 * cards at level 1 or above are tracked.
 */
#pragma warning disable
using @event.game;
using platform.model.entity.card;
using CallersBane.Gameplay;
using Card = CallersBane.Gameplay.Card;


namespace @event.consumer;

public class CardStatsConsumer : EventConsumer
{
    public void OnEvent(Event ev)
    {
        if (!(ev is GameEvent)) return;
        if (ev is SacrificeForCardsEvent)
        {
            var evCards = (SacrificeForCardsEvent) ev;
            var stats1 = GetFor(evCards.sacrificed);
            // Sacrifices for cards and for resources both add to the same sacrificed counter.
            if (stats1 != null) stats1.IncSacrificed();
        }
        else if (ev is SacrificeForResourceEvent)
        {
            var evResource = (SacrificeForResourceEvent) ev;
            var cardStatEntity = GetFor(evResource.card);
            if (cardStatEntity != null) cardStatEntity.IncSacrificed();
        }
        else if (ev is CardPlayedEvent)
        {
            var cpe = (CardPlayedEvent) ev;
            var cardStatEntity = GetFor(cpe.card);
            if (cardStatEntity != null) cardStatEntity.IncPlayed();
        }
        else if (ev is DamageIdolEvent)
        {
            var evDamageIdol = (DamageIdolEvent) ev;
            // Idol damage with no source card is not recorded.
            if (evDamageIdol.sourceCard == null) return;
            var cardStatEntity = GetFor(evDamageIdol.sourceCard);
            if (cardStatEntity != null)
            {
                cardStatEntity.AddDamage(evDamageIdol.damage);
                if (evDamageIdol.killed)
                    cardStatEntity.IncIdolKills();
            }
        }
        else if (ev is DamageUnitEvent)
        {
            var du = (DamageUnitEvent) ev;
            // The source card and the target card are looked up separately, so one can be tracked
            // while the other is not.
            var cardStatEntity1 = GetFor(du.sourceCard);
            if (cardStatEntity1 != null)
            {
                cardStatEntity1.AddDamage(du.damage);
                if (du.killed)
                    cardStatEntity1.IncUnitKills();
            }

            // A kill is recorded on the target even when the source card is not tracked.
            if (du.killed)
            {
                var cardStatEntity2 = GetFor(du.targetCard);
                if (cardStatEntity2 != null)
                    cardStatEntity2.IncDestroyed();
            }
        }
        else if (ev is HealUnitEvent)
        {
            var healUnitEvent = (HealUnitEvent) ev;
            var cardStatEntity = GetFor(healUnitEvent.sourceCard);
            if (cardStatEntity != null)
                cardStatEntity.AddHeal(healUnitEvent.heal);
        }
        else if (ev is GameEndEvent)
        {
            var ge = (GameEvent) ev;
            // Games with no winner add neither games nor wins.
            if (ge.game.Winner() == null) return;
            foreach (var player in ge.game.Players())
            {
                // Robot decks are skipped; human decks record a game for each tracked card, and a
                // win as well if that player won.
                if (player.IsRobot()) continue;
                var isWinner = ge.game.Winner().Equals(player);
                foreach (var card1 in player.deck.GetCards())
                    if (HasStats(card1))
                    {
                        var cardStatEntity = GetFor(card1);
                        cardStatEntity.IncTotalGames();
                        if (isWinner) cardStatEntity.IncWins();
                    }
            }
        }
    }

    CardStatEntity GetFor(Card card)
    {
        // Returns null for cards that are not tracked, so callers must check before use.
        if (!HasStats(card)) return null;
        return CardStatEntity.FindOrCreate(card.Id);
    }

    internal static bool HasStats(Card card)
    {
        // A null card or a token is not tracked; otherwise the card needs level 1 or above, so
        // level 0 is excluded.
        if (card == null || card.IsToken()) return false;
        return card.Level >= 1;
    }
}
