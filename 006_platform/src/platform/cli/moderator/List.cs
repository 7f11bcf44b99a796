/*
 * Moderator command that returns ModeratorService's listing of bans or of mutes as a successful
 * response text.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service.moderator;
using java.lang;
using java.util;

namespace platform.cli.moderator
{
    /// <summary>
    /// The name List does not clash with the List&lt;string&gt; parameters below, because that one
    /// is the generic type with a type argument.
    /// </summary>
    public class List : ModeratorCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Exactly one argument selects what to list.
            if (args.Count != 1)
            {
                return new CliResponse(false, GetAction() + " takes one argument.");
            }
            var item = JavaLists.Get(args, 0);
            // Singular and plural forms are both accepted, compared without regard to case.
            if (JString.EqualsIgnoreCase(item, "ban") || JString.EqualsIgnoreCase(item, "bans"))
            {
                return new CliResponse(true, ModeratorService.AllBanned());
            }
            else if (JString.EqualsIgnoreCase(item, "mute") || JString.EqualsIgnoreCase(item, "mutes"))
            {
                return new CliResponse(true, ModeratorService.AllMuted());
            }
            // Any other word fails with "Unknown argument.".
            return new CliResponse(false, "Unknown argument.");
        }

        public override string GetAction()
        {
            return "list";
        }

        public override string Usage()
        {
            return "/list <bans|mutes>";
        }

        public override string Description()
        {
            return "Shows a list.";
        }
    }
}
