/*
 * Moderator command that edits the chat service's banned-word list: "refresh" reloads the list,
 * while "add" and "remove" each take one word.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service.chat;
using java.lang;
using java.util;

namespace platform.cli.moderator
{
    public class BadWordCommand : ModeratorCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1 && args.Count != 2)
            {
                // Accepts one or two arguments.
                return new CliResponse(false, GetAction() + " takes 1 or 2 arguments.");
            }
            // "refresh" is recognised only on its own. With a second argument it fails the add and
            // remove checks and ends at "Illegal arguments.".
            if (args.Count == 1 && JavaLists.Get(args, 0).Equals("refresh"))
            {
                ChatService.RefreshWords();
                return new CliResponse(true, "Refreshed the word list.");
            }
            else if (JavaLists.Get(args, 0).Equals("add"))
            {
                // The word comes from the lowercased args, so it reaches the chat service in
                // lowercase whatever case was typed.
                ChatService.AddBadWord(JavaLists.Get(args, 1));
                return new CliResponse(true, "Added '" + JavaLists.Get(args, 1) + "'");
            }
            else if (JavaLists.Get(args, 0).Equals("remove"))
            {
                // Removal uses the same lowercased second argument as add.
                ChatService.RemoveBadWord(JavaLists.Get(args, 1));
                return new CliResponse(true, "Removed '" + JavaLists.Get(args, 1) + "'");
            }
            return new CliResponse(false, "Illegal arguments.");
        }

        public override bool RespondsTo(string action)
        {
            // Compares without regard to case; the only name accepted is "badword".
            return JString.EqualsIgnoreCase(action, GetAction());
        }

        public override string GetAction()
        {
            return "badword";
        }

        public override string Usage()
        {
            return "/badword refresh|add|remove word";
        }

        public override string Description()
        {
            return "Add or remove banned words.";
        }
    }
}
