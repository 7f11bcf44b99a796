/*
 * Java-style blocking FIFO queue built on a BlockingCollection over a ConcurrentQueue. A capacity
 * of int.MaxValue means no bound. Offers reject null elements, and timeouts are converted to
 * milliseconds and clamped before the collection waits.
 */
using System.Collections.Concurrent;

namespace java.util.concurrent
{
	/// <summary>
	/// An optionally-bounded java.util.concurrent.BlockingQueue based on linked nodes.
	/// </summary>
	public class LinkedBlockingQueue<E> : BlockingQueue<E>
	{
		private readonly BlockingCollection<E> items;
		private readonly int capacity;
		
		public LinkedBlockingQueue() : this(int.MaxValue) { }
		
		public LinkedBlockingQueue(int capacity)
		{
			if (capacity <= 0) throw new System.ArgumentException();
			this.capacity = capacity;
			// Only a capacity other than int.MaxValue is given to the collection as a bound.
			items = capacity == int.MaxValue ? new BlockingCollection<E>(new ConcurrentQueue<E>()) 
				: new BlockingCollection<E>(new ConcurrentQueue<E>(), capacity);
		}

		public bool Offer(E e)
		{
			if (e == null) throw new System.NullReferenceException();
			// With no timeout, TryAdd returns false at once when the queue is full.
			return this.items.TryAdd(e);
		}
		
		public bool Offer(E e, long timeout, java.util.concurrent.TimeUnit unit)
		{
			if (e == null) throw new System.NullReferenceException();
			return items.TryAdd(e, ToWaitMillis(unit.ToMillis(timeout)));
		}
		
		public E Take()
		{
			return items.Take();
		}

		public E Poll(long timeout, TimeUnit unit)
		{
			// On timeout, default(E) is returned, which is null for reference types.
			return items.TryTake(out var e, ToWaitMillis(unit.ToMillis(timeout))) ? e : default(E);
		}
		
		public int Size()
		{
			return this.items.Count;
		}

		public int RemainingCapacity()
		{
			return (this.capacity == int.MaxValue) ? int.MaxValue : (this.capacity - this.items.Count);
		}
		
		/// <summary>
		/// Zero or negative waits become 0, meaning no wait, and very long waits are capped just
		/// below int.MaxValue.
		/// </summary>
		private static int ToWaitMillis(long ms)
		{
			if (ms <= 0)
				return 0;
			if (ms < int.MaxValue)
				return (int) ms;
			return int.MaxValue - 1;
		}
	}	
}
