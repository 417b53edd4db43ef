using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Common
{
	#region class MMTimer

	/// <summary>
	/// Represents a timer that has a high resolution.
	/// </summary>
	public sealed class MMTimer : IComponent, IDisposable
	{
		// mmsyserr.h
		private const int TIMERR_NOERROR = 0;

		// timer id created when resolution started
		private int timerID;

		//timer mode
		public enum TimerMode : int
		{
			/// <summary>
			/// Event occurs once, after Interval number of milliseconds, then timer is stopped
			/// </summary>
			OneShot = 0,

			/// <summary>
			/// Event occurs periodically at every Interval number of milliseconds
			/// </summary>
			Periodic = 1,
		}

		// properties
		private volatile TimerMode mode;
		private volatile int interval;

		// hold these so we don't have to marshal them every call
		private TimeProc timeProcPeriodic;
		/// <summary>
		/// The native timer holds only a function pointer, so these fields keep the delegates from
		/// being collected while it may still call them.
		/// </summary>
		private TimeProc timeProcOneShot;

		/// <summary>
		/// Raised on stop/start
		/// </summary>
		public event EventHandler Started;
		public event EventHandler Stopped;

		/// <summary>
		/// Raised every Interval number of milliseconds
		/// </summary>
		public event EventHandler Tick;

		/// <summary>
		/// Raised when Dispose() is called
		/// </summary>
		public event EventHandler Disposed;

		// event raisers
		private EventRaiser tickRaiser;

		// which thread to run the timer event on
		private Dispatcher synchronizingObject;

		// tick every TIMER_INTERVAL milliseconds from when we started if DontForgetEvents: every time otherwise.
		private long elapsedTicks;

		public Dispatcher  SynchronizingObject
		{
			get{ return synchronizingObject ;	}
			set{ synchronizingObject = value;	}
		}

		public bool DontForgetEvents
		{
			get{ return dontForgetEvents ;	}
			set{ dontForgetEvents = value;	}
		}

		private volatile bool disposed = false;
		private volatile bool dontForgetEvents = false;

		/// <summary>
		/// Creates a new multimedia timer using default settings
		/// </summary>
		/// <param name="aDispatcher"></param>
		public MMTimer(Dispatcher aDispatcher)
		{
			Initialize();
			this.SynchronizingObject = aDispatcher;
		}

		/// <summary>
		/// Creates a new multimedia timer using default settings
		/// </summary>
		public MMTimer()
		{
			Initialize();
		}

		~MMTimer()
		{
			// Kills a still-running native timer so it cannot call back into a collected object.
			if (IsRunning)
				timeKillEvent(timerID);
		}

		/// <summary>
		/// Frees timer resources
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;

			// Stop must run before disposed is set, because Stop throws once the timer is
			// disposed.
			if (IsRunning)
				Stop();

			disposed = true;
			OnDisposed(EventArgs.Empty);
		}

		/// <summary>
		/// Called by the constructors to initialize values
		/// </summary>
		private void Initialize()
		{
			Mode = TimerMode.Periodic;
			// Setting Interval here also computes the initial threshold for dropping early
			// callbacks.
			Interval = Capabilities.intervalMin;
			IsRunning = false;

			timeProcPeriodic = new TimeProc(TimerPeriodicEventCallback);
			timeProcOneShot = new TimeProc(TimerOneShotEventCallback);

			tickRaiser = new EventRaiser(OnTick);
		}

		private delegate void TimeProc(int id, int msg, int user, int param1, int param2);

		/// <summary>
		/// Calculate elapsedTicks
		/// </summary>
		private void CalculateElapsedTicks()
		{
			int dw_interval = Interval;

			// Stopwatch ticks are 100 ns, so 10000 equal one millisecond. For example, a 10 ms
			// interval gives 10*10000*0.99 - 3000 = 96000 ticks, or 9.6 ms. Callbacks arriving
			// sooner than that after the last accepted one are dropped.
			elapsedTicks = (long) (dw_interval * 10000L * 0.99) - 3000;	// Nur ganz geringer Toleranzwert soll bleiben für den weiteren Aufwand.
		}

		private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
		private volatile int anzForget = 0;

		/// <summary>
		/// Callback for multimedia timer when running in Periodic mode
		/// </summary>
		private void TimerPeriodicEventCallback(int id, int msg, int user, int param1, int param2)
		{
			if (!DontForgetEvents)
			{
				// Vergessen, wenn es noch nicht an der Zeit ist.
				if (stopwatch.Elapsed.Ticks < elapsedTicks)
				{
					// After 99 consecutive early callbacks the native timer is killed and
					// recreated with the same settings, and this callback then raises Tick instead
					// of being dropped.
					anzForget++;
					if (anzForget >= 99)
					{
						timeKillEvent(timerID);
						// Flag 0x100 is the synchronous-kill mode named in the comment, combined
						// with the mode value 0 or 1.
						timerID = timeSetEvent(Interval, 1, timeProcPeriodic, 0, (int) Mode | 0x00000100); // (int) TIME_KILL_SYNCHRONOUS
					}
					else
						return;
				}
				else
				{
					anzForget = 0;

					// reset for next check
					stopwatch.Restart();
				}
			}

			// run on separate thread?
			if (synchronizingObject != null)
				synchronizingObject.BeginInvoke(tickRaiser, new Object[] { EventArgs.Empty });
			else
				OnTick(EventArgs.Empty);
		}

		/// <summary>
		/// Callback for multimedia timer when running in OneShot mode
		/// </summary>
		private void TimerOneShotEventCallback(int id, int msg, int user, int param1, int param2)
		{
			// run on separate thread?
			if (synchronizingObject != null)
			{
				synchronizingObject.BeginInvoke(tickRaiser, new Object[] { EventArgs.Empty });
				// A one-shot timer is marked stopped after its single tick. With a dispatcher,
				// Tick is queued before Stopped, so handlers see them in that order.
				Stop();
			}
			else
			{
				OnTick(EventArgs.Empty);
				Stop();
			}
		}

		private delegate void EventRaiser(EventArgs e);

		/// <summary>
		/// Raises the Disposed event
		/// </summary>
		private void OnDisposed(EventArgs e)
		{
			if (Disposed != null)
				Disposed(this, e);
		}

		/// <summary>
		/// Raises the Started event
		/// </summary>
		private void OnStarted(EventArgs e)
		{
			if (Started != null)
				Started(this, e);
		}

		/// <summary>
		/// Raises the Stopped event
		/// </summary>
		private void OnStopped(EventArgs e)
		{
			if (Stopped != null)
				Stopped(this, e);
		}

		/// <summary>
		/// Raises the Tick event
		/// </summary>
		private void OnTick(EventArgs e)
		{
			if (Tick != null)
				Tick(this, e);
		}

		/// <summary>
		/// Starts the timer
		/// </summary>
		public void Start()
		{
			if (disposed)
				throw new ObjectDisposedException("MMTimer");

			if (IsRunning)
				return;

			// Set before timeSetEvent: a one-shot timer may fire, and its callback call Stop,
			// before timeSetEvent returns.
			IsRunning = true;

			if (Mode == TimerMode.Periodic)
				timerID = timeSetEvent(Interval, 1, timeProcPeriodic, 0, (int) Mode | 0x00000100); // (int) TIME_KILL_SYNCHRONOUS
			else
				timerID = timeSetEvent(Interval, 1, timeProcOneShot, 0, (int) Mode | 0x00000100); // (int) TIME_KILL_SYNCHRONOUS

			// timeSetEvent returns the new timer id, and 0 means it failed.
			if (timerID != TIMERR_NOERROR)
			{
				// raise started event
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(new EventRaiser(OnStarted), new Object[] { EventArgs.Empty });
				}
				else
					OnStarted(EventArgs.Empty);

				stopwatch.Start();
			}
			else
			{
				IsRunning = false;
				throw new TimerStartException("Unable to start MMTimer.");
			}
		}

		/// <summary>
		/// Stops the timer
		/// </summary>
		public void Stop()
		{
			if (disposed)
				throw new ObjectDisposedException("MMTimer");

			if (!IsRunning)
				return;

			int err = timeKillEvent(timerID);
			Debug.Assert(err == TIMERR_NOERROR);

			IsRunning = false;

			// raise stopped event
			if (synchronizingObject != null)
			{
				synchronizingObject.BeginInvoke(new EventRaiser(OnStopped), new Object[] { EventArgs.Empty });
			}
			else
				OnStopped(EventArgs.Empty);

			stopwatch.Stop();
		}

		/// <summary>
		/// Gets/sets the interval between Tick events, in milliseconds
		/// </summary>
		public int Interval
		{
			get
			{
				if (disposed)
					throw new ObjectDisposedException("MMTimer");

				return interval;
			}
			set
			{
				if (disposed)
					throw new ObjectDisposedException("MMTimer");

				// The limits come from the system capabilities read once in the static
				// constructor.
				if (value < Capabilities.intervalMin || value > Capabilities.intervalMax)
					throw new ArgumentOutOfRangeException("Interval", value, "MMTimer interval out of range.");

				interval = value;

				// The early-callback threshold is kept in step with every interval change.
				CalculateElapsedTicks();

				// if running, then stop and restart the timer with the new interval
				if (IsRunning)
				{
					Stop();
					Start();
				}
			}
		}
		
		/// <summary>
		/// Gets/sets timer mode how the Tick event occurs
		/// </summary>
		public TimerMode Mode
		{
			get
			{
				if (disposed)
					throw new ObjectDisposedException("MMTimer");

				return mode;
			}
			set
			{
				if (disposed)
					throw new ObjectDisposedException("MMTimer");

				// Restarting is required because the mode selects which callback and flags are
				// passed to timeSetEvent.
				mode = value;

				// if running, then stop and restart the timer with the new interval
				if (IsRunning)
				{
					Stop();
					Start();
				}
			}
		}

		/// <summary>
		/// Returns true if timer running
		/// </summary>
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Returns the timer capabilities of the system
		/// </summary>
		public static TimerCaps Capabilities { get; private set; }

		public struct TimerCaps
		{
			public int intervalMin;
			public int intervalMax;
		}

		[DllImport("winmm.dll")]
		private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

		[DllImport("winmm.dll")]
		private static extern int timeSetEvent(int delay,
											   int resolution,
											   TimeProc proc,
											   int user,
											   int mode);

		[DllImport("winmm.dll")]
		private static extern int timeKillEvent(int id);

		static MMTimer()
		{
			TimerCaps caps = new TimerCaps();

			timeGetDevCaps(ref caps, Marshal.SizeOf(caps));
			Capabilities = caps;
		}

		public ISite Site { get; set; }
	}

	#endregion

	#region class TimerStartException

	/// <summary>
	/// Occurs when the MultimediaTimer fails to start
	/// </summary>
	public class TimerStartException : System.ApplicationException
	{
		public TimerStartException(string message) : base(message)
		{
		}
	}
	#endregion
}
