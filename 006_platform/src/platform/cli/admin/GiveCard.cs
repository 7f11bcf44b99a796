/*
 * Handles "giveCard": after the username and a positive copy count, the rest of the line is looked
 * up first as a scroll name and, failing that, as a numeric type id. The copies are created and
 * saved through CardCreationUtil.GiveCardsAndSave, and Achievements.AddedCard is then called for
 * the user.
 */
using System.Collections.Generic;
using System.Globalization;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.achievement;
using platform.util;

namespace platform.cli.admin
{
    /// <summary>
    /// Gives a user new tradable copies of a scroll, named by its name or type id.
    /// </summary>
    public class GiveCard : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 3)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            int copies;
            // Zero, negative and non-integer counts all fail here, e.g. "0" or "2.5".
            if (!int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out copies) || copies < 1)
            {
                return new CliResponse(false, "Could not parse the number of copies.");
            }
            // The name may hold spaces, so the rest of the line is the name, in its typed case.
            var name = GetRemainingAsOne(argsUnchanged, 2);
            CardType cardType = CardType.FindByNameNoThrow(name);
            short typeId;
            // The id is tried only when no scroll has that name, and only if the text parses as a
            // short. A number like "40000" therefore ends as no such scroll.
            if (cardType == null && short.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out typeId))
            {
                cardType = CardType.Find(typeId);
            }
            if (cardType == null)
            {
                return new CliResponse(false, "No such scroll: " + name);
            }
            CardCreationUtil.GiveCardsAndSave(copies, profile, cardType, true);
            Achievements.AddedCard(profile);
            // The reply uses the scroll's own name, so a type id typed by the admin shows up as
            // the scroll's name.
            return new CliResponse(true, "Gave " + copies + " x " + cardType.name + " to " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "giveCard";
        }

        public override string Usage()
        {
            return "/giveCard <username> <copies> <scroll name or type id>";
        }

        public override string Description()
        {
            return "Gives copies of a scroll to a user.";
        }
    }
}
