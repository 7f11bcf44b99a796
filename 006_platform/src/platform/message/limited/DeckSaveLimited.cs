/*
 * Saves the single deck a player may build from a limited collection, or updates that deck's
 * metadata later. If the sender has a limited entry with no deck yet, the card ids are validated
 * against the collection, the deck and its cards are stored, the collection rows are deleted and
 * an achievement is unlocked. Otherwise only the metadata of the named unclaimed deck is replaced.
 */
using platform.message.deck;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.limited;
using platform.service.achievement;
using platform.service.limited;
using platform.util;
using System;
using System.Collections.Generic;

namespace platform.message.limited
{
    public class DeckSaveLimited : LimitedMessage
    {
      public string name;
        public string metadata;
        public List<long?> cards;

        public override Message Handle()
        {
            // Only ArgumentException becomes a Fail reply with its text; other exceptions
            // propagate out of Handle.
            try
            {
                return DoHandle();
            }
            catch (ArgumentException e)
            {
                return Fail(e.Message);
            }
        }

        private Message DoHandle()
        {
            if (name == null) throw new ArgumentException("The argument 'name' is missing.");

            LimitedEntity entity = LimitedEntity.FindUnsaved(sender);
            if (entity != null)
            {
                // Any existing deck blocks a first save; a metadata update of that deck goes on below.
                if (LimitedService.HasDeck(sender)) throw new IllegalActionException("You can only have one saved deck at a time.");
                // A name already used by another unclaimed deck gets a Fail reply directly instead
                // of a thrown exception.
                if (LimitedEntity.FindUnclaimed(sender, name) != null)
                    return Fail("A deck with that name already exists.");

                List<Card> validated = GetAndValidate(sender, cards);
                LimitedDeckEntity deck = new LimitedDeckEntity(entity, name, metadata, DeckUtil.ResourcesUsed(validated));
                deck.Save();

                // The collection rows are removed only after the deck is stored, so the chosen
                // cards remain only as deck cards.
                LimitedCollectionEntity.DeleteFor(entity);
                LimitedDeckCardEntity.Save(entity, validated);

                Achievements.LimitedDeckSave.Unlock(sender);
            }
            else
            {
                entity = LimitedEntity.FindUnclaimed(sender, name);
                if (entity == null) throw new ArgumentException("Could not find limited deck with name " + name);
                LimitedDeckEntity deck = LimitedDeckEntity.Find(entity);

                // Only metadata changes here; the saved deck's name, cards and resources stay as
                // they were.
                deck.metadata = metadata;
                deck.Save();
            }

            return Ok();
        }

        private static List<Card> GetAndValidate(Profile profile, List<long?> cardIds)
        {
            // Example: 30 ids with one repeated give a set of 29, so the duplicate check rejects
            // them, while 29 distinct ids fail the size check.
            if (cardIds.Count < 30) throw new ArgumentException("Limited decks requires at least 30 scrolls.");
            if (new HashSet<long?>(cardIds).Count != cardIds.Count) throw new ArgumentException("The argument 'cardIds' contains duplicates.");

            var cards = LimitedService.GetCollectionCards(profile);

            if (cards == null) throw new ArgumentException("The user has no collection to build a deck from.");

            List<Card> all = new List<Card>();

            foreach (long? cardId in cardIds)
            {
                Card card = Find(cards, cardId);
                if (card == null) throw new ArgumentException("One of the cards is not in the users collection.");
                all.Add(card);
            }
            return all;
        }

        /// <summary>
        /// Linear search by card id. A null id never matches, so it ends as the not-in-collection
        /// error.
        /// </summary>
        private static Card Find(List<Card> cards, long? cardId)
        {
            foreach (Card card in cards)
            {
                if (cardId != null)
                {
                    if (card.Id().Value == cardId.Value)
                    {
                        return card;
                    }
                }
            }
            return null;
        }
    }
}
