/*
 * Loads the stats entity and history for one card id into internal fields, then returns itself as
 * the reply.
 */
using System.Collections.Generic;
using platform.model.entity.card;

namespace platform.message.card {
	public class GetCardStats : CardMessage {
		public long? cardId;
		internal CardStatEntity cardStat;
		internal List<CardHistory> history;

		public override Message Handle() {
			cardStat = CardStatEntity.Find(cardId);
			history = CardHistoryEntity.ForCard(cardId);
			return this;
		}
	}
}
