/*
 * Replies with itself, carrying all card types that the cache returns when the message is
 * constructed.
 */
using System.Collections.Generic;
using platform.model.entity.card;

namespace platform.message.card {
	public class CardTypes : CardMessage {
		public List<CardType> cardTypes = CardTypeCache.All();

		public override Message Handle() {
			return this;
		}
	}
}
