/*
 * Applies a named buff to each unit the filter admits when that unit is created. The constructor
 * resolves the name once through the nested BuffUnit: if it names a card, each created unit gets a
 * fresh token enchantment from that card; otherwise the name must resolve to an EventRule class,
 * which is instantiated per unit, added to the unit's rules if it accepts the unit, and shown as a
 * static info buff. Any failure while buffing is rethrown as an InvalidOperationException that
 * keeps only the inner message.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>buff_created</c> <see cref="Setup"/>. This is a common way to
	/// apply enchantments to units on creation.
	/// <para>
	/// Use by adding <c>buff_created:$unit_filter:$enchantment_name</c> to the
	/// setups, either as a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'buff_created:$unit_filter:$enchantment_name'</c>.
	/// </para>
	/// </summary>
	public class BuffUnitCreatedSetup : UnitSetup {
		private readonly string buffName;
		private readonly Target target;
		private readonly BuffUnit buffUnit;

		public BuffUnitCreatedSetup(Target target, string buffName, CardDatabase cards)
			: base(Targets.UnitFilter(target)) {
			this.buffUnit = new BuffUnit(buffName, cards);
			this.buffName = buffName;
			this.target = target;
		}

		public Target GetTarget() {
			return target;
		}

		public string Describe() {
			return buffName;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			List<Effect> effects = new List<Effect>();
			try {
				effects.AddRange(this.buffUnit.Buff(unit));
			} catch (Exception e) {
				throw new InvalidOperationException("BuffUnitCreated failed: " + e.Message);
			}
			return effects;
		}

		public class BuffUnit {
			private readonly string buffName;
			private readonly CardType cardType;

			public BuffUnit(String buffName, CardDatabase cards) {
				// A null result here means the name is not a card, so it must instead resolve to
				// an EventRule class.
				CardType cardType = cards.FindByNameNoThrow(buffName);
				if (cardType == null) {
					try {
						Type ruleClass = RuleFactory.GetRuleClass(buffName);
						if (!typeof(EventRule).IsAssignableFrom(ruleClass)) {
							throw new InvalidOperationException("Must be either an enchantment card or an EventRule: " + buffName);
						}
					} catch(Exception) {
						throw new InvalidOperationException("Couldn't create buff with name: " + buffName);
					}
				}
				this.buffName = buffName;
				this.cardType = cardType;
			}

			public List<Effect> Buff(Unit unit) {
				List<Effect> effects = new List<Effect>();
				Game game = unit.Game;
				EnchantmentRule rule = CreateEnchantment(game, unit);
				if (rule != null) {
					Card card = rule.Card();
					rule.Init(game, unit.Player(), GameUtil.OpponentFor(unit), card);
					// The enchantment is applied only when, after Init, the unit's tile is in the
					// rule's first selectable set; otherwise no effects are returned.
					if (rule.GetSelectableTiles().Tiles1().Contains(unit.Tile())) {
						effects.AddRange(EnchantmentRule.BuffUnit(rule, unit, card));
					}
				} else {
					// Obscure and obtuse event rules only! Do not use for enchantments.
					EventRule eventRule = (EventRule)Activator.CreateInstance(RuleFactory.GetRuleClass(buffName));
					if (eventRule.CanApplyTo(unit)) {
						eventRule.Init(unit);
						unit.Rules().Add(eventRule);
					}
					EnchantmentRule.BuffUnit(new StaticInfoEnchantment(buffName, "Custom effect: " + buffName), unit, unit.Card);
				}
				return effects;
			}

			private EnchantmentRule CreateEnchantment(Game game, Unit unit) {
				// A null cardType means the constructor accepted the name as an EventRule.
				if (this.cardType == null) {
					return null;
				}
				TokenCard card = new TokenCard(this.cardType, unit.Player().ProfileId);
				SelectableTileRule rule = RuleFactory.CreateSelectableTileRuleFor(game, card);
				return rule as EnchantmentRule;
			}
		}
	}
}
