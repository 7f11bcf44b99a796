/*
 * Reads the fixed catalogue of idol types from idol_types. The class is marked immutable and
 * stored in a read-only cache region. Each type has a name, a file name, a cost multiplier and a
 * kind that is common, unlockable or sold in the store. AllStoreIdols filters the full list in
 * memory instead of querying the database.
 */
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using platform.message;
using java.lang;
using System;
using System.Collections.Generic;

namespace platform.model.entity.idol
{
    [Entity]
    [Table("idol_types")]
    [Immutable]
    [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
    public class IdolTypeEntity
        : BaseEntity<short?>
    {
        private static Dao<IdolTypeEntity, short?> dao = new Dao<IdolTypeEntity, short?>();

        [Id]
        [GeneratedValue]
        internal short? id;

        internal String name;

        /// <summary>
        /// The kind is stored as its name, such as "STORE", not as a number.
        /// </summary>
        [Enumerated(EnumType.STRING)]
        public Type? type;
        public String filename;
        [Column("cost_multiplier")]
        [SkipInMessage]
        public double costMultiplier;

        public enum Type
        {
            COMMON,
            UNLOCKABLE,
            STORE
        }

        public static List<IdolTypeEntity> All()
        {
            return dao.FindAll();
        }

        public static List<IdolTypeEntity> AllStoreIdols()
        {
            var retSet = new List<IdolTypeEntity>();
            foreach (var idol in dao.FindAll())
                if (idol.type == Type.STORE)
                    retSet.Add(idol);
            return retSet;
        }

        public static IdolTypeEntity Find(short? typeId)
        {
            return dao.FindById(typeId);
        }

        public static short? GetDefaultId()
        {
            return (short?)1;
        }

        public override short? Id()
        {
            return id;
        }
    }
}
