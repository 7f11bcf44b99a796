using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	/// <summary>
	/// the extra information one must have to edit a card,
	/// beyond what's available via JavaCardAccess's interface and ContentBuilder
	/// </summary>
	public sealed class ContentEntry
	{
		public string Source;
		public bool Enabled = true;
		public string Modify;
		public string CopyOf;
		public Dictionary<string, object> Row;
		public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
		public readonly List<Dictionary<string, object>> RuleDescs = new List<Dictionary<string, object>>();
		public readonly Dictionary<string, string> Keywords = new Dictionary<string, string>();

		/// <summary>
		/// A card counts as new exactly when it does not modify an existing one.
		/// </summary>
		public bool IsNewCard => Modify == null;
		/// <summary>
		/// Name lookup order is the row's name, then the name field, then the name of the card
		/// being modified. If the row has no string name, the result is null.
		/// </summary>
		public string Name => Row != null ? Row["name"] as string : (Fields.TryGetValue("name", out var v) ? v as string : Modify);
	}
}
