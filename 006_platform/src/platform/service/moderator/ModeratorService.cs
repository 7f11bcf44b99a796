/*
 * Applies room bans and chat mutes with capped durations, reports the time left as readable text,
 * and starts a background job that purges expired records. Ban stores the record, removes the
 * profile from the room registry, then posts that profile a system chat notice followed by a
 * room-exit message. Mute expiry is also handled lazily: UpdateMute, IsRestricted and GetMuteLeft
 * delete an expired mute record when they read one. UpdateMute also turns detected flooding into a
 * short mute. InitCleanup must be called for the purge job to run, and all formatting goes through
 * one shared PrettyTime instance.
 */
using System;
using java.lang;
using java.util;
using org.ocpsoft.pretty.time;
using platform.message.chat;
using platform.message.room;
using platform.model.entity;
using platform.model.entity.chat;
using platform.service.server;
using platform.util;

namespace platform.service.moderator
{
    public class ModeratorService
    {
        #region Bans

        /// <summary>
        /// 1000*60*60*24*7 is 604,800,000 ms, small enough that the int multiplication does not
        /// overflow before it is widened to long.
        /// </summary>
        const long MAX_BAN_TIME = 1000 * 60 * 60 * 24 * 7; // 7 days

        public static void Ban(Profile profile, Room room, long durationMs)
        {
            // A request for 10 days is cut to 7 days; zero or negative durations pass through
            // unchanged.
            durationMs = System.Math.Min(MAX_BAN_TIME, durationMs);

            BanEntity.Ban(profile, room.name, durationMs);
            // The ban is recorded before the profile leaves the room.
            RoomRegistry.OnExitRoom(room, profile);
            // The notice is posted before the RoomExit message, and both go only to the banned
            // profile.
            MessageCenter.Post(new RoomChatMessage(room.name, "System", BanMessage(durationMs, room.name)), profile);
            MessageCenter.Post(new RoomExit(room), profile);
        }

        public static void Unban(Profile profile, Room room)
        {
            BanEntity.Unban(profile, room.name);
        }

        /// <summary>
        /// Returns the remaining ban in ms, or 0 when there is no record; an expired record is
        /// deleted and its non-positive value is still returned, so callers should treat only
        /// values above 0 as banned.
        /// </summary>
        public static long UpdateBan(Profile profile, Room room)
        {
            var banEntity = BanEntity.Find(profile, room.name);
            if (banEntity == null)
                return 0;
            var msLeft = banEntity.MsLeft();
            if (msLeft <= 0)
                banEntity.Delete();
            return msLeft;
        }

        public static string BanMessage(long msLeft, string roomName)
        {
            // PrettyTime phrases an absolute instant relative to now, so the remaining time is
            // turned into a date msLeft ahead of the current clock.
            string prettyDurationLeft = format.Format(new Date(JavaSystem.CurrentTimeMillis() + msLeft));
            return "You have been banned from [" + roomName + "] for another " + prettyDurationLeft;
        }

        public static string AllBanned()
        {
            string r = "";
            foreach (var b in BanEntity.All())
            {
                // The ban id is composite, carrying both the profile id and the room name.
                var bid = b.Id();
                var p = Profile.FindById(bid.ProfileId());
                r += p.name + " in room [" + bid.Room() + "] for another " + format.Format(new Date(JavaSystem.CurrentTimeMillis() + b.MsLeft())) + "\n";
            }
            // An empty string means no ban records were listed.
            if (r.Length == 0)
                return "Nobody is banned.";
            return r;
        }

        #endregion

        #region Mutes

        const long MAX_MUTE_TIME = 1000 * 60 * 60 * 24 * 7; // 7 days
        /// <summary>
        /// 120,000 ms, applied automatically when flooding is detected.
        /// </summary>
        const long FLOOD_MUTE_TIME = 1000 * 60 * 2; // 2 minutes

        public static void Mute(Profile profile, long durationMs, bool restrict)
        {
            durationMs = System.Math.Min(MAX_MUTE_TIME, durationMs);
            MuteEntity.Mute(profile, durationMs, restrict);
        }

        public static void Unmute(Profile profile)
        {
            // Clears the profile's local flooding state as well as the stored mute.
            profile.LocalData().ResetFlooding();
            MuteEntity.Unmute(profile);
        }

        /// <summary>
        /// Returns the ms of mute left, or 0. The flood check only runs for profiles without a mute
        /// record, so an existing mute is never extended by flooding.
        /// </summary>
        public static long UpdateMute(Profile p)
        {
            var muteEntity = MuteEntity.Find(p);
            if (muteEntity == null)
            {
                if (p.LocalData().UpdateFlooding())
                {
                    // Flood mutes are never restricting, and the full 120,000 ms is returned right
                    // away.
                    Mute(p, FLOOD_MUTE_TIME, false);
                    return FLOOD_MUTE_TIME; // flood mute (from above)
                }
                return 0; // no mute entity
            }
            UpdateMuteEntity(muteEntity);
            // An expired mute has just been deleted, and its negative remainder is reported as 0.
            return System.Math.Max(0, muteEntity.MsLeft());
        }

        public static string MuteMessage(long msLeft)
        {
            // Integer division truncates: 150,000 ms gives 2 minutes, and 30,000 ms gives 0, which
            // is raised to 1.
            int minutesLeft = System.Math.Max(1, (int) (msLeft/(60 * 1000)));
            string minuteString = (minutesLeft > 1) ? "minutes" : "minute";
            return "You have been temporarily muted (for flooding the chat or by a moderator) for another " + minutesLeft + " " + minuteString + ".";
        }

        public static string AllMuted()
        {
            string r = "";
            foreach (var mute in MuteEntity.All())
            {
                // For mutes, the id is the profile id itself.
                var p = Profile.FindById(mute.Id());
                r += p.name + " for another " + format.Format(new Date(JavaSystem.CurrentTimeMillis() + mute.MsLeft())) + "\n";
            }
            if (r.Length == 0)
                return "Nobody is muted.";
            return r;
        }

        /// <summary>
        /// True only for a restricting mute with time left; an expired restricting mute is deleted
        /// and yields false.
        /// </summary>
        public static bool IsRestricted(Profile profile)
        {
            var muteEntity = MuteEntity.Find(profile);
            if (muteEntity == null)
                return false; // no mute entity
            if (!muteEntity.IsRestricted())
                return false; // mute entity not restricted
            UpdateMuteEntity(muteEntity);
            return muteEntity.MsLeft() > 0;
        }

        public static string GetMuteLeft(Profile p)
        {
            var muteEntity = MuteEntity.Find(p);
            // This fixed text is returned instead of a PrettyTime phrase when there is no record.
            if (muteEntity == null)
                return "0 minutes" ;
            UpdateMuteEntity(muteEntity);
            long muteLeft = System.Math.Max(0, muteEntity.MsLeft());
            return format.Format(new Date(JavaSystem.CurrentTimeMillis() + muteLeft));
        }

        /// <summary>
        /// Shared expiry step: it deletes the record once its remaining time reaches zero or less,
        /// and the caller keeps using the same object afterwards.
        /// </summary>
        static void UpdateMuteEntity(MuteEntity me)
        {
            if (me.MsLeft() <= 0)
                me.Delete();
        }

        #endregion

        public static void InitCleanup()
        {
            // Each call creates and starts a new job thread.
            new ModeratorServiceThread().Start();
        }

        static readonly PrettyTime format = new PrettyTime();

        class ModeratorServiceThread : JobThread
        {
            public ModeratorServiceThread()
                : base("moderator_service")
            {
            }

            public override int Execute(int currentState)
            {
                // Mutes are purged first, then bans.
                MuteEntity.DeleteExpired();
                BanEntity.DeleteExpired();
                return 0;
            }
        }
    }
}
