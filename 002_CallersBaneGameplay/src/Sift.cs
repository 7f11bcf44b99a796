/*
 * A sift takes up to a set number of cards from a source, lets the player pick one, and sends the
 * picked card and the rest to separate destinations. The ISiftSource classes decide where the
 * cards come from and the ISiftTarget classes where they go. Sift joins one source with two
 * targets and offers OnPicked as a hook for extra effects.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Sift : SiftRule
    {
        private readonly ISiftTarget picked;
        private readonly ISiftTarget discarded;

        public Sift(Player player, int sourceCount, ISiftSource source, ISiftTarget picked, ISiftTarget discarded)
            : base(player, source.GetCards(player, sourceCount))
        {
            this.picked = picked;
            this.discarded = discarded;
        }

        protected sealed override List<Effect> Handle(Card picked, List<Card> discarded)
        {
            // Both card moves happen before OnPicked, so the hook runs with the picked card
            // already placed.
            this.picked.PutCards(Player(), new List<Card> {picked});
            this.discarded.PutCards(Player(), discarded);
            return OnPicked(picked, discarded);
        }

        protected sealed override void Cancel()
        {
            // Canceling sends every offered card, including any that would have been picked, to
            // the discard destination.
            discarded.PutCards(Player(), GetCards());
        }

        protected virtual List<Effect> OnPicked(Card picked, List<Card> discarded)
        {
            return new List<Effect>();
        }
    }

    public class FromGraveyardRandomly : ISiftSource
    {
        public IEnumerable<Card> GetCards(Player player, int count)
        {
            // Capped at the graveyard size, so an empty graveyard yields no cards.
            return player.Graveyard.RemoveRandom(Math.Min(count, player.Graveyard.Size()));
        }
    }

    public class FromLibrary : ISiftSource
    {
        public IEnumerable<Card> GetCards(Player player, int maxCount)
        {
            return player.Library.Pop(Math.Min(maxCount, player.Library.Size()));
        }
    }

    public class FromLibraryWithPredicate : ISiftSource
    {
        private readonly CardUtil.ICardPredicate predicate;

        public FromLibraryWithPredicate(CardUtil.ICardPredicate predicate)
        {
            this.predicate = predicate;
        }

        public IEnumerable<Card> GetCards(Player player, int maxCount)
        {
            var cards = new List<Card>();
            // Stops at maxCount or as soon as Remove yields no Card, so fewer than maxCount cards
            // may come back.
            for (var i = 0; i < maxCount && player.Library.Remove(predicate) is Card card; i++)
            {
                cards.Add(card);
            }

            return cards;
        }
    }

    public class ToGraveyard : ISiftTarget
    {
        public void PutCards(Player player, ICollection<Card> cards)
        {
            player.Graveyard.Push(cards);
        }
    }

    public class ToGraveyardRandomly : ISiftTarget
    {
        public void PutCards(Player player, ICollection<Card> cards)
        {
            player.Graveyard.InsertRandom(cards);
        }
    }

    public class ToHand : ISiftTarget
    {
        public void PutCards(Player player, ICollection<Card> cards)
        {
            player.Hand.AddCards(cards);
        }
    }

    public class ToLibraryRandomly : ISiftTarget
    {
        public void PutCards(Player player, ICollection<Card> cards)
        {
            player.Library.InsertRandom(cards);
        }
    }

    public class ToTopOfLibrary : ISiftTarget
    {
        public void PutCards(Player player, ICollection<Card> cards)
        {
            player.Library.PushFirst(cards);
        }
    }
}
