namespace CallersBane.Client.Expansion.BattlePace
{
	public enum PaceEffectKind
		{
		/// <summary>Starts an attack animation, which locks the rows it touches and may
		/// join a concurrent section.</summary>
		AttackStart,

		/// <summary>Ends the attack animation that AttackStart started.</summary>
		AttackDone,

		/// <summary>Changes the board in the rows it names.</summary>
		Board,

		/// <summary>A whole-state refresh, identified by its snapshot key.</summary>
		Snapshot,

		/// <summary>
		/// Taken by the driver as a wait on its block; never passed to the host.
		/// </summary>
		Delay,
		Chat,
		/// <summary>
		/// Also given to any effect whose source or rows cannot be told.
		/// </summary>
		Other,
		}

	/// <summary>What the scheduler is told about one queued effect.</summary>
	public sealed class PaceEffect
		{
		public PaceEffect(PaceEffectKind kind, TilePosition source, int rows, string snapshotKey)
		{
			this.Kind = kind;
			this.Source = source;
			this.Rows = rows;
			this.SnapshotKey = snapshotKey;
		}

		public PaceEffectKind    Kind        { get; }
		public TilePosition      Source      { get; }

		/// <summary>Bitmask of the rows the effect touches, one bit per row.</summary>
		public int               Rows        { get; }

		public string            SnapshotKey { get; }

		/// <summary>
		/// False whenever this effect has no source, even if the other has none either.
		/// </summary>
		public bool SameSource(PaceEffect other)
		{
			return Source != null && Source.Equals(other.Source);
		}
		}
}
