/*
 * Moderator command that lists reports, optionally only those on one user and only those newer
 * than a relative time. Arguments may come in any order: the first one starting with "-t" gives
 * the time window, and the first other one gives the name. GetReports loads either all reports or
 * those on the name, then drops entries older than the database clock minus the window.
 */
using System;
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.util;
using java.lang;
using java.util;

namespace platform.cli.moderator
{
    public class ReportsCommand : ModeratorCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // At most two arguments, so "/reports -t1h player" and "/reports player -t1h" give the
            // same result.
            if (args.Count > 2)
            {
                return new CliResponse(false, GetAction() + " takes at most 2 arguments.");
            }
            var profileName = GetProfileName(args);
            var since = GetSince(args);
            var reports = GetReports(profileName, since);
            if (reports.Count == 0)
            {
                return new CliResponse(true, "There are no reports.");
            }

            // With no name, the header is just "Reports " with a trailing space.
            var response = "Reports " + (profileName == null ? "" : "on " + profileName);
            foreach (var report in reports)
            {
                // Reports hold the reporter and reported users as ids, which are resolved to
                // profiles here to print their names.
                var profile = Profile.FindById(report.Reporter());
                var reportedProfile = Profile.FindById(report.Reported());
                // The reason is trimmed, and the timestamp is printed through JString.ValueOf.
                response += "\n " + reportedProfile.name + " \"" + JString.Trim(report.Reason()) + "\" (by " +
                            profile.name + " " + JString.ValueOf(report.Timestamp()) + ")";
            }
            return new CliResponse(true, response);
        }

        public override bool RespondsTo(string action)
        {
            return JString.EqualsIgnoreCase(action, GetAction());
        }

        public override string GetAction()
        {
            return "reports";
        }

        public override string Usage()
        {
            return "/reports [-tsince] [name] since is in min, hours or days e.g. '-t12m', '-t1h' or '-t4d'";
        }

        public override string Description()
        {
            return "Lists all reports, or reports on a specific user.";
        }

        /// <summary>
        /// Returns the text after "-t" in the first matching argument, e.g. "-t12m" gives "12m", or
        /// null when there is none.
        /// </summary>
        private string GetSince(List<string> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                if (JavaLists.Get(args, i).StartsWith("-t", StringComparison.Ordinal))
                {
                    return JavaLists.Get(args, i).Substring(2);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first argument not starting with "-t", or null when there are no arguments
        /// or all of them are time flags.
        /// </summary>
        private string GetProfileName(List<string> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                if (!JavaLists.Get(args, i).StartsWith("-t", StringComparison.Ordinal))
                {
                    return JavaLists.Get(args, i);
                }
            }
            return null;
        }

        private List<ReportEntity> GetReports(string profileName, string sinceStr)
        {
            var reports = profileName == null ? ReportEntity.FindAll() : ReportEntity.FindReportsOn(profileName);
            if (sinceStr == null)
            {
                return reports;
            }
            
            // The cut-off is database time minus the window; with "1h", reports stamped at or
            // after one hour ago are kept.
            var since = Time.DatabaseNow() - Time.CliTimeToMs(sinceStr);
            // The index advances only when an item is kept, because RemoveAt shifts the next item
            // into position i.
            for (var i = 0; i < reports.Count;)
            {
                if (reports[i].Timestamp().GetTime() >= since)
                {
                    i++;
                    continue;
                }
                reports.RemoveAt(i);
            }
            return reports;
        }
    }
}
