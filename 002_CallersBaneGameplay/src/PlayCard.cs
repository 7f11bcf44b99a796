/*
 * Action that plays a card from hand with up to two target tiles. On handling, it finds the card
 * by id in the sender's hand if none was given, then plays it when it is in the active player's
 * hand. Otherwise NotInActiveHand checks cost and targets and then throws, so this path never
 * plays the card.
 */
using System;

namespace CallersBane.Gameplay
{
    public sealed class PlayCard : BattleAction
    {
        public long CardId;
        public DataMap Data;
        public Card TheCard;

        public PlayCard(Card card, Tile t1, Tile t2)
        {
            CardId = card.Id;
            TheCard = card;
            // Without a first target, Data stays null and the second tile is ignored.
            if (t1 != null)
            {
                Data = new DataMap(t1, t2);
            }
        }

        protected override void DoHandle()
        {
            if (TheCard == null)
                TheCard = Sender.Hand.Get(CardId);

            if (TheCard == null)
                throw new IllegalActionException("Card not in hand");

            // A card found only through the sender's hand can fail this test when the sender is
            // not the active player.
            if (!Game.ActivePlayer.Hand.Contains(TheCard))
            {
                NotInActiveHand();
                return;
            }
                
            Game.PlayCard(CardId, Data);
        }

        private void NotInActiveHand()
        {
            var player = Game.ActivePlayer;
            // Cost is checked before targets, so an unaffordable card is rejected for lack of
            // resources whatever it targets. Every path through this method ends in an exception.
            var price = player.Costs().Get(TheCard);

            if (!player.Available.CanAfford(price))
            {
                throw new IllegalActionException("Not enough resources.");
            }

            var t = RuleFactory.CreateSelectableTileRuleFor(Game, TheCard);
            TileValidationUtil.Validate(Game, t.GetSelectableTiles(), Data, t.GetTargetArea());

            throw new InvalidOperationException("Card not in hand");
        }

        public override string ToString()
        {
            return "play " + CardId + Targets(Data);
        }
    }
}
