/*
 * Turns slash-prefixed chat input into a lowercase action plus arguments, picks a registered
 * command for it and runs it. The public Handle drops the leading character and splits on spaces.
 * The private Handle builds two argument lists, one lowercased and one in the original case.
 * HandleAction runs the command, writes a mod-log entry for successful commands that an ordinary
 * user cannot run, and turns any exception into a failed response. FindCommand and GetLocation are
 * also called by the help command, so listing and dispatch apply the same role and location
 * filters.
 */
using System;
using System.Collections.Generic;
using java.lang;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.chat;

namespace platform.cli
{
    public class Cli
    {
        public enum UserLocation
        {
            Lobby,
            Game,
        }

        /// <summary>
        /// FindCommand searches this registry in order, so if two commands answer the same action,
        /// the earlier entry wins. It is wrapped read-only so that other code, such as the help
        /// command, can enumerate it without changing it.
        /// </summary>
        public static readonly IList<CliCommand> cliCommands = new List<CliCommand>(new List<AbstractCliCommand> {

            new platform.cli.all.HelpCommand(),
            new platform.cli.admin.ChallengeCommand(),
            new platform.cli.admin.ListDecks(),
            new platform.cli.admin.Who(),
            new platform.cli.all.JoinCommand(),
            new platform.cli.all.WhisperCommand(),
            new platform.cli.all.FriendCommand(),
            new platform.cli.all.Ignore(),
            new platform.cli.moderator.Mute(),
            new platform.cli.moderator.Unmute(),
            new platform.cli.admin.Announce(),
            new platform.cli.all.ReportCommand(),
            new platform.cli.debug.CreateLoadTestProfiles(),
            new platform.cli.all.SpectateCommand(),
            new platform.cli.all.RatingCommand(),
            new platform.cli.moderator.Ban(),
            new platform.cli.moderator.Unban(),
            new platform.cli.all.ModsCommand(),
            new platform.cli.moderator.ReportsCommand(),
            new platform.cli.moderator.BadWordCommand(),
            new platform.cli.debug.WinCommand(),
            new platform.cli.admin.GiveGold(),
            new platform.cli.admin.TournamentCommand(),
            new platform.cli.admin.CampaignCommand(),
            new platform.cli.admin.GiveCard(),
            new platform.cli.admin.GiveAvatarParts(),
            new platform.cli.admin.GiveAvatarSet(),
            new platform.cli.admin.GiveDeck(),
            new platform.cli.admin.SetModerator(),
            new platform.cli.admin.ResetRating(),
            new platform.cli.moderator.Restrict(),
            new platform.cli.moderator.List(),
            new platform.cli.admin.ResetPasswordCommand(),
            new platform.cli.admin.ResetSystemPasswordCommand(),
        }).AsReadOnly();

        /// <summary>
        /// Joining either a game or a spectate session counts as being in a game; only when both
        /// flags are false is the profile in the lobby.
        /// </summary>
        public static UserLocation GetLocation(Profile profile)
        {
            if (!profile.LocalData().joinedGame && !profile.LocalData().joinedSpectate)
            {
                return UserLocation.Lobby;
            }
            return UserLocation.Game;
        }

        public static CliResponse Handle(Profile sender, string command)
        {
            // Substring(1) drops the first character before splitting on single spaces, so "/f add
            // Player1" becomes ["f", "add", "Player1"]. The full original string is still passed
            // on for the mod log.
            var split = JString.Split(command.Substring(1), " ");
            return Handle(sender, command, new List<string>(split));
        }

        private static CliResponse Handle(Profile sender, string commandStr, List<string> command)
        {
            // Guards the command[0] read below, so an empty split gives a failed response instead
            // of an index error.
            if (command.Count == 0)
            {
                return new CliResponse(false, "Empty command not allowed.");
            }
            // The action and args are lowercased for matching. argsUnchanged keeps the typed case
            // at the same indices, which are one less than in command because the action is
            // excluded.
            var action = JString.ToLowerCase(command[0]);
            var args = new List<string>();
            var argsUnchanged = new List<string>();
            for (var i = 1; i < command.Count; i++)
            {
                args.Add(JString.ToLowerCase(command[i]));
                argsUnchanged.Add(command[i]);
            }

            return HandleAction(sender, commandStr, action, args, argsUnchanged);
        }

        private static CliResponse HandleAction(Profile profile, string commandStr, string action, List<string> args,
            List<string> argsUnchanged)
        {
            // The result is never null: an unknown or disallowed action yields a NoSuchCommand,
            // whose Handle fails with "No such action".
            var command = FindCommand(action, profile);
            try
            {
                var response = command.Handle(profile, args, argsUnchanged);
                // Only successful responses are logged, and only for commands not usable with
                // AdminRole.None. A null response skips logging and is returned unchanged.
                if (response != null && response.success)
                {
                    if (!command.UsableBy(Profile.AdminRole.None))
                    {
                        var entity = new ModLogEntity(profile, commandStr);
                        entity.Save();
                    }
                }
                return response;
            }
            catch (Exception e)
            {
                // A failing command becomes a failed response instead of an exception to the
                // caller. GetMessage replaces the message of a NullReferenceException with null
                // before it is appended.
                return new CliResponse(false, "Something went wrong: " + JString.ValueOf(GetMessage(e)));
            }
        }

        private static string GetMessage(Exception e)
        {
            if (e is NullReferenceException)
            {
                return null;
            }
            return e.Message;
        }

        /// <summary>
        /// The scan runs in registry order. A command must match the action and also be allowed for
        /// the profile's role and current location. So a real action used in the wrong place or by
        /// the wrong role gets the same fallback as a misspelling.
        /// </summary>
        public static CliCommand FindCommand(string action, Profile profile)
        {
            foreach (var c in cliCommands)
            {
                if (c.RespondsTo(action) && c.UsableBy(profile.adminRole) && c.UsableInLocation(GetLocation(profile)))
                {
                    return c;
                }
            }
            return new NoSuchCommand();
        }
    }
}
