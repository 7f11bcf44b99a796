/*
 * Counts the spells and enchantments its owner plays, and on each multiple of every returns the
 * effects of drawing one extra card.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	// Draws the player a card for every so-many spells they play.
	public sealed class SpellDrawSetup : CardPlayedSetup {

		private readonly int every;
		private int played;

		public SpellDrawSetup(Target target, int every): base(target) {
			if (every < 1) {
				throw new ArgumentOutOfRangeException("every", every, "At least every 1 spell.");
			}
			this.every = every;
		}

		public override List<Effect> OnCardPlayed(Game game, Card card) {
			if (game == null) {
				throw new ArgumentNullException("game");
			}
			if (card == null) {
				throw new ArgumentNullException("card");
			}
			Player owner = GetPlayer(game);
			// Tokens, cards that are neither spell nor enchantment, and cards played while another
			// player is active are not counted.
			if (owner != game.ActivePlayer || card.IsToken() || (!card.Type.IsSpell && !card.Type.IsEnchantment)) {
				return new List<Effect>();
			}
			played++;
			// The count runs for the whole game, so with every set to 3 the third, sixth and ninth
			// qualifying cards each draw one.
			if (played % every != 0) {
				return new List<Effect>();
			}
			return owner.DrawCards(1);
		}
	}
}
