namespace CallersBane.Client.Expansion.BattlePace
{
	public enum BattleSpeed
		{
		/// <summary>The game's own pacing throughout.</summary>
		Normal,

		/// <summary>
		/// Used only where neither the game type nor a replay decides: tutorials and replays ignore
		/// it, and multiplayer is always Fast.
		/// </summary>
		Fast,
		}
}
