/*
 * Tests the server's chat commands. Each test instance enters its own room, named "cmd-" plus
 * eight hex digits of a GUID, types "/word args" lines as room chat and reads the CliResponse as
 * the answer. The tests cover role checks for a plain player, a moderator made by the admin, and
 * the admin. They also cover usage texts on missing arguments, mutes and bans with their seven-day
 * cap, gifts of gold, cards and decks, whispers and reports, and the bad-word list. Whether
 * moderator actions reach the mod log is checked by reading the store's snapshot and journal files
 * directly. The last two tests use the server's classes in this process, for the duration parser
 * and for the roles each command group allows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using platform.cli;
using platform.model.entity;
using platform.util;
using Xunit;
using AdminRole = platform.model.entity.Profile.AdminRole;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: chat commands typed as "/word args" in room chat, and the mod log.</summary>
    [Collection("Server")]
    public class ChatCommandTests
    {
        private readonly ServerProcess server;
        /// <summary>
        /// Eight hex digits of a new GUID after "cmd-", so each test instance talks in its own room
        /// on the shared server, and its bans, lists and chat stay apart from the other tests.
        /// </summary>
        private readonly string room = "cmd-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ChatCommandTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// The field as text, or null when the message or the field is absent.
        /// </summary>
        private static string Str(JsonNode m, string field) => m?[field]?.ToString();

        private GameClient Enter(GameClient client)
        {
            client.Send("RoomEnter", new { roomName = room });
            client.WaitFor("RoomEnter");
            // Entering is complete only once both RoomEnter and the room's System chat message
            // have arrived.
            client.WaitFor(m => Str(m, "msg") == "RoomChatMessage" && Str(m, "from") == "System");
            return client;
        }

        private GameClient Admin()
        {
            var admin = server.Connect();
            admin.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            // The admin signs in with the fixed admin account and then enters this test's room
            // like any player.
            return Enter(admin);
        }

        /// <summary>Types text in the room; the CliResponse it gets, or null.</summary>
        private string Say(GameClient client, string text)
        {
            client.Send("RoomChatMessage", new { roomName = room, text });
            // A 5000 ms wait; with no answer WaitFor's null passes through Str, so Say returns
            // null.
            return Str(client.WaitFor("CliResponse", 5000), "text");
        }

        /// <summary>
        /// The next chat message from the named sender in any room, or null once the timeout
        /// passes.
        /// </summary>
        private JsonObject Heard(GameClient client, string from, int timeoutMs = 5000) =>
            client.WaitFor(m => Str(m, "msg") == "RoomChatMessage" && Str(m, "from") == from, timeoutMs);

        /// <summary>The store's files as text: the mod log rows are written there.</summary>
        private string Store()
        {
            var text = new StringBuilder();
            // Reads the snapshot first, then the journal, and joins their text, so a row is found
            // whichever file holds it.
            foreach (string name in new[] { "store.snapshot", "store.journal" })
            {
                string path = Path.Combine(server.DbDir, name);
                // A file that does not exist yet is skipped rather than thrown on.
                if (!File.Exists(path)) continue;
                // FileShare.ReadWrite | Delete keeps this open from conflicting with the server
                // writing, renaming or deleting the file while it is read.
                using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(file, Encoding.UTF8);
                text.Append(reader.ReadToEnd());
            }
            return text.ToString();
        }

        [Fact]
        public void AModeratorMutesAndBansWhatAPlainPlayerMayNotAndItIsLogged()
        {
            using var admin = Admin();
            using var mod = Enter(server.SignInNew("mod"));
            using var talker = Enter(server.SignInNew("talker"));
            // Before the role is given, /help lists no mute and a moderator command is answered as
            // if it did not exist.
            Assert.DoesNotContain("mute", Say(mod, "/help"));
            Assert.Equal("No such action", Say(mod, "/restrict " + talker.Name));

            // The admin gives the role with a trailing "1", and from then on the moderator's /help
            // lists mute.
            Assert.Equal(mod.Name + " is now a moderator.", Say(admin, "/setModerator " + mod.Name + " 1"));
            Assert.Contains("- mute", Say(mod, "/help"));
            Assert.Equal("mute takes <username> [duration] as arguments", Say(mod, "/mute"));
            // 5m is five minutes, by the duration rule tested below.
            Assert.Equal("Muted " + talker.Name + ".", Say(mod, "/mute " + talker.Name + " 5m"));
            // The muted player's line is refused with a notice to them and never reaches the room:
            // the moderator hears nothing within 1 s.
            Assert.Contains("muted", Say(talker, "can you hear me"));
            Assert.Null(Heard(mod, talker.Name, 1000));
            Assert.Equal("Unmuted " + talker.Name + ".", Say(mod, "/unmute " + talker.Name));
            talker.Send("RoomChatMessage", new { roomName = room, text = "back" });
            // After the unmute, the same player's line reaches the room again.
            Assert.Equal("back", Str(Heard(mod, talker.Name), "text"));

            // A ban names the room and a duration; it puts the player out of the room and then
            // refuses their RoomEnter.
            Assert.Equal("Banned " + talker.Name + " from " + room + ".", Say(mod, "/ban " + talker.Name + " " + room + " 10m"));
            Assert.Equal(room, Str(talker.WaitFor("RoomExit"), "roomName"));
            Assert.Equal("Fail", Str(talker.Request("RoomEnter", new { roomName = room }), "msg"));
            Assert.Contains(talker.Name + " in room [" + room + "]", Say(mod, "/list bans"));
            // The answer is not checked here; the RoomEnter that follows shows the unban took
            // effect.
            Say(mod, "/unban " + talker.Name + " " + room);
            talker.Send("RoomEnter", new { roomName = room });
            Assert.Equal(room, Str(talker.WaitFor("RoomEnter"), "roomName"));

            // The log is searched for each command as it was typed, arguments included.
            string log = Store();
            Assert.Contains("/setModerator " + mod.Name + " 1", log);
            Assert.Contains("/mute " + talker.Name + " 5m", log);
            Assert.Contains("/ban " + talker.Name + " " + room + " 10m", log);
            // A refused command is not logged.
            Assert.DoesNotContain("/restrict " + talker.Name, log);
        }

        [Fact]
        public void AdminCommandsRefuseAPlayerAndAnswerAMissingArgumentWithTheirUsage()
        {
            using var admin = Admin();
            using var player = Enter(server.SignInNew("plain"));
            // The commands that only an admin may use, each of them tried both ways.
            foreach (var command in new[] { "challenge", "listDecks", "who", "announce", "giveGold", "tournament", "giveCard",
                "giveAvatarParts", "giveAvatarSet", "giveDeck", "setModerator", "resetRating", "resetPassword", "resetSystemPassword" })
            {
                // A plain player gets "No such action", as if the command did not exist.
                Assert.Equal("No such action", Say(player, "/" + command + " " + admin.Name + " 1"));
                // The admin types the name upper-cased with no arguments and gets a usage text
                // that starts with "/command", so names match in any case; /who needs no arguments
                // and answers with its list instead.
                var usage = Say(admin, "/" + command.ToUpperInvariant());
                if (command != "who") Assert.StartsWith("/" + command, usage);
            }
            // Campaign answers before its arguments when the server runs no campaign.
            Assert.Equal("There is no campaign on this server.", Say(admin, "/campaign status " + player.Name));
            Assert.StartsWith("No tournament is open", Say(admin, "/tournament status"));
        }

        [Fact]
        public void AdminCommandsGiveGoldCardsDecksRolesAndPasswords()
        {
            using var admin = Admin();
            using var player = Enter(server.SignInNew("given"));
            // Gold from the ProfileDataInfo sent at sign-in; after the gift a new one carries gold
            // + 250, so 1000 would become 1250.
            int gold = (int)player.WaitFor("ProfileDataInfo")["profileData"]["gold"];
            Assert.Equal("Gave 250 gold to " + player.Name + ".", Say(admin, "/giveGold " + player.Name + " 250"));
            Assert.Equal(gold + 250, (int)player.WaitFor("ProfileDataInfo")["profileData"]["gold"]);
            // A bad amount and an unknown name each get their own message, not the usage text.
            Assert.Equal("Could not parse the amount.", Say(admin, "/giveGold " + player.Name + " lots"));
            Assert.Equal("No such username.", Say(admin, "/giveGold nobody_here 5"));

            // The answer begins with the count given, here 2.
            Assert.StartsWith("Gave 2 x ", Say(admin, "/giveCard " + player.Name + " 2 1"));
            // The deck name may hold a space: all of "Order Starter" after the username is taken
            // as the name.
            Assert.Equal("Gave the deck Order Starter to " + player.Name + ".", Say(admin, "/giveDeck " + player.Name + " Order Starter"));
            Assert.Contains("- Order Starter [", Say(admin, "/listDecks " + player.Name));
            Assert.Contains("part(s) of", Say(admin, "/giveAvatarSet " + player.Name + " MALE_1"));
            Assert.Equal("Reset the rating of " + player.Name + ".", Say(admin, "/resetRating " + player.Name));
            // /who lists each online player with their rooms, and this test's room is among them.
            Assert.Contains(player.Name + " -- rooms[" + room + "]", Say(admin, "/who"));

            Assert.Equal("Announced: Doors close soon", Say(admin, "/announce Doors close soon"));
            Assert.Equal("Doors close soon", Str(player.WaitFor("AnnounceMessage"), "message"));

            // A challenge reaches its target (the match itself is the battle's).
            Assert.Equal("No such user online.", Say(admin, "/challenge nobody_here Deck"));
            Assert.StartsWith("You have no deck named", Say(admin, "/challenge " + player.Name + " NoSuchDeck"));

            // The new password is the one a player types at sign-in.
            Assert.Equal("Set a new password for " + player.Name + ".", Say(admin, "/resetPassword " + player.Name + " Other-pw1"));
            using var back = server.Connect();
            back.SignIn(player.Name, "Other-pw1");
        }

        [Fact]
        public void PlayerCommandsWhisperReportRateAndListModerators()
        {
            using var admin = Admin();
            using var player = Enter(server.SignInNew("asker"));
            using var other = Enter(server.SignInNew("other"));
            // /help lists the player commands, and /help followed by a command name describes that
            // one.
            Assert.Contains("- whisper", Say(player, "/help"));
            Assert.StartsWith("Command: report", Say(player, "/help report"));

            // The whisper reaches the other player as a Whisper message, not as room chat.
            player.Send("RoomChatMessage", new { roomName = room, text = "/whisper " + other.Name + " just you" });
            Assert.Equal("just you", Str(other.WaitFor("Whisper"), "text"));
            // Without a message, whisper answers with its usage.
            Assert.Equal("whisper takes <username> <message> as arguments.", Say(player, "/whisper " + other.Name));

            Assert.StartsWith("Reported " + other.Name, Say(player, "/report " + other.Name + " rude"));
            // Reports are limited to one an hour per reporter, so the second one is refused.
            Assert.Equal("You can only make one report an hour.", Say(player, "/report " + other.Name + " again"));
            Assert.Contains(other.Name + " is not ranked yet", Say(player, "/rating " + other.Name));
            Assert.Contains(ServerProcess.Admin, Say(player, "/mods"));
            Assert.Equal("friend takes {add|remove|list} as argument.", Say(player, "/friend"));
            // /f acts as /friend and sends the request.
            Assert.Equal("Requesting friend: " + other.Name + ".", Say(player, "/f add " + other.Name));
            Assert.Equal("No such user found.", Say(player, "/ignore add nobody_here"));

            // /join moves the player into another room and is answered with RoomEnter rather than
            // a CliResponse.
            player.Send("RoomChatMessage", new { roomName = room, text = "/join " + room + "-b" });
            Assert.Equal(room + "-b", Str(player.WaitFor("RoomEnter"), "roomName"));
            player.Send("RoomChatMessage", new { roomName = room, text = "/spectate " + other.Name });
            // /spectate on a player who has no game is answered with a Fail.
            Assert.Contains("not in a game", Str(player.WaitFor("Fail"), "info"));
        }

        [Fact]
        public void ModeratorsReadReportsAndManageTheBadWords()
        {
            using var admin = Admin();
            using var reporter = Enter(server.SignInNew("reporter"));
            using var listener = Enter(server.SignInNew("listener"));
            Say(reporter, "/report " + listener.Name + " spoke ill");
            // -t1h limits the listing to the last hour; a report is found under the name reported,
            // not under the reporter's name.
            Assert.Contains(listener.Name + " \"spoke ill\" (by " + reporter.Name, Say(admin, "/reports -t1h " + listener.Name));
            Assert.Equal("There are no reports.", Say(admin, "/reports " + reporter.Name));

            // The seed's word is censored whatever its case and surrounding marks; the text itself is kept.
            reporter.Send("RoomChatMessage", new { roomName = room, text = "a (BadWord!) and badwords" });
            var heard = Heard(listener, reporter.Name);
            // "(BadWord!)" is ten characters and becomes ten stars, its marks included, while
            // "badwords" is not matched.
            Assert.Equal("a ********** and badwords", Str(heard, "censoredText"));
            // The original text travels beside the censored one, unchanged.
            Assert.Equal("a (BadWord!) and badwords", Str(heard, "text"));

            // "zq" plus the room's eight hex digits, a word new to the list and unique to this
            // test.
            string word = "zq" + room.Substring(4);
            // Added in upper case, the word is kept in lower case, as the answer shows.
            Assert.Equal("Added '" + word + "'", Say(admin, "/badword add " + word.ToUpperInvariant()));
            reporter.Send("RoomChatMessage", new { roomName = room, text = "oh " + word });
            // One star per character: a ten-character word gives ten stars.
            Assert.Equal("oh " + new string('*', word.Length), Str(Heard(listener, reporter.Name), "censoredText"));
            Say(admin, "/badword remove " + word);
            Assert.Equal("Refreshed the word list.", Say(admin, "/badword refresh"));
            reporter.Send("RoomChatMessage", new { roomName = room, text = "oh " + word + " again" });
            // After remove and refresh, the word passes and the message has no censoredText at
            // all.
            Assert.Null(Heard(listener, reporter.Name)["censoredText"]);
        }

        [Fact]
        public void MutesAndBansAreCappedAtSevenDays()
        {
            using var admin = Admin();
            using var player = Enter(server.SignInNew("long"));
            // A duration that does not parse is refused before anything is set.
            Assert.Equal("Could not parse duration.", Say(admin, "/mute " + player.Name + " soon"));
            Say(admin, "/mute " + player.Name + " 30d");
            // 30 days is cut to the cap, so the list shows one week left.
            Assert.Contains(player.Name + " for another 1 week from now", Say(admin, "/list mutes"));
            Say(admin, "/unmute " + player.Name);
            Say(admin, "/ban " + player.Name + " " + room + " 2h");
            // Under the cap, the 2 hours given are kept; "/list ban" is accepted as well as
            // "bans".
            Assert.Contains(player.Name + " in room [" + room + "] for another 2 hours from now", Say(admin, "/list ban"));
            Say(admin, "/unban " + player.Name + " " + room);
        }

        [Fact]
        public void DurationsAreMinutesUnlessMarkedHoursOrDays()
        {
            // 12m is 12 × 60000 = 720000 ms, and a bare 5 is minutes too, 300000 ms.
            Assert.Equal(12 * 60_000L, Time.CliTimeToMs("12m"));
            Assert.Equal(5 * 60_000L, Time.CliTimeToMs("5"));
            // 3hours is 10800000 ms and 4d is 345600000 ms.
            Assert.Equal(3 * 3_600_000L, Time.CliTimeToMs("3hours"));
            Assert.Equal(4 * 86_400_000L, Time.CliTimeToMs("4d"));
            // A unit with no number throws Java's NumberFormatException, which passes through to
            // the caller.
            Assert.Throws<java.lang.NumberFormatException>(() => Time.CliTimeToMs("d"));
        }

        [Fact]
        public void EachCommandIsUsableFromTheRoleItsGroupNames()
        {
            // Every registered command is checked against every role, and its namespace decides
            // which roles must be allowed.
            foreach (CliCommand command in Cli.cliCommands)
            {
                string group = command.GetType().Namespace;
                // The roles whose UsableBy returns true, in the enum's value order, so they
                // compare in order with the arrays below.
                var roles = Enum.GetValues<AdminRole>().Where(command.UsableBy).ToArray();
                // Commands in the "all" group must be usable by every role, plain players
                // included.
                if (group == "platform.cli.all") Assert.Equal(Enum.GetValues<AdminRole>(), roles);
                else if (group == "platform.cli.moderator") Assert.Equal(new[] { AdminRole.Moderator, AdminRole.Admin }, roles);
                else if (group == "platform.cli.admin") Assert.Equal(new[] { AdminRole.Admin }, roles);
                // Debug commands are for an admin only, if at all.
                else Assert.DoesNotContain(roles, r => r != AdminRole.Admin);
            }
        }
    }
}
