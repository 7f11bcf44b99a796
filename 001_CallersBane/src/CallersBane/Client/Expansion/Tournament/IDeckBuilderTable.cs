using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Tournament
{
	/// <summary>
	/// Narrow UI port for the deck builder: the cards on the table, the loaded deck, and a
	/// <c>Message</c> that saves a deck.</summary>
	public interface IDeckBuilderTable
	{
		IEnumerable<Card> TableScrolls { get; }

		string LoadedDeckName { get; }

		void ShowSavedDecks();
		void ClearTable();
		void AddScrolls();
		void ShowScrolls(IList<Card> scrolls);
		void ShowCollection(IList<Card> scrolls);

		/// <summary>
		/// The returned message is what ITournamentDeckHub.CheckIn takes as its deckSave.
		/// </summary>
		Message DeckSave(string name, IEnumerable<Card> scrolls);
	}
}
