/*
 * Loads built-in system profiles by fixed ids and changes a profile's feature type. Every lookup
 * returns a detached profile or null. The FindSystemProfile overloads, and the finders that call
 * them, also mark the result as a system profile in its local data; the finders that go through
 * _findSystemProfile do not. A feature change posts a SetFeatureType message for the profile and
 * notifies room users, ignoring any failure.
 */
using platform.model.entity;
using platform.service;
using platform.message;
using platform.message.profile;
using FeatureType = platform.model.entity.Profile.FeatureType;

namespace platform.util {
    public sealed class ProfileUtil {
        public const string MARKETPLACE_PROFILE_UUID = "@marketplace";
        private const string SHOPKEEPER_PROFILE_UUID = "Shopkeeper";
        private const string UPGRADE_PROFILE_UUID = "Upgrade";
        private const string LIMITED_PROFILE_UUID = "@limited";

        public static Profile FindMarketplace() {
            return _findSystemProfile(MARKETPLACE_PROFILE_UUID);
        }

        public static Profile FindShopkeeper() {
            return _findSystemProfile(SHOPKEEPER_PROFILE_UUID);
        }

        public static Profile FindUpgrade() {
            return _findSystemProfile(UPGRADE_PROFILE_UUID);
        }

        public static Profile FindLimited() {
            return _findSystemProfile(LIMITED_PROFILE_UUID);
        }

        public static Profile FindRobotProfile() {
            return _findSystemProfile("Robot");
        }

        public static Profile FindRobotTower() {
            return _findSystemProfile("RobotTower");
        }
        
        public static Profile FindDeckTemplateProfile() {
            return FindSystemProfile("DeckTemplate");
        }

        public static Profile FindRobotAdventureProfile() {
            return FindSystemProfile("RobotAdventure");
        }

        public static Profile FindUnittestProfile() {
            return FindSystemProfile("Unittest");
        }

        public static Profile FindRobotHard() {
            return FindSystemProfile("RobotHard");
        }

        /// <summary>
        /// Looks up by numeric id instead of uuid. A missing profile gives null before any detach
        /// or flag is applied.
        /// </summary>
        public static Profile FindSystemProfile(int? profileId) {
            Profile p = Profile.FindById(profileId);
            if (p == null) return null;
            p.Detach();
            p.LocalData().SetSystemProfile();
            return p;
        }

        public static Profile FindSystemProfile(string profileUuid) {
            Profile p = _findSystemProfile(profileUuid);
            if (p == null) return p;
            p.LocalData().SetSystemProfile();
            return p;
        }

        private static Profile _findSystemProfile(string profileUuid) {
            // A null uuid returns null without calling Profile.FindById.
            if (profileUuid == null) return null;
            Profile p = Profile.FindById(profileUuid);
            if (p == null) return null;
            return p.Detach();
        }

        public static void SetToPremium(Profile profile) {
            SetFeatureType(profile, FeatureType.PREMIUM);
        }

        public static void SetToDemo(Profile profile) {
            SetFeatureType(profile, FeatureType.DEMO);
        }

        private static void SetFeatureType(Profile profile, FeatureType featureType) {
            // The feature type is set first and stays set even if the notifications below fail.
            profile.SetFeatureType(featureType);
            // Any exception from posting the message or notifying rooms is swallowed. If Post
            // throws, room users are not notified.
            try {
                MessageCenter.Post(new platform.message.profile.SetFeatureType(featureType), profile);
                RoomRegistry.NotifyRoomUsersOfUpdate(profile);
            } catch (System.Exception) { /* ignore */
            }
        }
    }
}
