/*
 * Key of a limited run's card row: equality compares both nullable ids by value, two nulls
 * counting as equal, and GetHashCode returns the same number as JavaHashCode, so equal keys hash
 * alike.
 */
using java.util;

namespace platform.model.entity.limited
{
    /// <summary>
    /// Key of a card row of a limited run: the run's id and the card's id together.
    /// </summary>
    public class LimitedCardId : IJavaHashCode
    {
        internal long? limitedId;
        internal long? cardId;

        public LimitedCardId()
        {
        }

        public LimitedCardId(long? limitedId, long? cardId)
        {
            this.limitedId = limitedId;
            this.cardId = cardId;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LimitedCardId))
                return false;
            var o = (LimitedCardId) obj;
            return limitedId.Equals(o.limitedId) && cardId.Equals(o.cardId);
        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }

        public int JavaHashCode()
        {
            // Starts at 7 and folds in each id times 83, a null id adding 0; with both ids null
            // the result is 83 × 581 = 48223.
            int result = 7;
            result = 83 * result + (limitedId.HasValue ? JavaHash.HashCode(limitedId.Value) : 0);
            result = 83 * result + (cardId.HasValue ? JavaHash.HashCode(cardId.Value) : 0);
            return result;
        }
    }
}
