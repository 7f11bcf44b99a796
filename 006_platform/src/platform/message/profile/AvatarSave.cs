/*
 * Saves the sender's avatar. Each of the five part ids must name a known avatar type of the
 * matching part, and any type other than COMMON must be unlocked by the sender. Validation throws
 * IllegalActionException on the first bad part. The avatar is then created or updated, and the
 * avatar-save achievement is unlocked.
 */
using System;
using platform.model.entity.avatar;
using platform.service.achievement;
using platform.util;

namespace platform.message.profile {
    public class AvatarSave : ReceivableMessage {
        internal int? head;
        internal int? body;
        internal int? leg;

        internal int? armBack;

        internal int? armFront;

        public override Message Handle() {
            if (sender.IsDemo()) {
                return DemoFail();
            }
            // All five parts are checked before the avatar is loaded, so a bad part ends the
            // request with nothing written.
            Validate(head,AvatarTypeEntity.PartType.HEAD);
            Validate(body,AvatarTypeEntity.PartType.BODY);
            Validate(leg,AvatarTypeEntity.PartType.LEG);
            Validate(armBack,AvatarTypeEntity.PartType.ARM_BACK);
            Validate(armFront,AvatarTypeEntity.PartType.ARM_FRONT);

            AvatarEntity avatar = AvatarEntity.Find(sender);
            if (avatar == null) {
                // The first save creates the avatar entity; later saves overwrite all five parts.
                avatar = new AvatarEntity(sender,head,body,leg,armBack,armFront);            
            } else {
                avatar.Set(head,body,leg,armBack,armFront);    
            }
            avatar.Save();

            // Unlock is called on every successful save, not only the first.
            Achievements.AvatarSave.Unlock(sender);

            return Ok();
        }

        private void Validate(int? typeId, AvatarTypeEntity.PartType expectedPart) {
            AvatarTypeEntity avatarType = AvatarTypeEntity.Find(typeId);
            if (avatarType == null) {
                throw new IllegalActionException("Unknown avatar type.");
            }
            if (avatarType.part != expectedPart) {
                throw new IllegalActionException("Unexpected avatar part type.");                
            }

            if (avatarType.type != AvatarTypeEntity.Type.COMMON) 
            {
                if(!AvatarUnlockEntity.HasUnlocked(sender, avatarType))
                {
                    throw new IllegalActionException("Trying to save a locked avatar type.");                
                }
            }
        }
    }
}
