namespace CallersBane.Gameplay {
	/// <summary>
	/// Abstract superclass for <see cref="Setup"/> types that are used to
	/// configure a <see cref="TurnTimer"/>.
	/// </summary>
	public abstract class TimerSetup : Setup {


		/// <summary>
		/// Called once per player, so each call must return a timer whose state suits that player.
		/// </summary>
		public abstract TurnTimer Create();
		public abstract string Describe();
	}
}
