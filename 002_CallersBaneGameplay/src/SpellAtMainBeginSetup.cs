/*
 * Casts a named spell for one player at the start of that player's main phase, once every N
 * rounds. OnMainBegin returns no effects unless the caster is the active player and the round fits
 * the period. It then builds a token card and picks targets from the rule's selectable tiles. If
 * the targets pass validation, the card is played through the game rules. Any exception is
 * rethrown wrapped with its cause. Describe and GetOrdinal build the player-facing text.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>spell</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>spell:$player:$spell_name:$every_round</c> to the
	/// setups, either as a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'spell:$player:$spell_name:$every_round'</c>.
	/// </para>
	/// </summary>
	public class SpellAtMainBeginSetup : MainBeginSetup {
		private readonly string spellName;
		private readonly Target caster;
		private readonly int everyRound;
		private readonly CardType cardType;
		private readonly int adjustRound;

		public SpellAtMainBeginSetup(Target caster, string spellName, int everyRound, CardDatabase cards)
			: base(caster) {
			// everyRound is the modulus in OnMainBegin, so zero would divide by zero.
			if (everyRound < 1) {
				throw new ArgumentException("For the spell function, the everyRound argument must be 1 or greater.");
			}
			this.caster = caster;
			this.spellName = spellName;
			this.everyRound = everyRound;
			this.cardType = cards.FindByName(spellName);
			// Shifts the period for the non-P1 caster by one round.
			this.adjustRound = caster != Target.P1 ? 1 : 0;
		}

		public override List<Effect> OnMainBegin(Game game) {
			Player player = game.SetupPipe().GetPlayer(caster);
			if (player != game.ActivePlayer) {
				return new List<Effect>();
			}
			// With everyRound 3, a P1 caster fires when Turn/2 is 0, 3, 6 and a P2 caster when it
			// is 1, 4, 7; at Turn/2 of 0 the P2 value is -1 % 3 = -1, so it skips.
			if ((game.Turn / 2 - adjustRound) % everyRound != 0) {
				return new List<Effect>();
			}
			List<Effect> effects = new List<Effect>();
			try {
				TokenCard card = new TokenCard(cardType, player.ProfileId);
				SelectableTileRule rule = RuleFactory.CreateSelectableTileRuleFor(game, card);
				DataMap data = GetDataMap(rule);
				// A null map means a required target tile could not be chosen, and the spell is
				// skipped without an error.
				if (data == null) {
					return effects;
				}
				if (!TileValidationUtil.ValidateNoThrow(game, rule.GetSelectableTiles(), data, rule.GetTargetArea())) {
					return effects;
				}
				effects.AddRange(game.Rules.EvalPlayCard(card, rule, data));
			} catch (Exception e) {
				throw new InvalidOperationException("SpellSetup failed: ", e);
			}
			return effects;
		}

		private static DataMap GetDataMap(SelectableTileRule rule) {
			SelectableTiles selectables = rule.GetSelectableTiles();
			Tile tile1 = null;
			Tile tile2 = null;
			// A spell with neither one nor two selectable sets falls through with both tiles null.
			if (selectables.HasOneSelectable()) {
				tile1 = selectables.Tiles1().Choice();
				if (tile1 == null) {
					return null;
				}
			} else if (selectables.HasTwoSelectable()) {
				tile1 = selectables.Tiles1().Choice();
				if (tile1 == null) {
					return null;
				}
				// Removing the first choice from the second set keeps the two targets distinct.
				selectables.Tiles2().Remove(tile1);
				tile2 = selectables.Tiles2().Choice();
				if (tile2 == null) {
					return null;
				}
			}
			return new DataMap(tile1, tile2);
		}

		public override string Describe() {
			string str = "- Every " + GetOrdinal(this.everyRound) + "round ";
			if (caster == Target.P1) {
				str += "you ";
			} else {
				str += "your opponent ";
			}
			str += "cast " + spellName + ".";
			return str;
		}

		public static string GetOrdinal(int i) {
			// For 1 the result is empty, so the text reads "Every round"; values above 3 get "th",
			// such as "4th ".
			if (i == 1) {
				return "";
			}
			if (i == 2) {
				return "2nd ";
			}
			if (i == 3) {
				return "3rd ";
			}
			return i + "th ";
		}
	}
}
