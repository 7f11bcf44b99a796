using System.Collections.Generic;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>One block of a section plan: a run of effects, the rows they touch, and the
	/// blocks it waits for.</summary>
	public sealed class PlannedBlock
		{
		/// <summary>
		/// Start and Count are positions in the queue the plan was made from; Rows is a row bitmask
		/// like PaceEffect.Rows.
		/// </summary>
		public PlannedBlock(int start, int count, int rows, IReadOnlyList<int> dependencies)
		{
			this.Start = start;
			this.Count = count;
			this.Rows = rows;
			this.Dependencies = dependencies;
		}

		public int       Start        { get; }
		public int       Count        { get; }
		public int       Rows         { get; }
		public IReadOnlyList<int> Dependencies { get; }
		}
}
