/*
 * Entity identity follows the id: two objects of the same runtime type are equal when their
 * non-null ids are equal, and an entity without an id equals only itself; the hash codes use the
 * same split.
 */
using System;
using java.util;
using platform.util;

namespace platform.model.entity
{
    [Serializable]
    public abstract class BaseEntity<ID> : IJavaHashCode
    {
        public abstract ID Id();

        public override bool Equals(Object other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            return Id() != null ? Id().Equals(((BaseEntity<ID>) other).Id()) : (object) this == other;
        }

        public int JavaHashCode()
        {
            return Id() != null ? JavaHash.HashCode(Id()) : JavaHash.IdentityHashCode(this);
        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }

        public override string ToString()
        {
            return ToStringBuilder.ReflectionToString(this);
        }
    }
}
