/*
 * Lists replays for the requester: those of a named profile or, when no name is given, the latest
 * 100, each lookup given the optional game type. The reply also carries the game servers. Filter
 * keeps only replays the requester played in or that are public.
 */
using java.lang;
using platform.model.entity;
using System.Collections.Generic;
using platform.service;
using platform.model.entity.replay;
using battle;

namespace platform.message.replay
{
    using Server = platform.model.entity.Server;
    public class ReplayListGames : ReceivableMessage
    {
        private string profileName;
        private Game.GameType? gameType;

        private List<GameReplayEntity> replays;
        private List<Server> servers;

        public override Message Handle()
        {
            servers = ServersService.Servers(Server.ServerRole.GAME);
            
            if (profileName != null)
            {
                Profile profile = Profile.FindByName(profileName);
                if (profile == null)
                {
                    // An unknown profile name fails rather than returning an empty list.
                    return Fail("The profile with name '" + profileName + "' doesn't exist.");
                }

                replays = Filter(sender, GameReplayEntity.Find(profile, gameType));
            }
            else
            {
                replays = Filter(sender, GameReplayEntity.FindLatest(100, gameType));
            }        

            return this;
        }

        /// <summary>
        /// Keeps a replay if the requester played in it or if it is public, in the order the lookup
        /// returned them.
        /// </summary>
        private List<GameReplayEntity> Filter(Profile requester, List<GameReplayEntity> replays)
        {
            List<GameReplayEntity> display = new List<GameReplayEntity>();
            foreach (GameReplayEntity replay in replays)
            {
                if (replay.InGame(requester))
                {
                    display.Add(replay);
                }
                else if (replay.IsPublic())
                {
                    display.Add(replay);
                }
            }

            return display;
        }
    }
}
