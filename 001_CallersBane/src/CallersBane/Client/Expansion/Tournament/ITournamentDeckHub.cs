namespace CallersBane.Client.Expansion.Tournament
{
	public enum TournamentDeckMode
	{
		CheckIn,
		Swap,
		View,
	}

	/// <summary>Narrow UI port for a tournament's deck operations.</summary>
	public interface ITournamentDeckHub
	{
		TournamentModel Model { get; }

		void CheckIn(Message deckSave, string deck, string[] sideboard);
		void Swap(string[] deck, string[] sideboard);
		void Ready();
		void OpenPanel();
	}
}
