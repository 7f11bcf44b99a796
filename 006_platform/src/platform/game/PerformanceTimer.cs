/*
 * Accumulates call counts and elapsed milliseconds per name. Start records a name and a running
 * stopwatch for the calling thread; Stop on the same thread adds one call and its elapsed time to
 * a shared totals table guarded by a lock, and ToString prints one line per name.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace platform.game {
	public class PerformanceTimer {
		private readonly ThreadLocal<KeyValuePair<string, Stopwatch>> current = new ThreadLocal<KeyValuePair<string, Stopwatch>>();
		private readonly Dictionary<string, long[]> totals = new Dictionary<string, long[]>();

		public void Start( string name ) {
			current.Value = new KeyValuePair<string, Stopwatch>( name, Stopwatch.StartNew() );
		}

		public void Stop() {
			var currentPair = current.Value;
			// A thread that never called Start holds the default pair with a null stopwatch, so
			// nothing is recorded.
			if( currentPair.Value == null ) return;
			currentPair.Value.Stop();
			lock( totals ) {
				if( !totals.TryGetValue( currentPair.Key, out var pair ) ) {
					totals[currentPair.Key] = pair = new long[2];
				}

				// Slot 0 counts calls and slot 1 sums milliseconds; runs of 3 and 5 ms under Chat
				// print as "Chat: 2 calls, 8 ms".
				pair[0]++;
				pair[1] += currentPair.Value.ElapsedMilliseconds;
			}
		}

		public override string ToString() {
			StringBuilder sw = new StringBuilder();
			lock( totals ) {
				foreach( var pair in totals ) {
					sw.Append( pair.Key ).Append( ": " ).Append( pair.Value[0].ToString() ).Append( " calls, " ).Append( pair.Value[1].ToString() ).Append( " ms\n" );
				}
			}
			return sw.ToString();
		}
	}
}
