/*
 * Coordinates trade invites and active trades between two profiles. All shared state sits behind
 * one static lock: pending invites in a TradeMultimap and active trades in a TradeMap. The static
 * constructor starts a background thread that checks invites about once a second and posts a
 * timeout to both sides for any invite older than a minute. A trade goes from Invite to
 * AcceptInvitation, then to card and gold edits, and ends either with AcceptBargin from both
 * sides, which moves cards and gold, or with CancelTrade. Every public operation returns a
 * TradeView of the trade.
 */
using System;
using System.Collections.Generic;
using platform.message.trade;
using platform.util;

namespace platform.service.trade
{
    public class TradeService
    {
        private const long INVITE_TIMEOUT_MS = 60000L;
        private static readonly object @lock;
        private static readonly TradeMultimap invites;
        private static readonly TradeMap trades;

        static TradeService()
        {
            @lock = new object();
            invites = new TradeMultimap();
            trades = new TradeMap();
            // The timeout thread starts as soon as the class is first touched, which also happens
            // when the lock and maps are created.
            new TradeService.TradeTimeoutThread().Start();
        }

        internal class TradeTimeoutThread
        {
            internal TradeTimeoutThread()
            {
            }

            public void Start()
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(this.Run))
                {
                    IsBackground = true,
                    Name = "TradeTimeoutThread"
                }.Start();
            }

            /// <summary>
            /// Loops forever; any exception escaping RunOnce is logged and ends the thread, and no
            /// further invites time out after that.
            /// </summary>
            public void Run()
            {
                try
                {
                    while (true)
                    {
                        this.Delay();
                        this.RunOnce();
                    }
                }
                catch (System.Exception exception)
                {
                    platform.util.LogUtil.game.Error("Exception in thread \"" + System.Threading.Thread.CurrentThread.Name + "\"", exception);
                }
            }

            internal void RunOnce()
            {
                // TryTimeout takes the lock only while removing. Messages are posted after the
                // removal.
                foreach (Trade trade in TradeService.TryTimeout())
                {
                    MessageCenter.Post(TradeResponse.Timeout(trade.from.profile, trade.to.profile), trade.from.profile, trade.to.profile);
                }
            }

            private void Delay()
            {
                try
                {
                    // An interrupt just cuts the sleep short; the loop continues with the next
                    // check.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                }
            }
        }

        private static TradeView TradeView(Trade t, bool modified)
        {
            return new TradeView(t.from, t.to, modified);
        }

        /// <summary>
        /// A side with no card list counts as owned. Otherwise every listed id must be found owned
        /// by that side's profile. For example, 3 ids with only 2 found means the trade can't be
        /// accepted.
        /// </summary>
        private static bool StillOwned(platform.message.types.TradeInfo side)
        {
            return side.cardIds == null
                || platform.model.entity.card.Card.FindCardsByOwner(side.cardIds, side.profile).Count == side.cardIds.Count;
        }

        public static TradeView Invite(platform.model.entity.Profile invitor, platform.model.entity.Profile invited)
        {
            lock (@lock)
            {
                // Only the invitor's active trade is checked here; the invited profile is checked
                // when accepting.
                if (trades.Get(invitor) != null)
                {
                    throw new platform.util.IllegalActionException("You can't have more than one active trades.");
                }
                return TradeView(invites.Put(invitor, new Trade(invitor, invited)), false);
            }
        }
        public static TradeView DeclineInvitation(platform.model.entity.Profile invitor, platform.model.entity.Profile decliner)
        {
            lock (@lock)
            {
                Trade toDecline = invites.Remove(invitor, decliner);
                if (toDecline == null)
                {
                    throw new platform.util.IllegalActionException("Declining a trade invite that is not active.");
                }
                return TradeView(toDecline, false);
            }
        }
        public static TradeView AcceptInvitation(platform.model.entity.Profile invitor, platform.model.entity.Profile accepter)
        {
            lock (@lock)
            {
                if (trades.Get(invitor) != null)
                {
                    throw new platform.util.IllegalActionException("An invitor profile is already in another trade.");
                }
                if (trades.Get(accepter) != null)
                {
                    throw new platform.util.IllegalActionException("A accepter profile has an uncancelled trade while accepting a new.");
                }
                Trade trade = invites.Get(invitor, accepter);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Profile has no active trade invite.");
                }
                // The trade is registered under both profiles so either side can find it with
                // trades.Get.
                trades.Put(trade.from.profile, trade.to.profile, trade);
                return TradeView(trade, false);
            }
        }
        internal static System.Collections.Generic.List<TradeView> RemoveInvitations(platform.model.entity.Profile p)
        {
            lock (@lock)
            {
                System.Collections.Generic.List<TradeView> tradeViews = new System.Collections.Generic.List<TradeView>();
                // Each invite where p is sender or receiver is reported and removed; TradeUtil
                // turns these into messages.
                foreach (Trade trade in invites.AllPartOf(p))
                {
                    tradeViews.Add(TradeView(trade, false));
                    invites.Remove(trade);
                }
                return tradeViews;
            }
        }
        /// <summary>
        /// Returns null for a missing trade only when throwIfNotExists is false.
        /// </summary>
        public static TradeView CancelTrade(platform.model.entity.Profile p, bool throwIfNotExists)
        {
            lock (@lock)
            {
                Trade trade = trades.Remove(p);
                if (trade == null)
                {
                    if (!throwIfNotExists)
                    {
                        return null;
                    }
                    throw new platform.util.IllegalActionException("Cancelling a trade that is not active.");
                }
                return TradeView(trade, false);
            }
        }
        public static TradeView AddCards(platform.model.entity.Profile trader, System.Collections.Generic.List<platform.model.entity.card.Card> cards)
        {
            lock (@lock)
            {
                Trade trade = trades.Get(trader);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Trying to add cards to a non existing trade.");
                }
                // The modified flag on the returned view is true for card and gold edits, and
                // false for other operations.
                trade.AddCards(trader, cards);
                return TradeView(trade, true);
            }
        }
        public static TradeView RemoveCard(platform.model.entity.Profile trader, platform.model.entity.card.Card card)
        {
            lock (@lock)
            {
                Trade trade = trades.Get(trader);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Trying to remove a card to a non existing trade.");
                }
                trade.RemoveCard(trader, card);
                return TradeView(trade, true);
            }
        }
        public static TradeView SetGold(platform.model.entity.Profile trader, int gold)
        {
            lock (@lock)
            {
                Trade trade = trades.Get(trader);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Trying to set gold in a non existing trade.");
                }
                trade.SetGold(trader, gold);
                return TradeView(trade, true);
            }
        }
        public static TradeView AcceptBargin(platform.model.entity.Profile trader)
        {
            lock (@lock)
            {
                Trade trade = trades.Get(trader);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Trying to accept a bargin on a non existing trade.");
                }
                // Acceptance is refused while the trade's cooldown is active.
                if (!trade.IsAcceptable())
                {
                    throw new platform.util.IllegalActionException("You can't accept while cooldown is active.");
                }
                // Refuses acceptance if any listed card is no longer owned by its side, checked
                // just before the exchange.
                if (!StillOwned(trade.from) || !StillOwned(trade.to))
                {
                    throw new platform.util.IllegalActionException("A scroll in this trade has changed hands; remove it to trade.");
                }
                trade.Accept(trader);
                // Cards and gold move only once both sides have accepted. A single accept just
                // records that side's acceptance.
                if (trade.BothAccepted())
                {
                    java.util.JavaHashSet<long> fromCardIds = trade.from.cardIds ?? throw new platform.util.IllegalActionException("Could not find the from cards in a trade while accepting bargin. Aborting.");
                    java.util.JavaHashSet<long> toCardIds = trade.to.cardIds ?? throw new platform.util.IllegalActionException("Could not find the to cards in a trade while accepting bargin. Aborting.");
                    platform.model.entity.card.Card.Trade(trade.from.profile, fromCardIds, trade.to.profile);
                    platform.model.entity.card.Card.Trade(trade.to.profile, toCardIds, trade.from.profile);
                    // Decks that held any traded card are repaired after ownership changes.
                    platform.service.deck.DeckRepairer deckRepairer = platform.service.deck.DeckRepairer.Get();
                    deckRepairer.RepairDecksWithCards(fromCardIds);
                    deckRepairer.RepairDecksWithCards(toCardIds);
                    platform.model.entity.ProfileData fromData = platform.model.entity.ProfileData.FindOrCreate(trade.from.profile);
                    platform.model.entity.ProfileData toData = platform.model.entity.ProfileData.FindOrCreate(trade.to.profile);
                    int gold = trade.to.gold;
                    if (gold > toData.gold)
                    {
                        throw new platform.util.IllegalActionException("Don't have that much gold to trade.");
                    }
                    int gold2 = trade.from.gold;
                    if (gold2 > fromData.gold)
                    {
                        throw new platform.util.IllegalActionException("Don't have that much gold to trade.");
                    }
                    // The sender receives the receiver's gold and pays its own offer, and vice
                    // versa. For example, if the sender offers 5 and the receiver offers 3, the
                    // sender nets -2 and the receiver +2.
                    fromData.gold += gold;
                    toData.gold -= gold;
                    toData.gold += gold2;
                    fromData.gold -= gold2;
                    fromData.Save();
                    toData.Save();
                    // Removing by the trader ends the active trade for the pair once the exchange
                    // is saved.
                    trades.Remove(trader);
                    platform.service.achievement.Achievements.TradeComplete.Unlock(trade.from.profile);
                    platform.service.achievement.Achievements.TradeComplete.Unlock(trade.to.profile);
                    // AddedCard is unlocked only for a profile that actually received cards.
                    if (fromCardIds.Count > 0)
                    {
                        platform.service.achievement.Achievements.AddedCard(trade.to.profile);
                    }
                    if (toCardIds.Count > 0)
                    {
                        platform.service.achievement.Achievements.AddedCard(trade.from.profile);
                    }
                }
                return TradeView(trade, false);
            }
        }
        public static TradeView UnacceptBargin(platform.model.entity.Profile trader)
        {
            lock (@lock)
            {
                Trade trade = trades.Get(trader);
                if (trade == null)
                {
                    throw new platform.util.IllegalActionException("Trying to unaccept a bargin on a non existing trade.");
                }
                if (!trade.HasAccepted(trader))
                {
                    throw new platform.util.IllegalActionException("You can't unaccept a trade that you have not accepted.");
                }
                trade.Unaccept(trader);
                return TradeView(trade, false);
            }
        }
        private static System.Collections.Generic.ICollection<Trade> TryTimeout()
        {
            lock (@lock)
            {
                return invites.TryTimeout(INVITE_TIMEOUT_MS);
            }
        }
    }
}
