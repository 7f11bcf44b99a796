/*
 * Replies with a single fixed help text for the testing grounds mode, stored in the help field and
 * sent back by returning this message.
 */
namespace platform.message.lobby
{
    public class GetHelpTestingGrounds : LobbyMessage
    {
        private string help;

        public override platform.message.Message Handle()
        {
            // The text is a hard-coded literal describing the current experimental rules, the
            // round timer and generic costs, and how generic costs and Wild are paid. Nothing here
            // reads the actual game rules.
            help =
            "In the Testing Grounds, you are matched against opponents in unranked matches with experimental rules. The purpose is to gather feedback and evaluate potential changes to the Caller's Bane ruleset." +
            "\n\n" +
            "We'll be running several different tests in this section before deciding on any changes.\n" +
            "\n" +
            "Current rules:\n" +
            "  - Round timer is 75 seconds\n" +
            "  - Generic costs\n" +
            "\n" +
            "Most scrolls cost part of their price in their own resource and the rest as a generic cost, which any of your resources can pay. The generic cost is paid from the resource you have the most of, and from Wild only when nothing else is left.\n" +
            "\n" +
            "You can not sacrifice for Wild. Wild comes only from the scrolls that give it, and it pays any cost.";

          return this;
        }
    }
}
