/*
 * One side of a trade holding the profile, the ids of cards put up, the gold offered and whether
 * that side has accepted. The short constructor starts with no cards, zero gold and not accepted.
 */
using java.util;
using platform.model.entity;

namespace platform.message.types {
    public class TradeInfo {
        public readonly Profile profile;
        public readonly JavaHashSet<long> cardIds;
        public int gold;
        public bool accepted;

        public TradeInfo(Profile profile) : this(profile, new JavaHashSet<long>(), 0, false) {}

        public TradeInfo(Profile profile, JavaHashSet<long> cardIds, int gold, bool accepted) {
            this.profile = profile;
            this.cardIds = cardIds;
            this.gold = gold;
            this.accepted = accepted;
        }
    }
}
