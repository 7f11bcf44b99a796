/*
 * Carries a profile's data record. The constructor fills it for a given profile, and Handle
 * refills it for the sender, creating the record if missing.
 */
using platform.model.entity;

namespace platform.message.profile {
    public class ProfileDataInfo : ProfileMessage {
        internal ProfileData profileData;

        public ProfileDataInfo(Profile profile) {
            profileData = ProfileData.FindOrCreate(profile);
        }

        public override Message Handle() {
            profileData = ProfileData.FindOrCreate(sender);
            return this;
        }
    }
}
