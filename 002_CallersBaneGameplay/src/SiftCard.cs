/*
 * Action that sifts a card by id. Like EndPhase, it can also be sent by the non-active player, and
 * handling passes the id to Game.Sift.
 */
namespace CallersBane.Gameplay
{
    public sealed class SiftCard : BattleAction
    {
        public long CardId;

        public SiftCard(long cardId)
        {
            CardId = cardId;
        }

        protected override void CheckAllowed()
        {
            Game.CheckAllowedFor(allowUncontestedSender: false, allowOtherForAction: true, allowMulligan: false);
        }

        protected override void DoHandle()
        {
            Game.Sift(CardId);
        }

        public override string ToString()
        {
            return "sift " + CardId;
        }
    }
}
