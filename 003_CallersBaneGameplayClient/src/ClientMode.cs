namespace CallersBane.Gameplay.Client
{
	/// <summary>How the client takes part in a game.</summary>
	public enum ClientMode
	{
		/// <summary>
		/// Values are explicit, so renumbering changes any stored or sent mode.
		/// </summary>
		Play = 0,
		Spectate = 1,
		Replay = 2,
	}
}
