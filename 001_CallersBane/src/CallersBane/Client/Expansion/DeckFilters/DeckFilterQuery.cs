/*
 * Holds the deck filter state that the dropdown edits, and turns it into a search string and a
 * list of removable plaques. ChoiceFilter keeps one selected index per choice filter.
 * DeckFilterQuery owns one instance of each filter, and ToSearchString, Plaques and ClearFilters
 * walk them in the same order: description, cost, kind, the stats, rarity, type, flavour. The name
 * is kept apart: it feeds the search string, never produces a plaque and survives ClearFilters.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.DeckFilters
{
	public sealed class ChoiceFilter
	{
		/// <summary>
		/// Search values parallel to Labels; the index picked in Labels is the one read here, so
		/// both arrays need the same length.
		/// </summary>
		private readonly string[] values;

		public ChoiceFilter(string key, string[] labels, string[] values)
		{
			Key = key;
			Labels = labels;
			this.values = values;
		}

		public string Key { get; }
		public IReadOnlyList<string> Labels { get; }
		/// <summary>
		/// -1 means nothing is selected; any other value is an index into both Labels and values.
		/// </summary>
		public int Selected { get; private set; } = -1;

		public bool IsSet
		{
			get { return Selected >= 0; }
		}

		public string SelectedLabel
		{
			get { return IsSet ? Labels[Selected] : string.Empty; }
		}

		// The filter's search term, or null when nothing is selected.
		public string Term
		{
			get { return IsSet ? Key + ":" + values[Selected] : null; }
		}

		public void Toggle(int index)
		{
			// Clicking the selected entry again deselects it, and clicking another replaces it.
			// For the rarity filter, Toggle(1) makes Term "r:uncommon" and a second Toggle(1)
			// makes it null.
			Selected = Selected == index ? -1 : index;
		}

		public void Clear()
		{
			Selected = -1;
		}
	}

	// The settable filters as data, apart from layout: the dropdown draws them.
	public sealed class DeckFilterQuery
	{
		public NumberFilter Cost { get; } = new NumberFilter("c", "Cost", 0, 7, true, true);
		public ChoiceFilter Kind { get; } = new ChoiceFilter("t", Kinds, new[] { "creature", "structure", "spell", "enchantment" });
		public NumberFilter Attack { get; } = new NumberFilter("ap", "Attack", 0, 5, true, true);
		public NumberFilter Health { get; } = new NumberFilter("hp", "Health", 0, 5, true, true);
		public NumberFilter Countdown { get; } = new NumberFilter("cd", "Countdown", 0, 5, true, false);
		public NumberFilter Tier { get; } = new NumberFilter("l", "Tier", 1, 3, false, true);
		public ChoiceFilter Rarity { get; } = new ChoiceFilter("r", Rarities, new[] { "common", "uncommon", "rare" });

		// The accordion's number filters, in its row order.
		public IReadOnlyList<NumberFilter> Stats { get; }
		public TextFilter Description { get; } = new TextFilter("d", "Text");
		public TextFilter Type { get; } = new TextFilter("t", "Type");
		public TextFilter Flavour { get; } = new TextFilter("fl", "Flavour");

		private static readonly string[] Kinds = { "Creatures", "Structures", "Spells", "Enchantments" };
		// Key under which each word of the name is searched.
		private const string AnyKey = "any";

		public DeckFilterQuery()
		{
			// Set here because the field initialisers have already created Attack, Health,
			// Countdown and Tier. The panel reads this list by accordion row, so rows 0 to 3 must
			// keep this order.
			Stats = new[] { Attack, Health, Countdown, Tier };
		}
		private static readonly string[] Rarities = { "Common", "Uncommon", "Rare" };

		/// <summary>
		/// Builds the whole plaque list to answer, so a name on its own never counts as a filter.
		/// </summary>
		public bool HasFilters
		{
			get { return Plaques().Count > 0; }
		}

		public string Name { get; set; } = string.Empty;

		// The name's words as any-terms, followed by the terms of every set filter.
		public string ToSearchString()
		{
			// Each word of the name becomes its own any: term, ahead of all filter terms.
			var terms = new List<string>(TextFilter.SplitWords(Name).Select(delegate (string word) { return AnyKey + ":" + word; }));
			terms.AddRange(Description.Terms);
			AddTerm(terms, Cost.Term);
			AddTerm(terms, Kind.Term);
			foreach (var stat in Stats) AddTerm(terms, stat.Term);
			AddTerm(terms, Rarity.Term);
			terms.AddRange(Type.Terms);
			terms.AddRange(Flavour.Terms);
			return string.Join(" ", terms);
		}

		// One removable plaque per active filter.
		public IReadOnlyList<FilterPlaque> Plaques()
		{
			var plaques = new List<FilterPlaque>();
			AddWords(plaques, Description);
			AddNumber(plaques, Cost);
			if (Kind.IsSet) plaques.Add(new FilterPlaque(Kind.SelectedLabel, Kind.Clear));
			foreach (var filter in Stats) AddNumber(plaques, filter);
			if (Rarity.IsSet) plaques.Add(new FilterPlaque(Rarity.SelectedLabel, Rarity.Clear));
			AddWords(plaques, Type);
			AddWords(plaques, Flavour);
			return plaques;
		}

		// Clears every filter the dropdown can set, keeping the name.
		public void ClearFilters()
		{
			Description.Clear();
			Cost.Clear();
			Kind.Clear();
			foreach (var filter in Stats) filter.Clear();
			Rarity.Clear();
			Type.Clear();
			Flavour.Clear();
		}

		// Clears the name as well.
		public void ClearAll()
		{
			Name = string.Empty;
			ClearFilters();
		}

		private static void AddTerm(List<string> terms, string term)
		{
			if (term != null) terms.Add(term);
		}

		private static void AddNumber(List<FilterPlaque> plaques, NumberFilter filter)
		{
			if (filter.IsSet) plaques.Add(new FilterPlaque(filter.Name + " " + filter.Describe(), filter.Clear));
		}

		private static void AddWords(List<FilterPlaque> plaques, TextFilter filter)
		{
			// Distinct gives one plaque per different word, and each plaque's removal closes over
			// its own filter and word.
			foreach (var word in filter.Words.Distinct())
				plaques.Add(new FilterPlaque(filter.Name + " \"" + word + "\"", delegate { filter.RemoveWord(word); }));
		}
	}
}
