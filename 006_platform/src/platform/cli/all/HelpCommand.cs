/*
 * Either lists the commands the sender may use, or shows one command's description and usage. Both
 * paths go through Cli. The listing filters the registry by the sender's role and location, and
 * the single lookup uses Cli.FindCommand, which applies the same filters. So help shows only what
 * the sender could run from where they are.
 */
using System.Collections.Generic;
using System.Text;
using java.util;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.all
{
    public class HelpCommand : AbstractCliCommand, CliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count == 0)
            {
                return ListCliCommands(sender);
            }
            // Only the first argument is looked up; any further arguments are ignored.
            return UsageInstruction(args, sender);
        }

        private CliResponse UsageInstruction(List<string> args, Profile profile)
        {
            var command = JavaLists.Get(args, 0);
            var cliCommand = Cli.FindCommand(command, profile);
            // FindCommand's fallback covers both unknown names and commands hidden from this
            // sender, so both report "No such command".
            if (cliCommand is NoSuchCommand)
            {
                return new CliResponse(false, "No such command: " + command);
            }

            var response = new StringBuilder();
            // The echoed name is the lowercased word the sender typed, which may be an alias such
            // as "f" rather than the primary action name.
            response
                .Append("Command: ")
                .Append(command)
                .Append("\n")
                .Append(cliCommand.Description())
                .Append("\n")
                .Append(cliCommand.Usage())
                ;
            return new CliResponse(true, response.ToString());
        }

        private CliResponse ListCliCommands(Profile profile)
        {
            var response = new StringBuilder();

            response.Append("Usage: ").Append(Usage()).Append("\n");
            response.Append("Commands: \n");
            foreach (var cmd in Cli.cliCommands)
            {
                // Location is recomputed for each command; it depends only on the profile's joined
                // flags.
                if (cmd.UsableBy(profile.adminRole) && cmd.UsableInLocation(Cli.GetLocation(profile)))
                {
                    // Only each command's primary action name is listed; aliases such as "f" or
                    // "i" are not shown.
                    response.Append("- ").Append(cmd.GetAction()).Append("\n");
                }
            }
            return new CliResponse(true, response.ToString());
        }

        public override string GetAction()
        {
            return "help";
        }

        public override string Usage()
        {
            return "/help or /help <command>";
        }

        public override string Description()
        {
            return "Displays the list of commands or help for an individual command.";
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
