/*
 * Keeps at most maxSize of the most recently added elements in FIFO order, dropping the oldest to
 * make room.
 */
using System.Collections.Generic;

namespace com.google.common.collect
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public sealed class EvictingQueue<E> : IEnumerable<E>
	{
		private readonly Queue<E> @delegate;
		private readonly int maxSize;
		private EvictingQueue(int maxSize)
		{
			if (maxSize < 0)
			{
				throw new System.ArgumentException("maxSize (" + maxSize + ") must >= 0");
			}
			this.@delegate = new Queue<E>(maxSize);
			this.maxSize = maxSize;
		}
		public static EvictingQueue<E> Create(int maxSize)
		{
			return new EvictingQueue<E>(maxSize);
		}
		public int RemainingCapacity()
		{
			return maxSize - Size();
		}
		public int Size()
		{
			return @delegate.Count;
		}
		public bool Add(E e)
		{
			// With maxSize 0 nothing is stored, yet the call still reports true.
			if (maxSize == 0)
			{
				return true;
			}
			// A full queue dequeues its head first: with maxSize 2 holding a, b, adding c leaves
			// b, c.
			if (Size() == maxSize)
			{
				@delegate.Dequeue();
			}
			@delegate.Enqueue(e);
			return true;
		}
		public bool Offer(E e)
		{
			return Add(e);
		}
		public E Peek()
		{
			// An empty queue yields default(E) instead of throwing.
			return @delegate.Count == 0 ? default(E) : @delegate.Peek();
		}

		public IEnumerator<E> GetEnumerator()
		{
			return @delegate.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
