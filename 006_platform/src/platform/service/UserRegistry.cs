/*
 * Tracks live network connections and which signed-in profile owns each one, using a channel group
 * and a two-way profile-channel map guarded by one lock. A channel joins the group on connect.
 * Sign-in binds it to a profile and drops any older channel for that profile. Disconnect first
 * unwinds the player's game, trade, queues, rooms, spectating and friend presence, then removes
 * the channel from both structures.
 */
using System.Collections.Generic;
using System.Linq;
using battle;
using com.google.common.collect;
using io.netty.channel;
using io.netty.channel.group;
using CallersBane.Gameplay;
using platform.message;
using platform.message.battle;
using platform.message.chat;
using platform.message.trade;
using platform.model.entity;
using platform.service.card;
using platform.service.friend;
using platform.service.relay;
using platform.service.spectate;
using platform.service.trade;
using platform.util;
using Game = battle.Game;
using GameUtil = battle.GameUtil;

namespace platform.service
{
    public abstract class UserRegistry
    {
        /// <summary>
        /// Holds every connected channel, signed in or not; a channel enters on connect and leaves
        /// only on disconnect.
        /// </summary>
        private static readonly DefaultChannelGroup activeChannels      = new DefaultChannelGroup();
        /// <summary>
        /// Keeps a one-to-one binding both ways: a profile has at most one channel and a channel at
        /// most one profile.
        /// </summary>
        private static readonly HashBiMap<Profile, Channel> profileChannelBiMap = HashBiMap<Profile, Channel>.Create();
        private static readonly object                      @lock        = new object();

        public static void OnConnect(Channel channel)
        {
            lock (@lock)
            {
                activeChannels.Add(channel);
            }
        }

        public static void OnDisconnect(Profile profile)
        {
            OnDisconnect(ChannelFor(profile));
        }

        /// <summary>
        /// Teardown runs outside the lock because it calls into other services; only the final
        /// removal takes the lock. A channel with no signed-in profile skips straight to that
        /// removal.
        /// </summary>
        public static void OnDisconnect(Channel channel)
        {
            Profile p = ProfileFor(channel);
            if (p != null)
            {
                Game game = GameRegistry.GameFor(p);
                if (game != null && !game.IsGameOver())
                {
                    MessageCenter.Post(new OpponentDisconnected(p), GameUtil.OpponentFor(game, p));
                }

                TradeView tradeInfo = TradeService.CancelTrade(p, false);
                if (tradeInfo != null)
                {
                    // Post a chat message to the room that the trade failed (because player quit)
                    Room room = Room.FindOrCreateByName(tradeInfo.GetRoomName());
                    MessageCenter.Post(new RoomChatMessage(room.name, "System", "Trade ended (partner withdrew)."), room);
                    
                    //Also inform the other trader that this trade is over
                    MessageCenter.Post(TradeResponse.CancelBargain(tradeInfo.from.profile, tradeInfo.to.profile), tradeInfo.from.profile, tradeInfo.to.profile);
                }
                QueueService.RemoveFromAllQueues(p);
                RoomRegistry.OnDisconnect(p);
                SpectateService.Leave(p);

                // Each joined flag sends its own offline notice, so a player flagged in several
                // places triggers one notice per flag.
                if (p.LocalData().joinedGame)
                    FriendService.OfflineAndNotifyFriends(p, ServerProfile.OnlineState.GAME);
                if (p.LocalData().joinedLobby)
                    FriendService.OfflineAndNotifyFriends(p, ServerProfile.OnlineState.LOBBY);
                if  (p.LocalData().joinedSpectate)
                    FriendService.OfflineAndNotifyFriends(p, ServerProfile.OnlineState.SPECTATE);
            }
            
            lock (@lock)
            {
                if (channel != null)
                    activeChannels.Remove(channel);

                // Removing by channel also clears the profile side of the binding, so later
                // ChannelFor and ProfileFor lookups return null for this pair.
                profileChannelBiMap.InverseRemove(channel);
            }
        }

        public static DefaultChannelGroup ActiveChannels()
        {
            return activeChannels;
        }

        public static void OnSignIn(Profile profile, Channel channel)
        {
            LogUtil.game.Info("onSignIn: " + java.lang.JString.ValueOf(profile) + " on " + channel);
            lock (@lock)
            {
                // The channel is unbound first because a bimap rejects binding a channel still
                // held by another profile; a different previous profile is only logged.
                Profile oldProf = profileChannelBiMap.InverseRemove(channel);
                if (oldProf != null && !profile.Equals(oldProf))
                {
                    LogUtil.game.Warn("New profile signed in on old channel!");
                }

                // Put returns the profile's previous channel; if that is another connection it is
                // disconnected, so signing in from a second client drops the first.
                Channel oldChan = profileChannelBiMap.Put(profile, channel);
                if (oldChan != null && !channel.Equals(oldChan))
                {
                    oldChan.Disconnect();
                }
            }

            // Notify opponent if this player's game was interrupted
            Game game = GameRegistry.GameFor(profile);
            // A game counts as interrupted only when it has a state handler, is not in the End
            // phase and is not over; only then is the opponent told the player is back.
            if (game != null && game.StateHandler() != null &&
                game.StateHandler().Phase() != GamePhaseType.End &&
                !game.IsGameOver())
            {
                MessageCenter.Post(new OpponentConnected(profile),
                    GameUtil.OpponentFor(game, profile));
            }
        }

        /// <summary>
        /// Only the profile binding is removed; the channel stays in the active group until it
        /// disconnects.
        /// </summary>
        public static void OnSignOut(Profile profile)
        {
            LogUtil.game.Info("onSignOut: " + java.lang.JString.ValueOf(profile));
            lock (@lock)
            {
                profileChannelBiMap.Remove(profile);
            }

            RoomRegistry.OnDisconnect(profile);
        }

        internal static Channel ChannelFor(Profile profile)
        {
            lock (@lock)
            {
                return profileChannelBiMap.Get(profile);
            }
        }

        public static Profile ProfileFor(Channel channel)
        {
            lock (@lock)
            {
                return profileChannelBiMap.InverseGet(channel);
            }
        }

        /// <summary>
        /// Scans every signed-in profile comparing ids, one full pass per call, and returns null
        /// when none matches.
        /// </summary>
        public static Profile ProfileFor(int? id)
        {
            foreach (Profile profile in AllProfiles())
            {
                if (profile.Id().Equals(id))
                {
                    return profile;
                }
            }
            return null;
        }

        public static Profile ProfileByName(string name)
        {
            var profiles = AllProfiles();
            foreach (Profile profile in profiles)
            {
                if (java.lang.JString.EqualsIgnoreCase(profile.name, name))
                {
                    return profile;
                }
            }
            return null;
        }

        public static System.Collections.Generic.ICollection<Profile> AllProfiles()
        {
            lock (@lock)
            {
                return profileChannelBiMap.KeySet();
            }
        }

        public static int Size()
        {
            lock (@lock)
            {
                return profileChannelBiMap.Count;
            }
        }

        /// <summary>
        /// Checks by id, so a different Profile object for the same account still counts as
        /// connected.
        /// </summary>
        public static bool IsConnected(Profile profile)
        {
            return ProfileFor(profile.Id()) != null;
        }

        public static string IpFor(Profile sender)
        {
            Channel channel = ChannelFor(sender);
            if (channel == null)
            {
                return "na";
            }
            return IpFor(channel);
        }

        /// <summary>
        /// Falls back to "na" when the remote address is not an IP endpoint.
        /// </summary>
        public static string IpFor(Channel channel)
        {
            var inetSocketAddress = channel.RemoteAddress() as System.Net.IPEndPoint;
            if (inetSocketAddress != null)
            {
                return inetSocketAddress.Address.ToString();
            }
            return "na";
        }

        /// <summary>
        /// Polls every 200 ms until the profile is no longer signed in or waitMs has passed. With a
        /// waitMs of 1000 it checks about five times and returns false if the profile is still
        /// connected. A waitMs of zero or less returns false without checking.
        /// </summary>
        public static bool AwaitDisconnected(Profile profile, long waitMs)
        {
            long startWait = java.lang.JavaSystem.CurrentTimeMillis();
            while (java.lang.JavaSystem.CurrentTimeMillis() - startWait < waitMs)
            {
                if (!IsConnected(profile))
                    return true;

                System.Threading.Thread.Sleep(200);
            }
            return false;
        }
    }
}
