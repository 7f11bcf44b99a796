using System;
using System.Threading;
using platform.game;
using platform.model.entity;
using platform.model.entity.job;
using platform.util;

namespace platform.service.server
{
	public abstract class JobThread
	{
		private string id;
		public static ThreadPriority Priority = ThreadPriority.Normal;
		
		private readonly string name;
		private JobEntity job;
		private Thread thread;

		public abstract int Execute(int state);

		public const long MinimumThreadSleepSeconds = 1;

		/// <summary>
		/// The name is set before the check. An id with no JobEntity throws here.
		/// </summary>
		public JobThread(string id)
		{
			name = id;
			if (JobEntity.FindById(id) == null)
			{
				throw new InvalidOperationException(id + " isn't a valid job id");
			}
			this.id = id;
		}

		public void Start()
		{
			// Priority is read when the thread starts. Later changes affect only threads started
			// afterwards.
			thread = new Thread(Run) {IsBackground = true, Name = name, Priority = Priority};
			thread.Start();
		}

		public bool IsAlive()
		{
			return thread != null && thread.IsAlive;
		}

		public String GetName()
		{
			return name;
		}
		public virtual void Run()
		{
			while (true)
			{
				RunOnce();
				try
				{
					Thread.Sleep(1000);
				}
				catch (ThreadInterruptedException)
				{
				}
			}
		}
		
		public void RunOnce()
		{
			bool timerStarted = false;
			try
			{
				Dao.EntityManager();
				job = JobEntity.FindById(id);
				if (job.IsExpired())
				{
					GameServer.timer.Start("job_" + id);
					timerStarted = true;
					// Execute gets the stored state. The job is then reloaded in a fresh entity
					// manager, so Trigger works on a current row rather than one read before a
					// long run.
					int updatedState = Execute(job.GetState());
					Dao.SafeCloseEntityManager();
					Dao.EntityManager();
					job = JobEntity.FindById(id);
					job.Trigger(updatedState);
				}
			}
			catch (Exception e)
			{
				LogUtil.game.Error("Exception in " + id + " thread", e);
				// After a rollback the finally block still closes the manager, stops the timer if
				// it was started and clears job.
				Dao.Rollback();
				return;
			}
			finally
			{
				Dao.SafeCloseEntityManager();
				if (timerStarted)
				{
					GameServer.timer.Stop();
				}
				job = null;
			}
		}
		
		protected java.util.Calendar NextUpdateTime()
		{
			// Valid only while Execute runs. job is null outside RunOnce.
			return job.CalculateNextUpdateTime();
		}
	}
}
