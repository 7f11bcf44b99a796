/*
 * Wraps the ordered blocks of one section; an empty list is the None plan.
 */
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>The block layout of one run of attacks.</summary>
	public sealed class SectionPlan
		{
		public SectionPlan(IReadOnlyList<PlannedBlock> blocks)
		{
			this.Blocks = blocks;
			if (blocks.Count > 0)
				{
				var last = blocks[blocks.Count - 1];
				// The count is the end of the last block: Start 4 and Count 3 give 7 effects. An
				// empty plan keeps 0.
				this.EffectCount = last.Start + last.Count;
				}
		}

		public IReadOnlyList<PlannedBlock> Blocks      { get; }
		public int              EffectCount { get; }
		public bool             IsNone      => Blocks.Count == 0;

		public static readonly SectionPlan None = new SectionPlan(new PlannedBlock[0]);
		}
}
