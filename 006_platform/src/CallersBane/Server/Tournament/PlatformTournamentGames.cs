using System.Globalization;
using CallersBane.Server;
using platform;
using platform.message;
using platform.service;
using platform.message.cluster;
using platform.model.entity;
using platform.model.entity.setup;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// Starts tournament games on the platform: takes both players out of their queues and pending
    /// games, prepares a game server and sends them to it.
    /// </summary>
    public sealed class PlatformTournamentGames : ITournamentGames
    {
        public void Start(long tournamentId, BracketMatch match, int turnSeconds, int bankSeconds)
        {
            Profile p1 = Profile.FindById(match.Player(0));
            Profile p2 = Profile.FindById(match.Player(1));

            // Both players leave their queues and pending games first, so neither is matched
            // somewhere else while this game is being prepared.
            QueueService.RemoveFromAllQueues(p1);
            QueueService.RemoveFromAllQueues(p2);
            DropPreparedGames(p1, p2);

            // the game's setup: the tournament decks, the match the result goes to, the starter and the timers
            string serverMessage =
                  "tournamentDeck(P1);tournamentDeck(P2);"
                + "tournamentEnd(" + tournamentId.ToString(CultureInfo.InvariantCulture)
                + "," + match.Id.ToString(CultureInfo.InvariantCulture)
                + "," + match.GameNo.ToString(CultureInfo.InvariantCulture) + ");"
                + "starts(" + (match.StarterSlot == 0 ? "P1" : "P2") + ");"
                + "bankTimer(" + turnSeconds.ToString(CultureInfo.InvariantCulture)
                + "," + bankSeconds.ToString(CultureInfo.InvariantCulture) + ");";

            platform.model.entity.Server node = ClusterService.Prepare(battle.Game.GameType.MP_UNRANKED, p1, p2,
                "Tournament", "Tournament", SetupPipeEntity.Find("mp_unranked"), serverMessage);

            // send both players on to the game server
            MessageCenter.Post(new BattleRedirect(node.Ip(), node.port),
                UserRegistry.ProfileFor(p1.Id()) ?? p1, UserRegistry.ProfileFor(p2.Id()) ?? p2);
        }

        /// <summary>
        /// Removes the games on this node that either player is in.
        /// </summary>
        private static void DropPreparedGames(Profile p1, Profile p2)
        {
            foreach (ServerGame g in ServerGame.FindAllOnServer(Config.NodeId()))
            {
                // Skips games that neither player is in.
                if (g.profile1 != p1.Id() && g.profile2 != p1.Id()
                    && g.profile1 != p2.Id() && g.profile2 != p2.Id())
                {
                    continue;
                }

                ServerGame.DeleteById(g.Id());
            }
        }

        public bool HasGame(long gameId)
        {
            return GameRegistry.GameForGameId(gameId) != null;
        }

        public void LeaveQueues(int profileId)
        {
            Profile p = Profile.FindById(profileId);

            if (p != null)
            {
                QueueService.RemoveFromAllQueues(p);
            }
        }
    }
}
