using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;
using static CallersBane.Client.Expansion.Tournament.PanelStyles;

namespace CallersBane.Client.Expansion.Campaign
{
	/// <summary>
	/// The road's room before the first town: the patrons, their boons in plain words, pick one and ride.
	/// </summary>
	internal sealed class PatronScreen
	{
		/// <summary>The smallest font size a fitted style shrinks to.</summary>
		private const int SmallestFont = 10;

		/// <summary>
		/// The least time the chosen patron shows before the road starts.
		/// </summary>
		private const float LeastHold = 1.5f;

		/// <summary>Past this after the road was started, the choice is forgotten.</summary>
		private const float Patience = 15f;

		/// <summary>The panel's styles.</summary>
		private readonly PanelStyles styles;

		/// <summary>
		/// How long the chosen patron shows before the road starts, by patron id.
		/// </summary>
		private readonly System.Func<string, float> hired;

		/// <summary>
		/// Patron id picked on this screen; null while nothing is chosen.
		/// </summary>
		private string chosen;

		/// <summary>
		/// Realtime second at which the road is started for the chosen patron.
		/// </summary>
		private float startAt;

		/// <summary>
		/// Set once StartRoad has been called, so it is called only once per choice.
		/// </summary>
		private bool started;

		public PatronScreen(PanelStyles styles, System.Func<string, float> hired = null)
		{
			this.styles = styles;
			this.hired = hired;
		}

		/// <summary>Forget any pending ride: a fresh campaign starts all over.</summary>
		public void Reset()
		{
			chosen = null;
			started = false;
		}

		public void Draw(Rect area, CampaignModel model, CampaignHub hub)
		{
			var height = Screen.height;
			var time = Time.realtimeSinceStartup;
			var patrons = model.State.patrons ?? new CampaignPatron[0];

			// Start the road once the chosen patron has shown long enough.
			if (chosen != null && !started && time >= startAt)
			{
				started = true;
				// Started from Draw, so the road begins only while this screen keeps being drawn.
				hub.StartRoad(chosen);
			}
			else if (started && time >= startAt + Patience)
			{
				// The choice clears only after the road has been started and the patience runs
				// out.
				Reset();
			}

			var chosenPatron = chosen == null ? null : patrons.FirstOrDefault(p => p.id == chosen);
			var top = area.y + (chosenPatron == null
				? styles.SectionHeading(area, "Choose your patron", "Travel the road across the known world. A lost battle ends it.")
				: styles.SectionHeading(area, "Hired by " + chosenPatron.name, "The road begins."));
			// The heading still draws with no patrons, but no cards are laid out, so the width
			// below never divides by zero.
			if (patrons.Length == 0) return;
			var margin = Screen.width * 0.012f;
			var gap = height * 0.015f;
			// Columns share the area evenly after the margins between them.
			var width = (area.width - margin * (patrons.Length - 1)) / patrons.Length;
			var innerWidth = width - gap * 2;
			// Every open card's boon gets the tallest boon's height, so the cards' bottom sections
			// line up; 0 when no card has a boon.
			var boonHeight = patrons.Where(p => p.open && p.boon != null).Select(p => BoonHeight(p, innerWidth)).DefaultIfEmpty(0).Max();
			for (var i = 0; i < patrons.Length; i++)
			{
				var patron = patrons[i];
				var rect = new Rect(area.x + i * (width + margin), top, width, area.yMax - top);
				// The chosen card is highlighted as a hovered one is.
				var hovering = chosenPatron == null ? patron.open && rect.Contains(Event.current.mousePosition) : (object)patron == chosenPatron;
				// A closed patron's card uses the plainer border.
				new ScrollsFrame(rect).AddNinePatch(patron.open ? ScrollsFrame.Border.BORDER_2 : ScrollsFrame.Border.BORDER_1, NinePatch.Patches.CENTER).Draw();
				if (hovering)
				{
					var glow = new Color(Gold.r, Gold.g, Gold.b, 0.1f);
					Fill(new Rect(rect.x + gap * 0.4f, rect.y + gap * 0.4f, rect.width - gap * 0.8f, rect.height - gap * 0.8f), glow);
					Outline(new Rect(rect.x + gap * 0.4f, rect.y + gap * 0.4f, rect.width - gap * 0.8f, rect.height - gap * 0.8f), 2f, new Color(Gold.r, Gold.g, Gold.b, 0.8f));
				}

				var inner = new Rect(rect.x + gap, rect.y + gap, rect.width - gap * 2, rect.height - gap * 2);
				DrawCard(inner, patron, boonHeight);
				// The cards not chosen are dimmed.
				if (chosenPatron != null && (object)patron != chosenPatron)
					Fill(rect, new Color(0f, 0f, 0f, 0.55f));
				// Clicking works only before a choice, and only on open cards; the invisible
				// button covers the whole card.
				if (chosenPatron == null && patron.open && GUI.Button(rect, GUIContent.none, GUIStyle.none))
				{
					App.AudioScript.PlaySFX("Sounds/pelrerex/UI/ui_button_click");
					chosen = patron.id;
					started = false;
					// The road waits at least LeastHold even when the supplied time is shorter or
					// there is none.
					startAt = time + Mathf.Max(LeastHold, hired == null ? 0f : hired(patron.id));
				}
			}
		}

		/// <summary>A rectangle's outline, drawn as four fills.</summary>
		private static void Outline(Rect r, float thickness, Color color)
		{
			Fill(new Rect(r.x, r.y, r.width, thickness), color);
			Fill(new Rect(r.x, r.yMax - thickness, r.width, thickness), color);
			Fill(new Rect(r.x, r.y, thickness, r.height), color);
			Fill(new Rect(r.xMax - thickness, r.y, thickness, r.height), color);
		}

		/// <summary>
		/// One patron card, bottom-anchored so the boon's height is the only thing that differs between them. The patron's faction emblem leads the name line.
		/// </summary>
		private void DrawCard(Rect inner, CampaignPatron p, float boonHeight)
		{
			var height = Screen.height;
			var gap = height * 0.01f;
			var bottom = inner.yMax;
			// Cards are filled from the bottom up: notice, boon, kept cards, then the blurb takes
			// the room left at the top.
			if (!p.open)
			{
				var line = LineHeight(styles.Caption);
				GUI.Label(new Rect(inner.x, bottom - line, inner.width, line), "Not hiring yet", styles.Caption);
				bottom -= line + gap;
			}

			if (p.open && p.boon != null)
			{
				var boon = new Rect(inner.x, bottom - boonHeight, inner.width, boonHeight);
				DrawBoon(boon, p);
				bottom = boon.y - gap;
			}

			if (p.open && p.kept != null && p.kept.Length > 0)
			{
				var line = KeptLine(p.kept);
				var lineHeight = styles.Small.CalcHeight(new GUIContent(line), inner.width);
				GUI.Label(new Rect(inner.x, bottom - lineHeight, inner.width, lineHeight), line, styles.Small);
				bottom -= lineHeight + gap;
			}

			var y = inner.y;
			// The patron's card portrait; a locked patron's is covered.
			y += CardFace.Portrait(new Rect(inner.x, y, inner.width, inner.height * 0.32f), p.name, CardFace.Type(p.cardTypeId), !p.open).height + gap;
			var headerStyle = Fit(styles.Heading, p.name, inner.width);
			var headerLine = LineHeight(headerStyle);
			// The emblem follows the fitted name line but never grows past the unshrunk heading
			// line.
			var emblem = Mathf.Min(headerLine, LineHeight(styles.Heading)) * 0.95f;
			ResourceIcon.DrawEmblem(new Rect(inner.x, y + (headerLine - emblem) / 2, emblem, emblem), ResourceIcon.Of(p.faction));
			var textX = inner.x + emblem + height * 0.008f;
			// Fitted again because the emblem narrows the room the name has.
			var name = Fit(headerStyle, p.name, inner.xMax - textX);
			GUI.Label(new Rect(textX, y, inner.xMax - textX, headerLine), p.name, name);
			y += headerLine + height * 0.004f;
			Rule(new Rect(inner.x, y, inner.width, 1f), p.open ? 0.45f : 0.2f);
			y += gap;
			// When the top items already reach the bottom sections, the blurb is left out.
			if (!string.IsNullOrEmpty(p.hire) && bottom > y)
			{
				// Fitted to the room left, never clipped.
				var hireStyle = Fit(styles.Text, p.hire, inner.width, bottom - y, true);
				GUI.Label(new Rect(inner.x, y, inner.width, bottom - y), p.hire, hireStyle);
			}
		}

		/// <summary>
		/// The room the boon needs at this width: its label, then its icon beside its name and caption, whichever is taller -- the same height <see cref="DrawBoon"/> fits.
		/// </summary>
		private float BoonHeight(CampaignPatron p, float width)
		{
			var icon = BoonIcon();
			var text = width - icon - Screen.height * 0.01f;
			// Must measure the same widths DrawBoon uses, or the fixed boon height would clip.
			var lines = styles.Small.CalcHeight(new GUIContent(p.boon), text) + styles.DimText.CalcHeight(new GUIContent(p.boonText ?? ""), text);
			return LineHeight(styles.Dim) + Screen.height * 0.006f + Mathf.Max(icon, lines);
		}

		/// <summary>The boon icon's size, likewise shared with the fit.</summary>
		private float BoonIcon()
		{
			return LineHeight(styles.Small) * 2.4f;
		}

		/// <summary>The boon: its icon, its name and what it does.</summary>
		private void DrawBoon(Rect area, CampaignPatron p)
		{
			var labelHeight = LineHeight(styles.Dim);
			GUI.Label(new Rect(area.x, area.y, area.width, labelHeight), "Boon", styles.Dim);
			Rule(new Rect(area.x, area.y + labelHeight, area.width, 1f), 0.3f);
			var top = area.y + labelHeight + Screen.height * 0.006f;
			var icon = BoonIcon();
			// The icon draws only on repaint, not on layout or input passes.
			if (UnityEngine.Event.current.type == EventType.Repaint)
				RelicIcon.Draw(new Rect(area.x, top, icon, icon), new CampaignRelic { id = p.boonId, name = p.boon, text = p.boonText }, true, false);
			var textX = area.x + icon + Screen.height * 0.01f;
			var textWidth = area.xMax - textX;
			var nameHeight = styles.Small.CalcHeight(new GUIContent(p.boon), textWidth);
			var bright = styles.Small.normal.textColor;
			// The shared style's colour is borrowed for the name and put back at once.
			styles.Small.normal.textColor = Bright;
			GUI.Label(new Rect(textX, top, textWidth, nameHeight), p.boon, styles.Small);
			styles.Small.normal.textColor = bright;
			if (!string.IsNullOrEmpty(p.boonText))
				GUI.Label(new Rect(textX, top + nameHeight, textWidth, area.yMax - top - nameHeight), p.boonText, styles.DimText);
		}

		/// <summary>A copy of the style, shrunk until the text fits the width (or the height, when wrapping).</summary>
		private static GUIStyle Fit(GUIStyle style, string text, float width, float height = 0f, bool wrap = false)
		{
			var fitted = new GUIStyle(style) { wordWrap = wrap, clipping = TextClipping.Clip };
			var content = new GUIContent(text ?? "");
			// A style with no set size gets one from its line height, at least SmallestFont.
			if (fitted.fontSize <= 0) fitted.fontSize = Mathf.Max(SmallestFont, Mathf.RoundToInt(LineHeight(style) * 0.8f));
			while (fitted.fontSize > SmallestFont && (wrap ? fitted.CalcHeight(content, width) > height : fitted.CalcSize(content).x > width)) fitted.fontSize--;
			return fitted;
		}

		/// <summary>
		/// The cards kept from the last road, each named once with its count.
		/// </summary>
		private static string KeptLine(int[] kept)
		{
			var names = new List<string>();
			foreach (var group in kept.GroupBy(c => c))
			{
				// Ids with no known card read as "a scroll".
				var name = CardFace.Type(group.Key)?.name ?? "a scroll";
				// Grouped cards keep the order each id first appears in, e.g. [3,5,3] gives
				// name-of-3 x2, then name-of-5.
				names.Add(group.Count() > 1 ? name + " x" + group.Count() : name);
			}

			return "From your last road: " + string.Join(", ", names);
		}
	}
}
