/*
 * Handles "report" for any role and location: it finds the reported user ignoring case and refuses
 * self-reports. It also refuses senders for whom ReportEntity.MayMakeReports is false, and
 * otherwise stores a report with ReportEntity.Create, whose reason is the rest of the line.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.all
{
    /// <summary>
    /// Reports a user to the moderators, at most once an hour.
    /// </summary>
    public class ReportCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 1)
            {
                return new CliResponse(false, GetAction() + " takes <username> [reason] as arguments.");
            }
            var reported = Profile.FindByNameIgnoreCase(argsUnchanged[0]);
            if (reported == null)
            {
                return new CliResponse(false, "No such user found.");
            }
            // Typing one's own name in any case is caught here, since the lookup ignores case.
            if (reported.Equals(sender))
            {
                return new CliResponse(false, "You can't report yourself.");
            }
            // The rate check comes after the name checks, so a mistyped name or a self-report gets
            // its own error whatever the rate limit.
            if (!ReportEntity.MayMakeReports(sender))
            {
                return new CliResponse(false, "You can only make one report an hour.");
            }
            // The reason is optional: everything after the username is joined into it.
            ReportEntity.Create(sender, reported, GetRemainingAsOne(argsUnchanged, 1));
            return new CliResponse(true, "Reported " + reported.name + ". Thank you, a moderator will look into it.");
        }

        public override string GetAction()
        {
            return "report";
        }

        public override string Usage()
        {
            return "/report <username> [reason]";
        }

        public override string Description()
        {
            return "Reports a user to the moderators.";
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            return true;
        }

        public override bool UsableInLocation(Cli.UserLocation location)
        {
            return true;
        }
    }
}
