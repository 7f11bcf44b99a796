/*
 * An entry is an immutable pair of element and count. Only code in the same assembly can create
 * one; readers use the two getters.
 */
namespace com.google.common.collect
{
    public static class Multiset
    {
        public sealed class Entry<E>
        {
            private readonly E element;
            private readonly int count;

            internal Entry(E element, int count)
            {
                this.element = element;
                this.count = count;
            }

            public E GetElement()
            {
                return element;
            }

            public int GetCount()
            {
                return count;
            }
        }
    }
}
