using System;

namespace CallersBane.Client.Expansion.GenericCosts
{
	public static class GenericCostRule
	{
		// Each point of a generic cost is paid from a converted wild first, otherwise from the
		// fullest of these pools (ties going to the earlier one), otherwise from specials.
		private static readonly ResourceType[] PayOrder = { ResourceType.DECAY, ResourceType.ORDER, ResourceType.ENERGY, ResourceType.GROWTH };

		// The faction cost may be topped up from specials; the generic cost must then fit in
		// what is left of all pools, converted wilds included.
		public static bool CanAfford(ResourceGroup pool, ResourceType faction, int factionCost, int generic)
		{
			if (pool == null) throw new ArgumentNullException("pool");
			var own = faction.isResource() ? pool.get(faction) : 0;
			// A shortfall in the faction pool must be covered by specials; with a faction cost of
			// 3 and 1 own, 2 specials are needed.
			if (Math.Max(0, factionCost - own) > pool.SPECIAL) return false;
			// Converted wilds count towards the total, after taking away the whole faction cost.
			return Total(pool) + pool.convertedWild - factionCost >= generic;
		}

		public static void Pay(ResourceGroup pool, ResourceType faction, int factionCost, int generic)
		{
			if (pool == null) throw new ArgumentNullException("pool");
			// The faction cost is taken through sub, which handles any shortfall; the generic cost
			// is then paid one point at a time.
			if (factionCost > 0) pool.sub(faction, factionCost);
			for (var i = 0; i < generic; i++)
			{
				if (pool.convertedWild > 0) { pool.convertedWild--; continue; }
				var paid = ResourceType.SPECIAL;
				var most = 0;
				foreach (var candidate in PayOrder)
					if (pool.get(candidate) > most) { most = pool.get(candidate); paid = candidate; }
				pool.set(paid, pool.get(paid) - 1);
			}
		}

		// What the pool counter shows: converted wilds count towards specials.
		public static int Shown(ResourceGroup pool, ResourceType resource)
		{
			if (pool == null) throw new ArgumentNullException("pool");
			return pool.get(resource) + (resource == ResourceType.SPECIAL ? pool.convertedWild : 0);
		}

		private static int Total(ResourceGroup pool)
		{
			var total = pool.SPECIAL;
			foreach (var type in PayOrder) total += pool.get(type);
			return total;
		}
	}
}
