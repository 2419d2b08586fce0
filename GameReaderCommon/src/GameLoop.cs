/*
 * Runs a background thread that calls Elapsed at a fixed rate derived from Interval. Ticks are
 * planned against a stopwatch on a grid of 1000/TargetFramerate milliseconds, so they do not
 * drift. Setting Enabled while stopped starts a new thread, while stopping only sets Exit, which
 * the loop checks on each turn. A thread that is no longer loopThread leaves its loop, so only the
 * latest thread calls Elapsed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using log4net;

namespace GameReaderCommon
{
	public class GameLoop
	{
		private Thread loopThread;
		private double frameIndex;
		public Action<Object, ElapsedEventArgs> Elapsed { get; internal set; }

		/// <summary>
		/// Math.Min(10, 60) gives 10 frames per second by default, which is 100 ms per frame and
		/// matches interval.
		/// </summary>
		int TargetFramerate { get; set; } = (int)Math.Round(Math.Min(10d, 60d), 0);
		int interval = 100;
		Stopwatch StopWatch = new Stopwatch();
		public bool Exit = true;	

		private object lockobj = new object();

		public GameLoop() { }

		private void StartThread()
		{
			loopThread = new Thread(MainLoop);
			loopThread.Start();
		}

		public bool CheckThread()
		{
			// Restarts only a thread that was started once and has since died, and returns true
			// when it does.
			if (loopThread != null && !loopThread.IsAlive)
			{
				StartThread();
				return true;
			}
			return false;
		}

		public void MainLoop()
		{
			StopWatch.Start();

			while (!Exit && loopThread == Thread.CurrentThread)
			{
				try
				{
					if (Exit)
						break;

					lock (lockobj)
					{
						var framePlan = GetFramePlan();
						var elapsed = StopWatch.Elapsed;

						// Skips frames that are already past. At 100 ms per frame, with 350 ms
						// elapsed and frameIndex 2, the index climbs to 4 (400 ms), and the thread
						// then sleeps 51 ms.
						while (framePlan - elapsed.TotalMilliseconds  < 0)
						{
							frameIndex++;
							framePlan = GetFramePlan();
						}

						Thread.Sleep(Math.Max(0, (int) (framePlan - elapsed.TotalMilliseconds) + 1));

						frameIndex++;

						if(!Exit && loopThread == Thread.CurrentThread)
							Elapsed?.Invoke(this, null);
					}

				}
				catch (Exception e)
				{
					SimHub.Logging.Current.Error(e?.ToString() ?? "");
				}
				
			}
		}

		private double GetFramePlan()
		{
			return ((double)1000 / TargetFramerate) * frameIndex;
		}

		public int Interval
		{
			get => interval;
			set
			{
				if (interval != value)
				{
					lock (this)
					{
						interval = value;
						// Capped at 60 frames per second. Example: interval 10 gives 1000/10 =
						// 100, capped to 60. An interval of 0 divides to infinity and is then
						// capped at 60. At least 1 frame per second, so long or negative
						// intervals never give a zero or negative rate.
						TargetFramerate = (int)Math.Max(1, Math.Round(Math.Min(1000d / value, 60d), 0));
						// Setting frame 1 on a restarted stopwatch places the next tick one full
						// period away.
						frameIndex = 1;
						StopWatch.Restart();
					}
				}
			}
		}

		public bool Enabled
		{
			get => !Exit;
			set
			{
				if (Exit)
				{
					Exit = false;
					StartThread();
				}
				Exit = !value;
			}
		}
	}
}
