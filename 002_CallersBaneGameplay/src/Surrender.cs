/*
 * Action that gives up the game for the sender's color, with a state recording the reason. Its
 * check allows an uncontested sender. SendEffects is passed on to Game.Surrender, and the
 * parameterless constructor defaults the state to USER.
 */
namespace CallersBane.Gameplay
{
    public sealed class Surrender : BattleAction
    {
        public enum SurrenderState
        {
            NO_SURRENDER,
            USER,
            TIMEOUT,
            INVALID_DECK,
            SYSTEM
        }

        public readonly SurrenderState State;
        public bool SendEffects = true;

        public Surrender()
        {
            State = SurrenderState.USER;
        }

        public Surrender(Game game, Player sender, SurrenderState state)
        {
            // Setting Game and Sender here lets the action be handled without Parse. Calling
            // Handle(Game) would replace this sender with the active player.
            this.Game = game;
            this.Sender = sender;
            State = state;
        }

        protected override void CheckAllowed()
        {
            Game.CheckAllowedFor(allowUncontestedSender: true, allowOtherForAction: false, allowMulligan: false);
        }

        protected override void DoHandle()
        {
            Game.Surrender(Sender.Color, State, SendEffects);
        }

        public override string ToString()
        {
            return "surrender " + ColorName(Sender);
        }
    }
}
