/*
 * Answers whether a key was marked, and marks keys.
 */
namespace CallersBane.Client.Expansion.Campaign
{
	public interface ISeenLines
	{
		bool Seen(string key);
		void Mark(string key);
	}
}
