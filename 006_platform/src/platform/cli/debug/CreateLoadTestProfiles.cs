/*
 * Admin debug command that bulk-creates numbered load-test profiles in prod-test mode. It skips
 * ids that already exist and commits once at the end.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using java.lang;
using java.util;

namespace platform.cli.debug
{
    public class CreateLoadTestProfiles : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1)
            {
                return new CliResponse(false, GetAction() + " takes <numberOfProfiles> as argument");
            }
            // If parsing throws, Cli's exception handler turns it into a failed response.
            var profileCount = JavaNumbers.ParseInt(JavaLists.Get(args, 0));
            // Ids run from 1 up to the count inclusive, e.g. 3 gives "@loadtester-1" to
            // "@loadtester-3". Existing ids are skipped, so a rerun with a larger count adds only
            // the new ones. A count of zero or below creates nothing but still reports success.
            for (var i = 1; i <= profileCount; i++)
            {
                var id = "@loadtester-" + i;
                if (Profile.FindById(id) == null)
                {
                    // The same id string is used for all three constructor arguments.
                    var profile = new Profile(id, id, id);
                    profile.Save();
                }
            }
            // A single commit after the loop covers every profile saved in it.
            Dao.Commit();
            return new CliResponse(true, "Successfully created " + profileCount + " load testers.");
        }

        public override string GetAction()
        {
            return "create-load-testers";
        }

        public override string Usage()
        {
            return "/create-load-testers <numberOfProfiles>";
        }

        public override string Description()
        {
            return "Creates load test profiles.";
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            // Both conditions must hold: with prod-test mode off, even admins neither see nor
            // match this command.
            return adminRole == Profile.AdminRole.Admin && Config.IsProdTestMode();
        }
    }
}
