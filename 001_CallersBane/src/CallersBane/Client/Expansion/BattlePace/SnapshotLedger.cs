using System.Collections.Generic;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>Keeps writes for the same state key monotonic: a snapshot with an earlier
	/// index is not applied after a later one.</summary>
	public sealed class SnapshotLedger
		{
		private readonly Dictionary<string, int> applied = new();

		public bool TryApply(string key, int index)
		{
			// Only a strictly earlier index is refused; an equal index is applied again, and a new
			// key is always accepted.
			if (applied.TryGetValue(key, out int last) && last > index)
				return false;

			applied[key] = index;
			return true;
		}
		}
}
