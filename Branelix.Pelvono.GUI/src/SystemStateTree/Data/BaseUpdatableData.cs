/*
 * Runs a background refresh loop for a data source. SetParams starts a thread that repeatedly
 * calls DoUpdate1, which raises OnBeforeUpdate, calls the overridable UpdateData when OnUpdate has
 * a subscriber, records the outcome in counters, and then raises OnUpdate. RefreshTime chooses the
 * mode: non-zero updates on every tick unless Paused, while zero updates only on the first pass or
 * after ForceUpdate, and DataNeeded then raises the events on the caller's thread. Status fields
 * go through properties guarded by one private lock, and event raising is serialized by locking
 * the instance itself.
 */
using System;
using System.Threading;
using System.Data.OracleClient;
using System.Reflection;
using System.Globalization;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
	public abstract class BaseUpdatableData : BaseData
	{
		/// <summary>
		/// Also the pause after an unhandled exception in the loop and the wait between passes when
		/// RefreshTime is 0.
		/// </summary>
		private int _connWaitTime = 1000; // default single request to database waiting time
		/// <summary>
		/// Assigned only in SetParams; while it is null, DataNeeded and ForceUpdate signal nothing.
		/// </summary>
		private Thread _timerThread = null;
		// Wakes the refresh thread from its pause. An interrupt would also land in a request the
		// thread is making and leave its connection to the gateway taken.
		private readonly AutoResetEvent _wake = new AutoResetEvent(false);

		//lock object for shared fields
		private object _objectForLock = new object();

		/// <summary>
		/// Starts true so the first on-demand pass updates; cleared only after a successful
		/// UpdateData and set again by ForceUpdate.
		/// </summary>
		private bool _mForceDataUpdate = true;
		private bool ForceDataUpdate
		{
			get
			{
				bool result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = _mForceDataUpdate;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					_mForceDataUpdate = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}
		protected bool MLastDataUpdateSuccess;
		protected int MUpdatesCount;
		protected int MTriesCount;
		protected bool MPaused;
		protected int MRefreshTime;
		protected bool MInUpdate;
		protected DateTime MLastUpdateTime;
		protected long MRecLoaded = -1; //number of record, loaded to datamanger
		protected long MMaxRecords = -1;//maximum records to load
		protected bool MLoadBreaked = false;
		protected UpdatableView MView;
		protected bool MIsUptatable = false;

		public bool Paused
		{
			get
			{
				Monitor.Enter(_objectForLock);
				try
				{
					return MPaused;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MPaused = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public bool LastDataUpdateSuccess
		{
			get
			{
				Monitor.Enter(_objectForLock);
				bool result;
				try
				{
					result = MLastDataUpdateSuccess;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MLastDataUpdateSuccess = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public bool InUpdate
		{
			get
			{
				bool result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MInUpdate;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
		}

		public int UpdatesNumber
		{
			get
			{
				int result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MUpdatesCount;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
		}

		private void IncreaseUpdatesNumber()
		{
			Monitor.Enter(_objectForLock);
			try
			{
				MUpdatesCount++;
			}
			finally
			{
				Monitor.Exit(_objectForLock);
			}
		}

		public int TriesNumber
		{
			get
			{
				int result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MTriesCount;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
		}

		private void IncreaseTriesNumber()
		{
			Monitor.Enter(_objectForLock);
			try
			{
				MTriesCount++;
			}
			finally
			{
				Monitor.Exit(_objectForLock);
			}
		}

		public int RefreshTime
		{
			get
			{
				int result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MRefreshTime;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					// Non-positive values are ignored, so this setter cannot switch to on-demand
					// mode: setting 0 after 5000 keeps 5000. The field stays 0 until a positive
					// value is set.
					MRefreshTime = (value > 0 ? value : MRefreshTime);
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public DateTime LastUpdateTime
		{
			get
			{
				DateTime result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MLastUpdateTime;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MLastUpdateTime = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public long RecLoaded
		{
			get
			{
				Monitor.Enter(_objectForLock);
				long result;
				try
				{
					result = MRecLoaded;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MRecLoaded = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public long MaxRecords
		{
			get
			{
				long result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MMaxRecords;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MMaxRecords = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public void ClearRecCounter()
		{
			// Resets to -1, the value the field starts with.
			MRecLoaded = -1;
		}

		public bool LoadBreaked
		{
			get
			{
				bool result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MLoadBreaked;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MLoadBreaked = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public UpdatableView View
		{
			get
			{
				UpdatableView result;
				Monitor.Enter(_objectForLock);
				try
				{
					result = MView;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
				return result;
			}
			set
			{
				Monitor.Enter(_objectForLock);
				try
				{
					MView = value;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
		}

		public abstract bool IsUpdatable { get; }

		public abstract object Data { get; }

		public delegate void OnUpdateHandler();

		public event OnUpdateHandler OnBeforeUpdate;
		public event OnUpdateHandler OnUpdate;

		public bool IsThereOnBeforeUpdateSubscribers()
		{
			return (OnBeforeUpdate != null);
		}

		public bool IsThereOnUpdateSubscribers()
		{
			return (OnUpdate != null);
		}

		public void DataNeeded()
		{
			// With a refresh period the thread is only woken to run its next pass early; with
			// RefreshTime 0 the events fire right here, without calling UpdateData.
			if (RefreshTime != 0)
			{
				if (_timerThread != null)
					_wake.Set();
			}
			else
			{
				// This is the same instance lock DoUpdate takes around its events, so handlers
				// never run on both threads at once.
				Monitor.Enter(this);
				try
				{
					if (this.OnBeforeUpdate != null)
						OnBeforeUpdate();
					if (this.OnUpdate != null)
						OnUpdate();
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Does nothing before SetParams has started the thread; the wake cuts its pause short.
		/// </summary>
		public void ForceUpdate()
		{
			if (_timerThread != null)
			{
				ForceDataUpdate = true;
				_wake.Set();
			}
		}

		protected void RefreshTimerHandler()
		{
			// The refresh thread uses ru-RU culture with "." as decimal separator, so number
			// formatting and parsing on it use a dot.
			CultureInfo ci = CultureInfo.CreateSpecificCulture("ru-RU");
			ci.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = ci;
			while (true)
			{
				try
				{
					// While OraGuard.Test() returns false, the loop polls every 500 ms and makes
					// no update.
					if (!OraGuard.Test())
					{
						Thread.Sleep(500);
						continue;
					}
					if (RefreshTime == 0)
					{
						// A failed UpdateData leaves UpdatesNumber and the force flag unchanged,
						// so before the first success, or after ForceUpdate, it is retried about
						// every _connWaitTime ms.
						if (UpdatesNumber == 0 || ForceDataUpdate)
							DoUpdate1();
						_wake.WaitOne(_connWaitTime);
					}
					else
					{
						// Paused skips the update but the loop still waits RefreshTime ms, e.g.
						// 5000, or less when _wake is set.
						if (!Paused)
							DoUpdate1();
						_wake.WaitOne(RefreshTime);
					}
				}
				catch (ThreadInterruptedException)
				{
				}
				catch (ThreadAbortException)
				{
					// An abort, as the finalizer sends, ends the loop; any other exception is
					// logged and followed by a _connWaitTime pause.
					return;
				}
				catch (Exception e)
				{
					Log.Error(e);
					try
					{
						Thread.Sleep(_connWaitTime);
					}
					catch (ThreadInterruptedException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Runs one update pass and logs instead of propagating any exception, so the refresh loop
		/// keeps going.
		/// </summary>
		public void DoUpdate1()
		{
			try
			{
				DoUpdate();
			}
			catch (Exception exp)
			{
				Log.Error("BaseUpdatableDta.DoUpdate1: " + exp.Message);
				Log.Error(exp);
			}
		}

		/// <summary>
		/// The instance lock is held only while raising OnBeforeUpdate and OnUpdate, not during the
		/// data load between them.
		/// </summary>
		private void DoUpdate()
		{
			bool anyoneAttached = false;
			Monitor.Enter(this);
			try
			{
				try
				{
					if (OnBeforeUpdate != null)
						OnBeforeUpdate();
					// UpdateData runs only if OnUpdate has a subscriber at this moment; OnUpdate
					// is checked again after the load, so a handler added meanwhile is still
					// raised.
					anyoneAttached = OnUpdate != null;
				}
				catch (Exception exp)
				{
					Log.Error(exp);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
			if (anyoneAttached)
			{
				// Brackets only the UpdateData call and is reset in finally even when it throws.
				MInUpdate = true;
				try
				{
					try
					{
						LastDataUpdateSuccess = UpdateData();
						// Each call that returns counts as a try; only true counts as an update
						// and clears the force flag, e.g. false then true gives TriesNumber 2 and
						// UpdatesNumber 1. A thrown exception counts as neither.
						IncreaseTriesNumber();
						if (LastDataUpdateSuccess)
						{
							IncreaseUpdatesNumber();
							ForceDataUpdate = false;
						}
					}
					catch (Exception exp)
					{
						Log.Error(exp);
					}
				}
				finally
				{
					MInUpdate = false;
				}
			}
			Monitor.Enter(this);
			try
			{
				try
				{
					if (OnUpdate != null)
					{
						OnUpdate();
					}

				}
				catch (Exception exp)
				{
					Log.Error(exp);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The finalizer aborts the refresh thread and waits up to 2 seconds for it. Not at exit:
		/// Mono then finalizes every object, with the threads already suspended, so each wait took
		/// its full 2 seconds and an abort could meet a thread object finalized before.
		/// </summary>
		~BaseUpdatableData()
		{
			if (_timerThread != null && !Environment.HasShutdownStarted)
			{
				_timerThread.Abort();
				_timerThread.Join(2000);
			}
		}

		/// <summary>
		/// Default load step: stamps MLastUpdateTime and reports success; the boolean result drives
		/// the counters in DoUpdate.
		/// </summary>
		public virtual bool UpdateData() // вызывается из потока обновления данных
		{
			MLastUpdateTime = DateTime.Now;
			return true;
		}

		public override void SetParams(BaseParams Params)
		{
			base.SetParams(Params);
			// Started right after base.SetParams, so subclass overrides that call this first do
			// their own setup while the thread may already be running.
			_timerThread = new Thread(new ThreadStart(this.RefreshTimerHandler));
			_timerThread.Start();
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
