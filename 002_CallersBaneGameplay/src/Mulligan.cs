/*
 * Action that requests a mulligan. Its check differs from the default only by setting
 * allowMulligan, and handling hands off entirely to Game.Mulligan.
 */
namespace CallersBane.Gameplay
{
    public sealed class Mulligan : BattleAction
    {
        protected override void CheckAllowed()
        {
            Game.CheckAllowedFor(allowUncontestedSender: false, allowOtherForAction: false, allowMulligan: true);
        }

        protected override void DoHandle()
        {
            Game.Mulligan();
        }

        public override string ToString()
        {
            return "mulligan";
        }
    }
}
