/*
 * Indexes each trade under both traders' ids so either trader finds the same Trade; Remove, given
 * either trader, drops both keys.
 */
using platform.model.entity;
using java.util;
using System.Linq;

namespace platform.service.trade
{
    class TradeMap
    {
        internal TradeMap() { }

        private readonly JavaHashMap<int?, Trade> trades = new JavaHashMap<int?, Trade>();

        public Trade Put(Profile from, Profile to, Trade trade)
        {
            // Any earlier entry stored under the same trader id is overwritten.
            trades.Put(from.Id(), trade);
            trades.Put(to.Id(), trade);
            return trade;
        }

        public Trade Get(Profile p)
        {
            return trades.Get(p.Id());
        }

        public Trade Remove(Profile p)
        {
            Trade t = trades.Get(p.Id());
            if (t == null)
            {
                return null;
            }
            trades.RemoveKey(t.from.profile.Id());
            trades.RemoveKey(t.to.profile.Id());
            return t;
        }
    }
}
