/*
 * Finds the sender's cards among the given ids, stores their dependencies on the message and
 * returns it.
 */
using System.Collections.Generic;
using platform.model.entity.card;
using platform.service.card;

namespace platform.message.card {
	public class CheckCardDependencies : CardMessage {
		public List<long?> cardIds;
		public List<CardDependency> dependencies;
		
		public override Message Handle() {
			// Null entries are dropped before the lookup; the list itself must be set.
			dependencies = CardService.CheckDependencies(sender, Card.FindCardsByOwner(cardIds.FindAll(id => id != null).ConvertAll(id => id.Value), sender));
			return this;
		}
	}
}
