using System;
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.DeckFilters
{
	// The dropdown's layout: Description (free text), then Cost and Scroll kind as plain
	// rows, then the less-used filters behind accordion headers (one open at a time).
	// Nothing scrolls; the panel grows to fit. Kind is a wrapping row of tick boxes.
	public sealed class DeckFilterPanel
	{
		// Width of a digit glyph relative to its height.
		private const float DigitAspect = 0.7f;

		// Tick-box art is drawn at this multiple of its slot.
		private const float CheckboxArtScale = 2f;

		// One open at a time keeps the dropdown short.
		private static readonly string[] AccordionNames = { "Attack", "Health", "Countdown", "Tier", "Rarity", "Type", "Flavour" };
		private const int Closed = -1;
		/// <summary>
		/// These must match the positions in AccordionNames; other rows go to Stats.
		/// </summary>
		private const int RarityRow = 4, TypeRow = 5, FlavourRow = 6;

		// Texture coordinates of the minus art's gold fill and the dark rim around it.
		private static readonly Rect MinusGold = new Rect(0.21428572f, 0.4625f, 0.5714286f, 0.075f);
		private static readonly Rect MinusEdge = new Rect(0.21428572f, 0.3625f, 0.5714286f, 0.05f);

		private readonly DeckFilterQuery query;
		private readonly DeckFilterStyles styles;
		private float rowHeight, pad, height;
		private int openRow = Closed;

		public DeckFilterPanel(DeckFilterQuery query, DeckFilterStyles styles)
		{
			this.query = query;
			this.styles = styles;
		}

		// Draws the panel below anchor and returns the area it covers.
		public Rect Draw(Rect anchor)
		{
			rowHeight = anchor.height;
			pad = rowHeight * 0.3f;
			styles.Size(rowHeight);
			var width = Mathf.Max(anchor.width, Screen.height * 0.5f);
			// The height from the previous frame is used, since it is only known once all rows are
			// laid out; the first frame draws zero height.
			var box = new Rect(anchor.x, anchor.yMax, width, height);
			GUI.DrawTexture(box, styles.Background);

			var y = box.y + pad * 0.5f;
			var frame = new Rect(box.x + pad, 0, box.width - 2 * pad, rowHeight);

			y = Header(frame, y, "Description");
			query.Description.Text = GUI.TextField(At(frame, y), query.Description.Text, styles.TextField);
			y += rowHeight + pad;

			y = Header(frame, y, "Cost", query.Cost.Describe());
			y = NumberButtons(At(frame, y), query.Cost) + pad;
			y = Header(frame, y, "Scroll kind");
			y = Kinds(At(frame, y)) + pad;

			for (var row = 0; row < AccordionNames.Length; row++)
			{
				y = AccordionHeader(At(frame, y), row);
				if (row == openRow) y = AccordionContent(At(frame, y), row) + pad;
			}

			// Stored for the next frame's background.
			height = y + pad * 0.5f - box.y;
			box.height = height;
			return box;
		}

		private Rect At(Rect inner, float y)
		{
			return new Rect(inner.x, y, inner.width, rowHeight);
		}

		private float Header(Rect inner, float y, string caption, string value = "")
		{
			var row = new Rect(inner.x - pad * 0.5f, y, inner.width + pad, rowHeight);
			GUI.Box(row, GUIContent.none, styles.Row);
			var label = Inset(row);
			GUI.Label(label, caption, styles.Caption);
			GUI.Label(label, value, styles.Value);
			return y + rowHeight;
		}

		// A header row that opens or closes its accordion, showing the current choice beside the arrow.
		private float AccordionHeader(Rect rect, int row)
		{
			var frame = new Rect(rect.x - pad * 0.5f, rect.y, rect.width + pad, rect.height);
			var open = row == openRow;
			var clicked = GUI.Button(frame, GUIContent.none, open ? styles.RowHover : styles.Row);
			var label = Inset(frame);
			GUI.Label(label, AccordionNames[row], styles.Caption);

			var arrowSize = frame.height * 0.8f;
			label.width -= arrowSize + pad * 0.5f;
			GUI.Label(label, Choice(row), styles.Value);
			GUI.DrawTexture(new Rect(frame.xMax - arrowSize - pad * 0.3f, frame.center.y - arrowSize * 0.5f, arrowSize, arrowSize),
				open ? styles.ArrowUp : styles.ArrowDown);

			// Clicking the open header closes it; any other header replaces it, so only one opens
			// at a time.
			if (clicked) openRow = open ? Closed : row;
			return rect.y + rowHeight + pad * 0.3f;
		}

		private float AccordionContent(Rect rect, int row)
		{
			switch (row)
			{
				case RarityRow:
					return TextButtons(rect, query.Rarity);
				case TypeRow:
					query.Type.Text = GUI.TextField(rect, query.Type.Text, styles.TextField);
					return rect.yMax;
				case FlavourRow:
					query.Flavour.Text = GUI.TextField(rect, query.Flavour.Text, styles.TextField);
					return rect.yMax;
				default:
					// The remaining rows index Stats, so the first four accordion names must match
					// Stats order.
					return NumberButtons(rect, query.Stats[row]);
			}
		}

		private string Choice(int row)
		{
			switch (row)
			{
				case RarityRow: return query.Rarity.SelectedLabel;
				case TypeRow: return Quoted(query.Type);
				case FlavourRow: return Quoted(query.Flavour);
				default: return query.Stats[row].Describe();
			}
		}

		private static string Quoted(TextFilter filter)
		{
			return filter.IsSet ? "\"" + string.Join(" ", filter.Words) + "\"" : "";
		}

		// One button per value; the top one reads as "or more" where the filter allows it.
		private float NumberButtons(Rect rect, NumberFilter filter)
		{
			var count = filter.Top - filter.First + 1;
			var side = rect.height;
			var wide = side * 1.25f;
			// With a single value count - 1 is zero; the buttons are spread so the last ends at
			// the right edge.
			var spacing = (rect.width - wide) / (count - 1);
			for (var i = filter.First; i <= filter.Top; i++)
			{
				var button = new Rect(rect.x + (i - filter.First) * spacing, rect.y, wide, side);
				var selected = filter.IsSelected(i);
				if (GUI.Button(button, GUIContent.none, selected ? styles.Selected : styles.Button)) filter.Click(i);
				// The top button always shows a plus where it means "or more", and a selected
				// button shows one when the filter is in "or more" mode.
				var plus = i == filter.Top && filter.TopIsOrMore || selected && filter.OrMore;
				DrawNumber(button, i, plus);
			}
			return rect.yMax;
		}

		private void DrawNumber(Rect button, int number, bool plus)
		{
			var digit = button.height * 0.62f;
			var textWide = digit * DigitAspect;
			var plusWidth = plus ? digit * 0.55f : 0;
			var left = button.center.x - (textWide + plusWidth) * 0.5f;
			var glyph = new Rect(left, button.center.y - digit * 0.5f, textWide, digit);
			GUI.DrawTexture(glyph, DeckFilterStyles.Digit(number));
			if (plus) DrawPlus(new Vector2(glyph.xMax + plusWidth * 0.5f, button.center.y), plusWidth);
		}

		// A gold cross over a slightly larger dark one, cut from the minus art's fill and rim.
		private void DrawPlus(Vector2 centre, float size)
		{
			var thickness = size * 0.24f;
			var rim = thickness * 0.45f;
			// The dark cross is larger by the rim on every side so a dark edge shows around the
			// gold.
			DrawCross(centre, size + 2 * rim, thickness + 2 * rim, MinusEdge);
			DrawCross(centre, size, thickness, MinusGold);
		}

		private void DrawCross(Vector2 centre, float length, float thickness, Rect texCoords)
		{
			GUI.DrawTextureWithTexCoords(new Rect(centre.x - length * 0.5f, centre.y - thickness * 0.5f, length, thickness), styles.Minus, texCoords);
			GUI.DrawTextureWithTexCoords(new Rect(centre.x - thickness * 0.5f, centre.y - length * 0.5f, thickness, length), styles.Minus, texCoords);
		}

		private float TextButtons(Rect rect, ChoiceFilter filter)
		{
			var count = filter.Labels.Count;
			var gap = pad;
			var width = (rect.width - gap * (count - 1)) / count;
			for (var i = 0; i < count; i++)
				if (GUI.Button(new Rect(rect.x + i * (width + gap), rect.y, width, rect.height),
					filter.Labels[i], filter.Selected == i ? styles.Selected : styles.Button))
					filter.Toggle(i);
			return rect.yMax;
		}

		// Tick boxes for the scroll kinds, all on one line when they fit, two to a line otherwise.
		private float Kinds(Rect rect)
		{
			var filter = query.Kind;
			var tick = rect.height * 0.55f;
			var gap = pad * 0.5f;
			var widths = new float[filter.Labels.Count];
			for (var i = 0; i < widths.Length; i++)
				widths[i] = tick + gap + styles.Label.CalcSize(new GUIContent(filter.Labels[i])).x;
			// All kinds go on one line only when their widths plus gaps fit; otherwise two per
			// line.
			var perLine = widths.Sum() + pad * (widths.Length - 1) <= rect.width ? widths.Length : 2;
			var lines = (widths.Length + perLine - 1) / perLine;
			for (var line = 0; line < lines; line++)
			{
				var first = line * perLine;
				var count = Mathf.Min(perLine, widths.Length - first);
				var used = widths.Skip(first).Take(count).Sum();
				// A lone cell on a line gets no spacing and stays at the left.
				var spacing = count > 1 ? (rect.width - used) / (count - 1) : 0;
				var x = rect.x;
				for (var i = first; i < first + count; i++)
				{
					var cell = new Rect(x, rect.y + line * rect.height, widths[i], rect.height);
					if (GUI.Button(cell, GUIContent.none, GUIStyle.none)) filter.Toggle(i);
					var selected = filter.Selected == i;
					var art = tick * CheckboxArtScale;
					// The art is drawn twice the slot's size, centred on the tick.
					GUI.DrawTexture(new Rect(cell.x + tick * 0.5f - art * 0.5f, cell.center.y - art * 0.5f, art, art),
						selected ? styles.CheckboxOn : styles.CheckboxOff);
					GUI.Label(new Rect(cell.x + tick + gap, cell.y, cell.width - tick - gap, cell.height),
						filter.Labels[i], selected ? styles.Caption : styles.Label);
					x += widths[i] + spacing;
				}
			}
			return rect.y + lines * rect.height;
		}

		private Rect Inset(Rect row)
		{
			return new Rect(row.x + pad * 0.5f, row.y, row.width - pad, row.height);
		}
	}
}
