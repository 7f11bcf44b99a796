/*
 * Runs the weekly ladder ceremony from a job thread. On the configured weekday, in a fixed time
 * zone, it posts heads-up announcements three hours and one hour before the configured hour, then
 * compiles the winners. Compiling saves the top three ranked players and the player with the most
 * ranked wins in the last seven days as weekly winners, each with a gold reward. It then grants
 * avatar parts to the top 50 by rating and refreshes the active winners for clients. When the
 * current week is the stored season end, it also awards the season, resets ratings and moves the
 * season end forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using platform.message;
using platform.message.chat;
using platform.message.lobby;
using platform.message.profile;
using platform.message.server;
using platform.model.entity;
using platform.model.entity.avatar;
using platform.model.entity.vars;
using platform.service.relay;
using platform.service.server;
using platform.util;
using Calendar = java.util.Calendar;

namespace platform.service
{
    public class WeeklyWinnerService
    {

        /// <summary>
        /// All day and hour checks in Execute use this zone, while week numbers elsewhere come from
        /// the default calendar.
        /// </summary>
        private static readonly java.util.TimeZone WINNER_TIMEZONE = java.util.TimeZone.GetTimeZone("Europe/Stockholm");

        /// <summary>
        /// Job states: Execute compares the incoming state against these so each announcement and
        /// the compile step fire once, until another step changes the state.
        /// </summary>
        private const int STATE_ANNOUNCED_3H = 1;
        private const int STATE_ANNOUNCED_1H = 2;
        private const int STATE_COMPILED_LIST = 3;

        private class WeeklyWinnersThread : JobThread
        {
            public WeeklyWinnersThread() : base("weekly_winners") { }

            /// <summary>
            /// Example with a required hour of 18 on the winner day: at hour 15 or 16 the
            /// three-hour notice fires unless the state is already 1. At hour 17 the one-hour
            /// notice fires. From hour 18 on, the list is built once and the state becomes 3. A
            /// state of 3 left from the previous week does not block next week's notices, because
            /// each notice only checks for its own value.
            /// </summary>
            public override int Execute(int currentState)
            {
                int winnerDay = Vars.WeeklyWinnersDay();
                int requiredHour = Vars.WeeklyWinnersHour();
                Calendar now = Calendar.GetInstance(WINNER_TIMEZONE);

                if (now.Get(Calendar.DAY_OF_WEEK) == winnerDay)
                { //day matches
                    int currentHour = now.Get(Calendar.HOUR_OF_DAY);

                    // Hours at or past the required hour never reach the heads-up branches, even
                    // after the list has been built.
                    if (currentHour >= requiredHour && currentState != STATE_COMPILED_LIST)
                    {
                        BuildWeeklyWinnerList();
                        currentState = STATE_COMPILED_LIST;
                    } else if (currentHour == (requiredHour-1) && currentState != STATE_ANNOUNCED_1H)
                    { // Hour is one hour in advance
                        AnnounceOneHourHeadsUp();
                        currentState = STATE_ANNOUNCED_1H;
                    }
                    else if (currentHour >= (requiredHour-3) && currentHour < (requiredHour-1) && currentState != STATE_ANNOUNCED_3H)
                    { // Hour is in three hours
                        AnnounceThreeHourHeadsUp();
                        currentState = STATE_ANNOUNCED_3H;
                    }
                } // else nothing

                return currentState;
            }
        } // WeeklyWinnersThread

        public static void InitWeeklyWinners()
        {
            new WeeklyWinnersThread().Start();
        }

        private static void BuildWeeklyWinnerList()
        {
            Announce("<color=#f1ebb4>Announcing weekly ladder winners!</color>");
        
            int currentWeek = WeeklyWinner.GetYearAndWeek(Calendar.GetInstance());

            Profile topRankedPlayer = BuildTopRankedPlayers(currentWeek);
            BuildTopWinningPlayer(currentWeek);

            if (topRankedPlayer != null)
            {
                // How many times in the history has this player won?
                int topPlayerWins = WeeklyWinner.CountWinTimes(topRankedPlayer);
                // CreateReward has already saved this week's winner record, so a count of 1 means
                // this is the player's first win.
                if (topPlayerWins == 1)
                {
                    Announce("<color=#c3be89>This was the first week " + topRankedPlayer.name + " took first place! Congratulations!</color>");
                }
                else
                {
                    Announce("<color=#c3be89>" + topRankedPlayer.name + " has won first place " + (topPlayerWins) + " times! Congratulations!</color>");
                }
            }

            AwardAvatars();

            Announce("<color=#c3be89>Full avatar sets have been awarded to top 1-10. Head, torso and legs to 11-25. Torso and legs to 26-50.</color>");

            LogUtil.game.Info("DONE UPDATING WEEKLY WINNERS");

            // Active winners are cleared only after the new records are saved and the avatars
            // granted; the fresh list is then broadcast.
            WeeklyWinner.ClearActiveWinners();
            MessageCenter.Broadcast(new UpdateWeeklyWinners(WeeklyWinner.GetActiveWinners()));

            // The season check runs after the weekly awards, so a season-end week gives both
            // weekly and season rewards.
            if (IsSeasonEnd() == true)
            {
                Announce("<color=#f1ebb4>Announcing season winners!</color>");
                AwardSeason();
                
                Announce("<color=#f1ebb4>Ratings have been reset, welcome to a new season!</color>");
            }
            else
            {
                int week = WeekLeftOfSeason();
                // A value above one prints "weeks"; any other value prints the singular.
                Announce("<color=#f1ebb4>The season ends in " + week + " week" + (week > 1 ? "s!" : "!") + "</color>");
            }
        }

        /// <summary>
        /// Season awards go to the top 25 by rating using dense ranks, where ties share a number
        /// and the next distinct rating takes the next one. Example: ratings 1500, 1500, 1480 give
        /// ranks 1, 1, 2, so two players are announced as winners. Every listed player gets the
        /// same parts; only the whisper text differs for rank 1.
        /// </summary>
        private static void AwardSeason()
        {
            List<ProfileRating> topRankedPlayers = ProfileData.GetTopRanked(25);

            int rankNumber = 0;
            int lastRating = int.MinValue;

            for (int i = 0; i < topRankedPlayers.Count; i++)
            {
                ProfileRating rating = topRankedPlayers[i];

                if (rating.rating != lastRating)
                {
                    rankNumber++;
                    lastRating = rating.rating;
                }

                if (rankNumber == 1)
                {
                    if (GiveAvatarParts(Profile.FindByName(rating.name), GetAvatarParts(330, 340)))
                        Whisper.SystemWhisper(rating.name, "Congratulation, you have won this seasons ranked competition! You have been awarded a special top-25 avatar head.");
                }
                else
                {
                    if (GiveAvatarParts(Profile.FindByName(rating.name), GetAvatarParts(330, 340)))
                        Whisper.SystemWhisper(rating.name, "Congratulation, you are in the " + rankNumber + " place this season! You have been awarded a special top-25 avatar head.");
                }

                if (rankNumber == 1)
                    Announce("<color=#c3be89>" + rating.name + " won this season! Congratulations!</color>");
                else if (rankNumber == 2)
                    Announce("<color=#c3be89>" + rating.name + " came second this season! Congratulations!</color>");
                else if (rankNumber == 3)
                    Announce("<color=#c3be89>" + rating.name + " came third this season! Congratulations!</color>");
            }

            // Ratings are reset only after every award has read them, and the next season end is
            // then set from today.
            ProfileData.ResetRatingEndOfSeason();
            BumpSeason();
        }

        /// <summary>
        /// Awards the top 50 profiles in three tiers by a zero-based dense rank over their ratings.
        /// Example: ratings 1600, 1600, 1550 give numbers 0, 0, 1, so tied players share a tier and
        /// more than ten players can land in the first tier.
        /// </summary>
        private static void AwardAvatars()
        {
            List<Profile> topPlayers = ProfileData.GetTopRankedProfiles(50);

            List<AvatarTypeEntity> top10Avatars = GetAvatarParts(324, 326, 334, 336);
            List<AvatarTypeEntity> head25Avatars = GetAvatarParts(331, 341);
            List<AvatarTypeEntity> torso25Avatars = GetAvatarParts(325, 335);
            List<AvatarTypeEntity> legs25Avatars = GetAvatarParts(333, 343);

            // The first tier gets all four groups combined, the second tier gets head, torso and
            // legs parts, and the rest get torso and legs only.
            List<AvatarTypeEntity> top25Avatars = new List<AvatarTypeEntity>(top10Avatars);
            top25Avatars.AddRange(head25Avatars);
            top25Avatars.AddRange(torso25Avatars);
            top25Avatars.AddRange(legs25Avatars);

            List<AvatarTypeEntity> top50Avatars = new List<AvatarTypeEntity>(head25Avatars);
            top50Avatars.AddRange(torso25Avatars);
            top50Avatars.AddRange(legs25Avatars);

            List<AvatarTypeEntity> top50PlusAvatars = new List<AvatarTypeEntity>(torso25Avatars);
            top50PlusAvatars.AddRange(legs25Avatars);

            int profileNumber = -1;
            int lastProfileRating = int.MinValue;

            foreach (Profile top in topPlayers)
            {
                // The counter starts at -1 and is advanced before the award, so the first player is
                // checked with 0, which places them in the top-10 tier.
                int profileRating = ProfileData.GetRating(top);
                if (profileRating != lastProfileRating)
                {
                    profileNumber++;
                    lastProfileRating = profileRating;
                }

                if (profileNumber < 10)
                {
                    // We give the top 1-10 winners a full set of avatar parts
                    if (GiveAvatarParts(top, top25Avatars))
                        Whisper.SystemWhisper(top.name, "Congratulations you are in the top 10! You've been awarded a special avatar set.");
                }
                else if (profileNumber < 25)
                { // We give the first 25 a variety of parts ...
                    if (GiveAvatarParts(top, top50Avatars))
                        Whisper.SystemWhisper(top.name, "Congratulations you are in the top 25! You've been awarded special head, torso and legs avatar parts.");
                }
                else
                { // The rest gets double parts 
                    if (GiveAvatarParts(top, top50PlusAvatars))
                        Whisper.SystemWhisper(top.name, "Congratulations you are in the top 50! You've been awarded special torso and leg avatar parts.");
                }
            }
        }

        /// <summary>
        /// Ids for which Find returns null are dropped, so the list can be shorter than the
        /// arguments, or empty.
        /// </summary>
        private static List<AvatarTypeEntity> GetAvatarParts(params int?[] parts)
        {
            List<AvatarTypeEntity> avatarParts = new List<AvatarTypeEntity>();

            for (int i = 0; i < parts.Length; i++)
            {
                var part = AvatarTypeEntity.Find(parts[i].Value);
                if (part != null)
                {
                    avatarParts.Add(part);
                }
            }
            return avatarParts;
        }

        /// <summary>
        /// Skips common parts and parts the profile already owns, and returns true only if at least
        /// one new part was unlocked; callers send their avatar whisper only when it is true.
        /// </summary>
        private static bool GiveAvatarParts(Profile profile, List<AvatarTypeEntity> parts)
        {
            bool newUnlock = false;
        
            foreach (AvatarTypeEntity newPart in parts)
            {
                if (newPart.type != AvatarTypeEntity.Type.COMMON && !AvatarUnlockEntity.HasUnlocked(profile, newPart))
                {
                    AvatarUnlockEntity.Unlock(profile, newPart);
                    newUnlock = true;
                }
            }

            return newUnlock;
        }

        /// <summary>
        /// Pairs the i-th of up to three top profiles with the i-th declared WinType value, saves
        /// and announces a reward for each, and returns the first profile, or null when nobody is
        /// ranked.
        /// </summary>
        private static Profile BuildTopRankedPlayers(int currentWeek)
        {
            List<Profile> topRankedPlayers = ProfileData.GetTopRankedProfiles(3);

            if (topRankedPlayers.Count == 0)
                return null;

            var winTypes = Enum.GetValues(typeof(WeeklyWinner.WinType));
            int typeIndex = 0;
            foreach (Profile p in topRankedPlayers)
            {
                WeeklyWinner.WinType type = (WeeklyWinner.WinType) winTypes.GetValue(typeIndex++);
                int reward = CreateReward(p, currentWeek, type);
                Announce("<color=#c3be89>" + type.AnnouncementName() + " (" + reward + " Gold): <color=#ff9966>" + p.name + "</color></color>");
            }

            return topRankedPlayers[0]; // return rank 1
        }

        /// <summary>
        /// Only the single profile with the most ranked wins in the last seven days is rewarded; if
        /// that profile cannot be found, nothing is saved.
        /// </summary>
        private static void BuildTopWinningPlayer(int currentWeek)
        {
            Calendar lastWeek = Calendar.GetInstance();
            lastWeek.Add(Calendar.DAY_OF_YEAR, -7); // Up to one week ago from now
        
            List<WeeklyWinner.RankedWinner> rankedWinners = WeeklyWinner.GetRankedWinsList(1, lastWeek);
        
            if (rankedWinners.Count != 0)
            {
                WeeklyWinner.RankedWinner topRankedWinner = rankedWinners[0];
                Profile p = Profile.FindById(topRankedWinner.profileId);
                if (p == null)
                    return;

                int reward = CreateReward(p, currentWeek, WeeklyWinner.WinType.MOST_WINS);

                // The whisper mentions avatar heads only when something new was unlocked.
                if (GiveAvatarParts(p, GetAvatarParts(332, 342)))
                    Whisper.SystemWhisper(p.name, "You've been awarded " + reward + " gold and special avatar heads for earning the Weekly Winner badge for Most Ranked Wins. Congratulations!");
                else
                    Whisper.SystemWhisper(p.name, "You've been awarded " + reward + " gold for earning the Weekly Winner badge for Most Ranked Wins. Congratulations!");

                Announce("<color=#c3be89>" + WeeklyWinner.WinType.MOST_WINS.AnnouncementName() + " (" + reward + " Gold): <color=#ff9966>" + p.name + "</color> (won " + topRankedWinner.wins + " ranked matches)</color>");
            }

            LogUtil.game.Info("DONE UPDATING TOP PLAYER");
        }

        private static void AnnounceThreeHourHeadsUp()
        {
            if (IsSeasonEnd())
                Announce("<color=#f1ebb4>Season winner and weekly ladder winners are determined in three hours!</color>");
            else
                Announce("<color=#f1ebb4>Weekly ladder winners are determined in three hours!</color>");
        }

        private static void AnnounceOneHourHeadsUp()
        {
            if (IsSeasonEnd())
                Announce("<color=#f1ebb4>Season winner and weekly ladder winners are determined in 60 minutes!</color>");
            else
                Announce("<color=#f1ebb4>Weekly ladder winners are determined in 60 minutes!</color>");
        }

        /// <summary>
        /// Saves the winner record before paying, so CountWinTimes sees it. The gold amount comes
        /// from a var keyed by the win type, and AddGold rejects zero or less, so that var must be
        /// positive.
        /// </summary>
        private static int CreateReward(Profile p, int currentWeek, WeeklyWinner.WinType winType)
        {
            WeeklyWinner winner = new WeeklyWinner(p, currentWeek, winType);
            winner.Save();
        
            int reward = Vars.WeeklyWinnersReward(winType.GoldRewardDatabaseName());
            // Adjust amount of gold
            TransactionService.AddGold(p, reward);
            // Update client so gold amount is correctly updated after adding it
            MessageCenter.Post(new ProfileDataInfo(p), p);

            return reward;
        }

        private static void Announce(string announcement)
        {
            RelayService.PostToGameAndLobbies(new AnnounceMessage(announcement));
        }

        private static bool IsSeasonEnd()
        {
            // True for the whole calendar week whose number equals the stored season end, so the
            // heads-ups and the compile step all get the same answer that week.
            return Calendar.GetInstance().Get(Calendar.WEEK_OF_YEAR) == Vars.SeasonNext();
        }

        private static void BumpSeason()
        {
            // Example: in week 10 with an eight-week season, 56 days are added and week 18 is
            // stored as the next season end.
            Calendar next = Calendar.GetInstance();
            next.Add(Calendar.DATE, (7 * Vars.SeasonWeeks()));
            Vars.SetSeasonNext(next.Get(Calendar.WEEK_OF_YEAR));
        }

        private static int WeekLeftOfSeason()
        {
            int weekNow = Calendar.GetInstance().Get(Calendar.WEEK_OF_YEAR);
            int seasonEndWeek = Vars.SeasonNext();
            return (WeeksLeftOfSeason(weekNow, seasonEndWeek));
        }

        /// <summary>
        /// Both week numbers are placed in the current week-based year and compared, and a negative
        /// gap is wrapped by adding 52. Example: week 50 now and end week 2 give -48, which plus 52
        /// is 4.
        /// </summary>
        private static int WeeksLeftOfSeason(int weekNow, int weekEnd)
        {
            org.joda.time.DateTime weekEndTime = new org.joda.time.DateTime(org.joda.time.DateTimeZone.UTC).WithWeekOfWeekyear(weekEnd);
            org.joda.time.DateTime weekNowTime = new org.joda.time.DateTime(org.joda.time.DateTimeZone.UTC).WithWeekOfWeekyear(weekNow);
            int difference = org.joda.time.Weeks.WeeksBetween(weekNowTime, weekEndTime).GetWeeks();
            if (difference < 0)
                difference += 52;
            return difference;
        }
    }
}
