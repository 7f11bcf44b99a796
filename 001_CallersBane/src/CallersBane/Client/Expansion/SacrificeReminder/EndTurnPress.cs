namespace CallersBane.Client.Expansion.SacrificeReminder
{
	/// <summary>What pressing the end-turn button should do.</summary>
	public enum EndTurnPress
	{
		EndTurn,

		Remind,

		Ignore,
	}
}
