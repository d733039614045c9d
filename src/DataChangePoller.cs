/*
 * Runs a repeating poll on a one-shot System.Threading.Timer that re-arms itself after each tick,
 * so ticks never overlap and the Interval wait is measured from the end of one poll to the start
 * of the next. Subclasses put their work in runPolls, and any exception it throws is queued in
 * errors so the timer keeps running. startPolling, stopPolling and timertick share pollingTimer
 * and runtimer under timerLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SolviTec
{
	public class DataChangePoller : IDisposable
	{
		/// <summary>
		/// Given in seconds and multiplied by 1000 for the timer, so the default of 60 waits 60000
		/// ms.
		/// </summary>
		public int Interval { get; set; }
		protected int cycle_count { get; set; }

		protected const int maxcycles = 100;
		private bool runtimer = true;
		protected Queue<Exception> errors;
		private Timer pollingTimer;
		private TimerCallback timerCallback;
		private readonly object timerLock = new object();

		public DataChangePoller()
		{
			Interval = 60;
			errors = new Queue<Exception>();
		}

		public DataChangePoller(int interval)
		{
			Interval = interval;
			errors = new Queue<Exception>();
		}

		public virtual void startPolling()
		{
			lock (timerLock)
			{
				// While a timer exists, further calls do nothing, so a second start cannot create
				// a second timer.
				if (pollingTimer == null)
				{
					timerCallback = new TimerCallback(timertick);
					runtimer = true;
					// A period of -1 makes the timer fire once; timertick re-arms it after the
					// poll finishes.
					pollingTimer = new Timer(timerCallback, null, Interval * 1000, -1);
				}
			}
		}

		public void stopPolling()
		{
			if (pollingTimer != null)
			{
				Timer timercopy = pollingTimer;
				ManualResetEvent mre = new ManualResetEvent(false);
				// Clearing the field and the flag before disposing stops a tick in progress from
				// re-arming the timer; the tick re-arms under the same lock.
				lock (timerLock)
				{
					pollingTimer = null;
					runtimer = false;
				}
				timercopy.Change(-1, -1);
				// Dispose(WaitHandle) signals mre when any running callback has finished; the wait
				// is capped at 5000 ms, so stopPolling returns even if a poll hangs.
				timercopy.Dispose(mre);
				mre.WaitOne(5000);
				mre.Dispose();
			}
		}

		private void timertick(object state)
		{
			try
			{
				// Counted on every tick, including ticks that skip the poll because runtimer is
				// false.
				cycle_count++;
				if (runtimer)
				{
					runPolls();
				}
			}
			catch (Exception ex)
			{
				// Dispose sets errors to null, so a tick that ends after disposal drops its
				// exception here.
				errors?.Enqueue(ex);
			}
			
			lock (timerLock)
			{
				if (runtimer)
				{
					pollingTimer.Change(Interval * 1000, -1);
				}
			}
		}

		protected virtual void runPolls()
		{
			
		}

		bool disposing = false;
		public virtual void Dispose()
		{
			// The flag makes every Dispose call after the first do nothing.
			if (!disposing)
			{
				disposing = true;
				runtimer = false;
				stopPolling();
				if (errors != null)
				{
					errors.Clear();
					errors = null;
				}
			}
		}
	}
}
