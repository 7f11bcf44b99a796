namespace java.util.concurrent
{
	/// <summary>
	/// Conversions between time units. Conversions from finer to
	/// coarser granularities truncate toward zero, so lose precision; for example
	/// converting <tt>999</tt> milliseconds to seconds results in <tt>0</tt>.
	/// Conversions from coarser to finer granularities that would overflow
	/// saturate to <tt>long.MinValue</tt> or <tt>long.MaxValue</tt>.
	/// </summary>

	public static class TimeUnitExtensions
	{
		public static long ToNanos(this TimeUnit unit, long d)
		{
			return Scale(d, NanosPerUnit[(int)unit]);
		}

		public static long ToMillis(this TimeUnit unit, long d)
		{
			long r = NanosPerUnit[(int)unit];
			// Finer units divide and truncate toward zero, so 1999 microseconds gives 1 ms.
			// Coarser units multiply and saturate through Scale.
			return r < 1000000L ? d / (1000000L / r) : Scale(d, r / 1000000L);
		}

		public static long ToSeconds(this TimeUnit unit, long d)
		{
			long r = NanosPerUnit[(int)unit];
			return r < 1000000000L ? d / (1000000000L / r) : Scale(d, r / 1000000000L);
		}

		/// <summary>
		/// Indexed by (int)unit, so the order must follow the TimeUnit declaration, finest first.
		/// </summary>
		private static readonly long[] NanosPerUnit = new long[]{
			1L,
			1000L,
			1000000L,
			1000000000L,
			(unchecked((long)(0xdf8475800UL))),
			(unchecked((long)(0x34630b8a000UL))),
			86400000000000L
		};

		/// <summary>
		/// Scale d by m, checking for overflow.
		/// This has a short name to make above code more readable.
		/// </summary>
		private static long Scale(long d, long m)
		{
			// m is at least 1. Any d beyond ±over would overflow d * m, so those values clamp to
			// the long limits.
			long over = (long.MaxValue / m);
			if (d > over)
				return long.MaxValue;
			if (d < -over)
				return long.MinValue;
			return d * m;
		}
	}
}
