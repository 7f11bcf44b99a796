using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// Common superclass for <see cref="Setup"/>s that are applied exactly once
	/// when a specific <see cref="Unit"/> is creatured. (Note that units start
	/// faded in, and so creation is not the only instance in which
	/// <c>OnAppear()</c> is called. As such, <c>OnAppear()</c> could be called
	/// multiple times for a unit in one game.)
	/// </summary>
	public abstract class UnitSetup : Setup {
		/// <summary>
		/// Decides which units this setup applies to; see CanApplyTo.
		/// </summary>
		private readonly UnitFilter unitFilter;

		protected UnitSetup(UnitFilter unitFilter) {
			this.unitFilter = unitFilter;
		}

		/// <summary>
		/// Invoked after a unit is appeared on the board.
		/// </summary>
		public abstract List<Effect> OnUnitCreated(Unit unit);

		/// <summary>
		/// Determines whether this <see cref="UnitSetup"/> can be applied to
		/// the target <see cref="Unit"/>.
		/// </summary>
		/// <returns>
		/// Whether this unit setup can be applied to the target unit.
		/// </returns>
		public bool CanApplyTo(Unit unit) {
			// The pipe checks this before every OnUnitCreated call, so subclasses need not filter.
			return unitFilter.Include(unit);
		}

		/// <summary>
		/// An adapter method that will create a <see cref="SetupEnchantment"/>
		/// and buff the specified <see cref="Unit"/>.
		/// </summary>
		protected static List<Effect> Buff(Unit unit, Rule rule) {
			// All helpers buff with the unit's own card as the source.
			return EnchantmentRule.BuffUnit(new SetupEnchantment(rule), unit, unit.Card);
		}

		protected static List<Effect> Buffs(Unit unit, params Rule[] rules) {
			// Groups several rules under one enchantment on the unit.
			return EnchantmentRule.BuffUnit(new SetupEnchantment(rules), unit, unit.Card);
		}

		protected static List<Effect> InfoBuff(Unit unit, Rule rule) {
			// Shows the rule as an info enchantment only.
			return EnchantmentRule.BuffUnit(new SetupInfoEnchantment(rule), unit, unit.Card);
		}

		protected static List<Effect> InfoBuff(Unit unit, string name, string desc) {
			return EnchantmentRule.BuffUnit(new StaticInfoEnchantment(name, desc), unit, unit.Card);
		}

		/// <summary>
		/// A shim for <see cref="SetupMap"/> classes to use as an enchantment.
		/// </summary>
		[SetupClass]
		public class StaticInfoEnchantment : EnchantmentRule {
			private readonly EnchantmentInfo info;

			/// <summary>
			/// Both texts go through DescBuilder, so placeholders such as ${CD} are replaced.
			/// </summary>
			public StaticInfoEnchantment(string name, string desc) {
				this.info = new EnchantmentInfo(new DescBuilder().Replace(name),
					new DescBuilder().Replace(desc), EnchantmentType.BUFF);
			}

			/// <summary>
			/// Does nothing to the unit; it only carries a label and description.
			/// </summary>
			protected override List<Effect> Enchant(Unit unit) {
				return new List<Effect>();
			}

			public override EnchantmentInfo GetEnchantmentInfo() {
				return info;
			}
		}
	}
}
