/*
 * Refreshes the store's idol offers as a scheduled job. Each run deletes every idol-type store
 * item and collects their idol ids. It then saves two randomly chosen store idols that are not
 * among those ids.
 */
using System.Collections.Generic;
using java.lang;
using platform.model.entity.idol;
using platform.model.entity.store;
using platform.model.entity.vars;
using platform.service.server;

namespace platform.service.store
{
    internal class StoreIdolsThread : JobThread
    {
        public StoreIdolsThread() : base("store_idols") { }

        public override int Execute(int currentState)
        {
            var removed = RemoveIdols();
            AddIdols(2, removed);
            return 0;
        }

        private List<short> RemoveIdols()
        {
            var types = new List<short>();
            foreach (var item in StoreItemEntity.FindItemsForAll())
            {
                if (item.GetItemType() == StoreItemEntity.ItemType.IDOL)
                {
                    types.Add((short)item.RefId().Value);
                    item.Delete();
                }
            }
            return types;
        }

        private void AddIdols(int count, List<short> excludedTypes)
        {
            var idols = IdolTypeEntity.AllStoreIdols();
            java.util.JavaCollections.Shuffle(idols);
            foreach (var idol in idols)
            {
                if (excludedTypes.Contains(idol.Id().Value)) continue;
                // Pre-decrement means that with count 2 the first two non-excluded idols are saved
                // and the third returns, so fewer are added when too few remain.
                if (--count < 0) return;
                new StoreItemEntity(StoreItemEntity.ItemType.IDOL, idol.Id().Value, RoundPrice(idol.costMultiplier * Vars.StoreIdolPriceGold()), null, NextUpdateTime())
                        .Save();
            }
        }

        public static int RoundPrice(double value)
        {
            // Adding 0.5 before the int conversion rounds a non-negative price half up: 12.5
            // becomes 13.0 and then 13, while 12.4 becomes 12.9 and then 12.
            return JavaMath.D2I(value + 0.5);
        }
    }
}
