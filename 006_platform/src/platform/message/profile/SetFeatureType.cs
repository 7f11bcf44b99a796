/*
 * Message carrying a profile feature type given to its constructor; unlike the receivable messages
 * here, it defines no Handle.
 */
using platform.model.entity;

namespace platform.message.profile {
    public class SetFeatureType : Message {
        public Profile.FeatureType featureType;

        public SetFeatureType(Profile.FeatureType featureType) {
            this.featureType = featureType;
        }
    }
}
