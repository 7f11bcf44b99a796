using System;
using UnityEngine;

namespace CallersBane.Client.Expansion.Arena
{
	/// <summary>The arena menu's button, with an optional help button in its corner.</summary>
	public sealed class ArenaButton
	{
		public enum Clicked
		{
			None,
			Button,
			Help,
		}

		private static readonly Color LineColour = ColorUtil.FromHex24(0xDAC986u);

		private readonly string folder;
		private GUIStyle face;
		private GUIStyle help;
		private readonly GUIContent content = new GUIContent();

		public ArenaButton(string folder)
		{
			this.folder = folder;
		}

		public Clicked Draw(Rect rect, bool withHelp)
		{
			// Both styles are built together on the first Draw and kept, so face alone is checked.
			if (face == null)
			{
				// The button's pictures load from Resources under the folder; the help icon loads
				// through ResourceManager.
				face = Style(folder + "/arena_button_", Resources.Load<Texture2D>);
				help = Style("Icons/menu_help_btn_", ResourceManager.LoadTexture);
			}

			// The help button takes its click before the button beneath it, and is drawn
			// again afterwards so that it shows on top.
			bool helpClicked = withHelp && GUI.Button(HelpRect(rect), string.Empty, help);
			bool buttonClicked = App.GUI.Button(rect, content, face);
			if (withHelp)
				GUI.Button(HelpRect(rect), string.Empty, help);

			// When both report a click, help wins.
			if (helpClicked)
				return Clicked.Help;
			return buttonClicked ? Clicked.Button : Clicked.None;
		}

		/// <summary>Draws the activity marker, glowing when lit, with an optional line of
		/// text across it.</summary>
		public static void Activity(Rect rect, bool lit, string line)
		{
			Rect marker = GeomUtil.cropShare(rect, new Rect(0f, 0.35f, 1f, 0.65f));
			// Width is set to the height to make the marker square.
			marker.width = marker.height;
			GUI.DrawTexture(marker, ResourceManager.LoadTexture("Arena/activity_thing_"));

			if (lit)
			{
				GUI.color = new Color(1f, 1f, 1f, TimeUtil.sin01ForSpeed(2f));
				GUI.DrawTexture(marker, ResourceManager.LoadTexture("Arena/activity_thing_on_only_glow"));
				// Reset so later GUI draws are not faded by the pulse.
				GUI.color = Color.white;
			}

			if (string.IsNullOrEmpty(line))
				return;

			// The label alignment is shared by every label in the skin, so it is restored after
			// drawing the line.
			TextAnchor alignment = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUIUtil.drawShadowText(new Rect(rect.x, marker.y + 0.16f * rect.height, rect.width, marker.height), line, LineColour);
			GUI.skin.label.alignment = alignment;
		}

		private static Rect HelpRect(Rect rect)
		{
			Rect helpRect = GeomUtil.cropShare(rect, new Rect(0.8f, 0f, 0f, 0.7f));
			// The crop has zero width; taking the height makes the help button square.
			helpRect.width = helpRect.height;
			return helpRect;
		}

		private static GUIStyle Style(string pictures, Func<string, Texture2D> load)
		{
			// Hover uses the "mo" suffix and pressed uses "d".
			return new GUIStyle
			{
				normal = { background = load(pictures) },
				hover  = { background = load(pictures + "mo") },
				active = { background = load(pictures + "d") },
			};
		}
	}
}
