/*
 * Persists a periodic job's schedule: its next run time, interval, trigger count and a state code.
 * FindById loads a row under a pessimistic read lock, Trigger moves the schedule forward through
 * CalculateNextUpdateTime, and Save writes the change.
 */
using javax.persistence;
using java.util;
using System;

namespace platform.model.entity.job {
	[Entity]
	[Table("jobs")]
	public class JobEntity : BaseEntity<string> {

		[Id]
		[Column]
		private string id;
		[Column("interval_seconds")]
		private int intervalSeconds;
		[Column("next_update")]
		[Temporal(TemporalType.TIMESTAMP)]
		private Calendar nextUpdate;
		[Column("trigger_count")]
		private int triggerCount;
		[Column("state")]
		private int state;

		private static Dao<JobEntity, string> dao = new Dao<JobEntity, string>();

		public static JobEntity FindById(string id) {
			return dao.FindById(id, LockModeType.PESSIMISTIC_READ);
		}

		public override string Id() { return id; }

		/** True when no update is scheduled or the scheduled time has passed. */
		public bool IsExpired() {
			return nextUpdate == null || new GregorianCalendar().After(nextUpdate);
		}

		public int GetState() {
			return state;
		}

		/** Returns the scheduled next update time. */
		public Calendar CalculateNextUpdateTime() {
			// Cloning leaves nextUpdate untouched while the copy is moved; with no schedule, the
			// current time is the starting point.
			Calendar next = nextUpdate != null ? (Calendar) nextUpdate.Clone() : new GregorianCalendar();
			long nextExecution = next.GetTimeInMillis();
			long now = new GregorianCalendar().GetTimeInMillis();
			if (now >= nextExecution) {
				long intervalMillis = 1000L * Math.Max(intervalSeconds, 1);
				// Skips whole missed intervals and lands on the first slot strictly after now:
				// next at 0 s, interval 60 s and now 150 s give (1 + 150000/60000) * 60000 =
				// 180000, so the next run is at 180 s.
				long nextExecutionDelay = (1 + (  now - nextExecution) / intervalMillis) * intervalMillis;
				next.SetTimeInMillis(nextExecution + nextExecutionDelay);
			}
			return next;
		}

		/** Called to schedule the next update. */
		public void Trigger(int state) {
			nextUpdate = CalculateNextUpdateTime();
			triggerCount++;
			this.state = state;
		}

		public void Save() { dao.Save(this); }
	}
}
