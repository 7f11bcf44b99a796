/*
 * Keeps one avatar row per profile, holding the ids of five body-part types, and every read and
 * write goes through the one static dao. FindOrCreate returns the stored row when one exists.
 * Otherwise it builds a random look: it picks one Set value and draws COMMON head, body, leg and
 * back-arm parts from that set. It then matches the front arm to the back arm by filename and
 * saves the result before returning it.
 */
using System;
using java.util;

using System.Collections.Generic;
using platform;

using platform.message;

using javax.persistence;
using battle.util;

namespace platform.model.entity.avatar
{
    [Entity]
    [Table("avatars")]
    public class AvatarEntity : BaseEntity<int?>
    {
        private static Dao<AvatarEntity, int?> dao = new Dao<AvatarEntity, int?>();

        /// <summary>
        /// The profile id is the primary key, so a profile has at most one avatar row; Id() returns
        /// it.
        /// </summary>
        [Id]
        [Column("profile_id")]
        internal int? profileId;

        public int? head;

        public int? body;

        public int? leg;

        [Column("arm_back")]
        public int? armBack;

        [Column("arm_front")]
        public int? armFront;

        /// <summary>
        /// Transient, so the necklace list is never written to or read from the table.
        /// </summary>
        [Transient]
        public List<string> necklace;

        public static List<AvatarEntity> All()
        {
            return dao.FindAll();
        }

        /// <summary>
        /// Find avatar by profile
        /// </summary>
        /// <param name="profile">profile</param>
        public static AvatarEntity Find(Profile profile)
        {
            return dao.FindById(profile.Id());
        }

        public static AvatarEntity FindOrCreate(Profile profile)
        {
            AvatarEntity entity = dao.FindById(profile.Id());
            if (entity != null)
            {
                return entity;
            }

            AvatarTypeEntity.Set[] sets = (AvatarTypeEntity.Set[])Enum.GetValues(typeof(AvatarTypeEntity.Set));
            // All five parts below are drawn from this one set.
            AvatarTypeEntity.Set set = sets[RandomUtil.Rnd(sets.Length)];

            AvatarTypeEntity armBack      = AvatarTypeEntity.GetRandomPart(set, AvatarTypeEntity.Type.COMMON, AvatarTypeEntity.PartType.ARM_BACK);
            // The front arm is not drawn at random: it is the part whose filename equals the back
            // arm's with every "back" replaced by "front", so a back arm named "x_back" needs a
            // front arm named "x_front".
            AvatarTypeEntity armFront     = AvatarTypeEntity.Find(set, AvatarTypeEntity.Type.COMMON, AvatarTypeEntity.PartType.ARM_FRONT, armBack.filename.Replace("back", "front"));
            entity = new AvatarEntity(profile, AvatarTypeEntity.GetRandomPart(set, AvatarTypeEntity.Type.COMMON, AvatarTypeEntity.PartType.HEAD).id, AvatarTypeEntity.GetRandomPart(set, AvatarTypeEntity.Type.COMMON, AvatarTypeEntity.PartType.BODY).id, AvatarTypeEntity.GetRandomPart(set, AvatarTypeEntity.Type.COMMON, AvatarTypeEntity.PartType.LEG).id, armBack.id, armFront.id);
            entity.Save();
            return entity;
        }

        public static void DeleteFor(Profile p)
        {
            var av = AvatarEntity.Find(p);
            if (av != null) dao.Delete(av);
        }

        public AvatarEntity()
        {
        }

        public AvatarEntity(Profile profile, int? head, int? body, int? leg, int? armBack, int? armFront)
        {
            this.profileId = profile.Id();
            this.Set(head, body, leg, armBack, armFront);
        }

        public override int? Id()
        {
            return profileId;
        }

        public void Save()
        {
            dao.Save(this);
        }

        /// <summary>
        /// Overwrites all five part ids together and does not save; Save() must be called to
        /// persist them.
        /// </summary>
        public void Set(int? head, int? body, int? leg, int? armBack, int? armFront)
        {
            this.head = head;
            this.body = body;
            this.leg = leg;
            this.armBack = armBack;
            this.armFront = armFront;
        }
    }
}
