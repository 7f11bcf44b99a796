/*
 * Handles "giveDeck": the text after the username names a deck owned by the deck template profile.
 * The command checks that such a deck exists and then lets DeckCreationUtil.GiveTemplateDeck give
 * it to the user.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.deck;
using platform.util;

namespace platform.cli.admin
{
    /// <summary>
    /// Gives a user a copy of a template deck, with new tradable scrolls for it.
    /// </summary>
    public class GiveDeck : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 2)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            var deckName = GetRemainingAsOne(argsUnchanged, 1);
            // The lookup only guards the give call, because GiveTemplateDeck receives just the
            // name and not the deck found here.
            if (DeckEntity.FindFor(ProfileUtil.FindDeckTemplateProfile(), deckName) == null)
            {
                return new CliResponse(false, "No such template deck: " + deckName);
            }
            DeckCreationUtil.GiveTemplateDeck(profile, deckName, true);
            // The reply shows the deck name as the admin typed it.
            return new CliResponse(true, "Gave the deck " + deckName + " to " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "giveDeck";
        }

        public override string Usage()
        {
            return "/giveDeck <username> <template deck name>";
        }

        public override string Description()
        {
            return "Gives a user a template deck and its scrolls.";
        }
    }
}
