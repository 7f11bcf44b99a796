/*
 * Applies only to P1 and builds a TutorialPlayer2 that gets the card types in the given order and
 * the initial hand size.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class TutorialPlayerSetup : PlayerSetup
    {
        private readonly List<string> cardTypeOrder;
        private readonly int initialHandSize;
        private readonly CardDatabase cards;

        public TutorialPlayerSetup(int initialHandSize, List<string> cardTypeOrder, CardDatabase cards)
        {
            this.cardTypeOrder = cardTypeOrder;
            this.initialHandSize = initialHandSize;
            this.cards = cards;
        }

        public bool IsFor(Target target)
        {
            return target == Target.P1;
        }

        public Player GetPlayer(int profileId, Deck deck, PlayerColor color)
        {
            return new TutorialPlayer2(profileId, deck, color, ToCardTypes(cardTypeOrder), initialHandSize);
        }

        /// <summary>
        /// Names are resolved to card types on every GetPlayer call, keeping their order and any
        /// repeats.
        /// </summary>
        private List<CardType> ToCardTypes(List<string> order)
        {
            List<CardType> types = new List<CardType>();
            foreach (string c in order)
            {
                types.Add(cards.FindByName(c));
            }

            return types;
        }
    }
}
