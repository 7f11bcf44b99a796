/*
 * Holds pending trade invites keyed by the inviting profile's id, with each key holding a list of
 * that profile's outgoing invites. Put appends, Get and Remove find an invite by sender and a
 * profile it involves, and removing the last invite drops the key. AllPartOf and TryTimeout walk
 * every invite through Values. TryTimeout collects the expired invites first and removes them
 * afterwards, because removing during that lazy walk would change the lists being enumerated. The
 * class does no locking; TradeService calls it under its own lock.
 */
namespace platform.service.trade
{
    internal class TradeMultimap
    {
        private readonly java.util.JavaHashMap<System.Nullable<int>, System.Collections.Generic.List<Trade>> trades = new java.util.JavaHashMap<System.Nullable<int>, System.Collections.Generic.List<Trade>>();
        
        internal TradeMultimap()
        {
        }
        
        /// <summary>
        /// No duplicate check: a second invite from the same sender is simply appended to that
        /// sender's list.
        /// </summary>
        public Trade Put(platform.model.entity.Profile from, Trade trade)
        {
            System.Collections.Generic.List<Trade> tradeInvites = this.trades.Get(from.Id());
            if (tradeInvites == null)
            {
                tradeInvites = new System.Collections.Generic.List<Trade>();
                tradeInvites.Add(trade);
                this.trades.Put(from.Id(), tradeInvites);
            }
            else
            {
                tradeInvites.Add(trade);
            }
            return trade;
        }
        
        /// <summary>
        /// Returns the first invite from this sender for which IsPartOf(to) holds, or null when
        /// none matches.
        /// </summary>
        public Trade Get(platform.model.entity.Profile from, platform.model.entity.Profile to)
        {
            System.Collections.Generic.List<Trade> tradeInvites = this.trades.Get(from.Id());
            if (tradeInvites == null)
            {
                return null;
            }
            foreach (Trade trade in tradeInvites)
            {
                if (trade.IsPartOf(to))
                {
                    return trade;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Looks up by the trade's two profiles, so it removes the first matching invite for that
        /// pair, not necessarily this exact object.
        /// </summary>
        public void Remove(Trade trade)
        {
            this.Remove(trade.from.profile, trade.to.profile);
        }
        
        public Trade Remove(platform.model.entity.Profile from, platform.model.entity.Profile to)
        {
            System.Collections.Generic.List<Trade> tradeInvites = this.trades.Get(from.Id());
            if (tradeInvites == null)
            {
                return null;
            }
            foreach (Trade trade in tradeInvites)
            {
                if (trade.IsPartOf(to))
                {
                    // Returning right after the removal keeps the foreach from continuing over a
                    // modified list.
                    tradeInvites.Remove(trade);
                    if (tradeInvites.Count == 0)
                    {
                        // Dropping the emptied list keeps the map free of empty entries, so Get's
                        // null check means "no invites".
                        this.trades.RemoveKey(from.Id());
                    }
                    return trade;
                }
            }
            return null;
        }
        
        public System.Collections.Generic.ICollection<Trade> AllPartOf(platform.model.entity.Profile profile)
        {
            System.Collections.Generic.List<Trade> partOfTrades = new System.Collections.Generic.List<Trade>();
            foreach (Trade trade in this.Values())
            {
                if (trade.IsPartOf(profile))
                {
                    partOfTrades.Add(trade);
                }
            }
            return partOfTrades;
        }
        
        /// <summary>
        /// Any invite older than ttlMs, measured from its createdMs, is removed and returned. For
        /// example, with a ttlMs of 60000, an invite created 61000 ms ago is returned.
        /// </summary>
        public System.Collections.Generic.ICollection<Trade> TryTimeout(long ttlMs)
        {
            long now = java.lang.JavaSystem.CurrentTimeMillis();
            System.Collections.Generic.List<Trade> removeTrades = new System.Collections.Generic.List<Trade>();
            foreach (Trade trade in this.Values())
            {
                if ((now - trade.createdMs) > ttlMs)
                {
                    removeTrades.Add(trade);
                }
            }
            foreach (Trade @remove in removeTrades)
            {
                this.Remove(@remove);
            }
            return removeTrades;
        }

        private System.Collections.Generic.IEnumerable<Trade> Values()
        {
            foreach (System.Collections.Generic.List<Trade> tradeInvite in this.trades.ValuesInOrder())
            {
                foreach (Trade trade in tradeInvite)
                {
                    yield return trade;
                }
            }
        }
    }
}
