/*
 * Holds one trade between two profiles, with each side's offered card ids, gold and acceptance
 * kept in its own TradeInfo. Every change to cards or gold clears both acceptances and restarts a
 * five-second window. IsAcceptable stays false during that window, so an offer cannot be accepted
 * the moment it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using platform.message.types;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.card;
using platform.util;
using java.lang;

namespace platform.service.trade
{
    [Serializable]
    class Trade
    {
        public readonly TradeInfo from;
        public readonly TradeInfo to;

        private const long LOCK_TIME_MS = 5000;
        public readonly long createdMs = JavaSystem.CurrentTimeMillis();
        /// <summary>
        /// Starts at zero, so a trade that has never been changed is acceptable at once.
        /// </summary>
        private long lastModified;

        public Trade(Profile from, Profile to)
        {
            this.from = new TradeInfo(from);
            this.to = new TradeInfo(to);
        }

        /// <summary>
        /// Example: a change at time T makes the trade acceptable only after T plus 5000 ms.
        /// </summary>
        public bool IsAcceptable()
        {
            return (JavaSystem.CurrentTimeMillis() - lastModified > LOCK_TIME_MS);
        }

        public bool HasAccepted(Profile p)
        {
            return Get(p).accepted;
        }

        public bool BothAccepted()
        {
            return from.accepted ? to.accepted : false;
        }

        public bool IsPartOf(Profile p)
        {
            return from.profile.Equals(p) || to.profile.Equals(p);
        }

        /// <summary>
        /// Touch runs before any check, so even a call that throws has already cleared both
        /// acceptances.
        /// </summary>
        public void AddCards(Profile trader, List<Card> cards)
        {
            Touch();
            List<Card> tradersCards = Card.FindCardsByOwner(Get(trader).cardIds, trader);
            List<CardDependency> deps = CardService.CheckCardDependencies(
                trader, cards, tradersCards);

            // Cards needed by other decks only trigger a warning that lists those deck names; the
            // cards are still added.
            if (deps.Count > 0)
            {
                java.util.JavaHashSet<string> neededDecks = new java.util.JavaHashSet<string>();
                foreach (CardDependency dep in deps)
                {
                    neededDecks.AddAll(dep.deckNames);
                }
                MessageCenter.Post(new platform.message.trade.TradeDeckInvalidationWarning(neededDecks), trader);
            }

            foreach (Card card in cards)
            {
                // A card id already on this side throws, and ids earlier in the list have been
                // added by then.
                if (!Get(trader).cardIds.Add(card.Id().Value))
                {
                    throw new IllegalActionException("Trying to add an already existing card (addCards).");
                }
            }
        }

        public void RemoveCard(Profile trader, Card card)
        {
            Touch();
            if (!Get(trader).cardIds.Remove(card.Id().Value))
            {
                throw new IllegalActionException("Trying to remove a non existing card.");
            }
        }

        public void SetGold(Profile trader, int gold)
        {
            Touch();
            Get(trader).gold = gold;
        }

        public int GetGold(Profile trader)
        {
            return Get(trader).gold;
        }

        /// <summary>
        /// Accepting twice, or unaccepting without having accepted, throws rather than being
        /// ignored.
        /// </summary>
        public void Accept(Profile trader)
        {
            TradeInfo info = Get(trader);
            if (info.accepted) {
                throw new IllegalActionException("The trader has already accepted.");
            }
            info.accepted = true;
        }

        public void Unaccept(Profile trader)
        {
            TradeInfo info = Get(trader);
            if (!info.accepted) {
                throw new IllegalActionException("The trader has not accepted and trying to unaccept.");
            }
            info.accepted = false;
        }

        /// <summary>
        /// Matches by profile id rather than object identity; a profile on neither side throws.
        /// </summary>
        private TradeInfo Get(Profile p)
        {
            if (from.profile.Id().Value.Equals(p.Id())) {
                return from;
            } else if (to.profile.Id().Value.Equals(p.Id())) {
                return to;
            }
            throw new IllegalActionException("Trying to get involve a trader that is not in a trade.");
        }

        private void Touch()
        {
            from.accepted = false;
            to.accepted = false;
            lastModified = JavaSystem.CurrentTimeMillis();
        }
    }
}
