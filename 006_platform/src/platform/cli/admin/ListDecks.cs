/*
 * Handles "listDecks": it fetches the user's deck info through DeckEntity.FindDeckInfoFor and
 * builds one line per deck, in the order the lookup returns. Each line holds the deck's name, its
 * resources in brackets and a note when the deck is not valid.
 */
using System.Collections.Generic;
using System.Text;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.deck;

namespace platform.cli.admin
{
    /// <summary>
    /// Lists a user's decks, newest first, with their resources and whether they are valid.
    /// </summary>
    public class ListDecks : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            var decks = DeckEntity.FindDeckInfoFor(profile);
            // A user without decks gets a successful answer, not a failure.
            if (decks.Count == 0)
            {
                return new CliResponse(true, profile.name + " has no decks.");
            }
            var sb = new StringBuilder();
            // Each deck starts on a new line after this heading, giving e.g. "Decks of <name>:\n-
            // <deck> [<resources>]".
            sb.Append("Decks of ").Append(profile.name).Append(":");
            foreach (var deck in decks)
            {
                // Null resources print as empty brackets, and the note is left off only when valid
                // compares equal to true.
                sb.Append("\n- ").Append(deck.name)
                    .Append(" [").Append(deck.resources ?? "").Append("]")
                    .Append(deck.valid == true ? "" : " (not valid)");
            }
            return new CliResponse(true, sb.ToString());
        }

        public override string GetAction()
        {
            return "listDecks";
        }

        public override string Usage()
        {
            return "/listDecks <username>";
        }

        public override string Description()
        {
            return "Lists the decks of a user.";
        }
    }
}
