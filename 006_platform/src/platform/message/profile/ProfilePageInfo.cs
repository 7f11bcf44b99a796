/*
 * Builds a profile page reply: the page of the profile with the given id or, when no id is given,
 * the sender's own page. Fields come from the profile's data record, game statistics, the rating
 * service, the avatar, the tournament necklace lookup, the idol setup and card counts, and the
 * message returns itself. Unlocked avatar and idol types, teeth and whether the necklace is hidden
 * are filled only for the sender's own page and stay null for another profile.
 */
using System;
using java.lang;
using java.util;
using battle;
using platform.model.entity;
using platform.model.entity.achievement;
using platform.model.entity.avatar;
using platform.model.entity.idol;
using platform.service;
using platform.service.achievement;
using System.Collections.Generic;
using CallersBane.Gameplay;
using CallersBane.Server.Tournament;
using platform.model.entity.card;
using AvatarEntity = platform.model.entity.avatar.AvatarEntity;
using Card = platform.model.entity.card.Card;
using Game = battle.Game;
using IdolSetupEntity = platform.model.entity.idol.IdolSetupEntity;

namespace platform.message.profile
{
    public class ProfilePageInfo : ProfileMessage
    {
        public String name;
        public int gold;
        public int rating;
        public int gamesPlayed;
        public int gamesWon;
        public int rankedWon;
        public int limitedWon;
        public int rank;
        public int winsForRank;

        public long scrollsCommon;
        public long scrollsUncommon;
        public long scrollsRare;
        public int uniqueTypes;

        public Calendar lastGamePlayed;

        public AvatarEntity avatar;
        public IdolSetupEntity idols;

        public List<int> unlockedAvatarTypes;
        public List<short> unlockedIdolTypes;
        public List<short> unlockedAchievementTypes;
        
        public List<string> teeth;
        public bool? necklaceHidden;

        /// <summary>
        /// When non-null, Handle loads this profile instead of the sender's.
        /// </summary>
        [SkipInMessage]public int? profileId;

        /// <summary>
        /// Starts at 1, but Handle overwrites it from ProfileData.GetRanking once a profile is
        /// found.
        /// </summary>
        public int ranking = 1;

        public override Message Handle() {
            Profile profile;
            if (profileId != null) {
                profile = Profile.FindById(profileId);
            } else {
                profile = sender;
                unlockedAvatarTypes = AvatarUnlockEntity.GetAllUnlocks(sender);
                unlockedIdolTypes = IdolUnlockEntity.GetAllUnlocks(sender);
            }

            // A null here means no profile has the requested id.
            if (profile == null) {
                return Fail("User profile was not found");
            }

            ProfileData profileData = ProfileData.FindOrCreate(profile);

            name = profile.name;
            gold = profileData.gold;
            rating = profileData.rating;
            gamesPlayed = GameStat.GamesPlayed(profile);
            gamesWon = GamePlayerStat.GamesWon(profile);
            limitedWon = GamePlayerStat.GamesWon(profile, Game.GameType.MP_LIMITED);
            rankedWon = GamePlayerStat.GamesWon(profile, Game.GameType.MP_RANKED);
            ranking = ProfileData.GetRanking(profile);
            // Both rank and the wins still needed for it come from the rating service, using the
            // profile's data record.
            rank = RatingService.GetRankFor(profileData);
            winsForRank = RatingService.GetWinsNeededForRank(profileData);

            avatar = AvatarEntity.FindOrCreate(profile);
            // The necklace shown on the avatar is read from the tournament store for any viewed
            // profile.
            NecklaceLookup sql = new NecklaceLookup(new TournamentStore());
            avatar.necklace = sql.Shown((int)profile.Id());

            if (profileId == null)
            {
                teeth = sql.Teeth((int)profile.Id());
                necklaceHidden = sql.Hidden((int)profile.Id());
            }
            
            idols = IdolSetupEntity.FindOrCreate(profile, IdolSetupEntity.IdolSetupType.DEFAULT);

            GameStat gameStat = GameStat.LastGamePlayed(profile);
            // With no recorded game, lastGamePlayed stays null.
            lastGamePlayed = (gameStat == null) ? null : gameStat.Timestamp();

            // Cards are counted per rarity, passing the Rarity value cast to int.
            scrollsCommon = Card.CountRarity(profile, (int) Rarity.COMMON);
            scrollsUncommon = Card.CountRarity(profile, (int) Rarity.UNCOMMON);
            scrollsRare = Card.CountRarity(profile, (int) Rarity.RARE);
            uniqueTypes = Card.CountUnique(profile);

            // Achievement unlocks are filled for any viewed profile, unlike avatar and idol
            // unlocks.
            unlockedAchievementTypes = AchievementUnlockEntity.GetAllUnlocks(profile);
            return this;
        }
    }
}
