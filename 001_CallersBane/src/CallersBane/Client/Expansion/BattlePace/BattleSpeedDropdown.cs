using System;
using UnityEngine;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>The battle speed setting as a labelled dropdown for the preference menus.</summary>
	public sealed class BattleSpeedDropdown : IDisposable
		{
		private const string Label = "Speed vs AI";

		private readonly SvEnum<BattleSpeed> setting;
		private readonly Dropdown            dropdown;

		public BattleSpeedDropdown(SvEnum<BattleSpeed> setting, GUISkin skin)
		{
			this.setting = setting;

			dropdown = new GameObject("BattleSpeedDropdown").AddComponent<Dropdown>();

			// The items are the enum's names, so SetSelectedItem can match
			// setting.value.ToString() and OnChanged can parse a selection back.
			dropdown.Init(
				Enum.GetNames(typeof(BattleSpeed)),
				4f,
				/* dropDown */ true,
				/* buttonless */ false,
				14);

			dropdown.SetEnabled(true);

			dropdown.SetSkin(skin);

			dropdown.SetSelectedItem(setting.value.ToString());
			dropdown.DropdownChangedEvent += OnChanged;
		}

		/// <summary>Draws the label and the dropdown in the caller's rectangles.</summary>
		public void Draw(Rect labelRect, Rect dropdownRect)
		{
			GUI.Label(labelRect, Label);
			dropdown.SetRect(dropdownRect);
		}

		public void Dispose()
		{
			// Unhooks the handler so later changes no longer write to the setting.
			dropdown.DropdownChangedEvent -= OnChanged;
		}

		private void OnChanged(int selectedIndex, string selection)
		{
			// Enum.Parse throws on a name that is not a BattleSpeed; the items come only from the
			// enum's names.
			setting.value = (BattleSpeed) Enum.Parse(typeof(BattleSpeed), selection);
		}
		}
}
