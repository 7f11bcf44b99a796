using System;

namespace CallersBane.Client.Expansion.Campaign
{
	/// <summary>
	/// A speaker's name, split into name and title at its first comma when it does not fit the room.
	/// </summary>
	public sealed class NamePlate
	{
		public NamePlate(string name, string title)
		{
			Name = name;
			Title = title;
		}

		public string Name { get; }

		public string Title { get; }

		public static NamePlate For(string speaker, Func<string, float> width, float room)
		{
			if (width == null) throw new ArgumentNullException(nameof(width));
			// Short names, and null or empty ones, pass through untouched with no title.
			if (string.IsNullOrEmpty(speaker) || width(speaker) <= room) return new NamePlate(speaker, null);
			var comma = speaker.IndexOf(", ", StringComparison.Ordinal);
			// A comma at position 0 would leave an empty name, so it stays whole like a name with
			// no comma.
			if (comma <= 0) return new NamePlate(speaker, null);
			// The title skips the comma and its following space.
			return new NamePlate(speaker.Substring(0, comma), speaker.Substring(comma + 2));
		}
	}
}
