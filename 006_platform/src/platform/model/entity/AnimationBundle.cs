/*
 * Stores animation bundle bytes and their hash in the animation_bundles table, using one shared
 * Dao for every query. Internal helpers read the hash, delete by id or clear the table. Find is
 * the public lookup and returns a bundle only when some card type uses it and that card type is
 * available.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using javax.persistence;
using platform.model.entity.card;
using platform.util;

namespace platform.model.entity
{
    [Entity]
    [Table("animation_bundles")]
    public class AnimationBundle : BaseEntity<long?>
    {
        /// <summary>
        /// Shared by every static helper and by Save, so all of them run in the calling thread's
        /// entity manager and its open transaction.
        /// </summary>
        private static readonly Dao<AnimationBundle, long?> dao = new Dao<AnimationBundle, long?>();

        [Id]
        [GeneratedValue]
        internal long? id;

        [Lob]
        public byte[] data;

        internal string hash;

        public override long? Id()
        {
            return id;
        }

        internal static string FindHash(long? animationBundleId)
        {
            // Only the hash column is selected, so the blob is not loaded; an id with no row gives
            // an empty list and the method returns null.
            List<string> list = dao.Query()
                .Where(r => Sql.Eq(r["id"], animationBundleId))
                .Select<string>(r => r.Str("hash"));

            if (list.Count == 0)
            {
                return null;
            }

            return list[0];
        }

        internal static void Delete(long? animationBundleId)
        {
            dao.Query()
                .Where(r => Sql.Eq(r["id"], animationBundleId))
                .Delete();
        }

        public static AnimationBundle Find(long? id)
        {
            // The card-type checks come before the load, so an unused or unavailable bundle is
            // refused even when its row exists.
            CardType type = CardType.FindByAnimationBundleId(id);

            if (type == null)
                throw new ArgumentException("The animation bundle with id '" + id + "' is not used on any card.");
            
            if (!type.available)
                throw new ArgumentException("The animation bundle with id '" + id + "' is not public yet.");

            return dao.FindById(id);
        }

        internal AnimationBundle Save()
        {
            // The stored entity returned by the DAO may be a different object, so its id is copied
            // back and the caller's instance carries the generated key.
            AnimationBundle entity = dao.Save(this);
            id = entity.id;

            return entity;
        }

        internal static void DeleteAll()
        {
            dao.DeleteAll();
        }
    }
}
