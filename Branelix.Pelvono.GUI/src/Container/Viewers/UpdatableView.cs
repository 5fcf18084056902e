/*
 * Base view that binds to updatable data from the state tree and redraws when that data raises its
 * update events. Setting IsDisplayed only records the wanted state and starts a worker thread. The
 * worker subscribes to or unsubscribes from the data's events and repeats until the shown state
 * matches the wanted one. _objectForLock guards the wanted and finished flags, while the data
 * object is locked during each subscription change. SetNode must run first so that ao is set. Each
 * update shows a busy label and cursor, calls RefreshAll or RefreshNew, which subclasses override,
 * and then shows the refresh time.
 */
using System;
using System.Threading;
using log4net;
using System.Reflection;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	public class UpdatableView : ABaseView
	{
		/// <summary> Data, для визуализации </summary>
		protected BaseUpdatableData ao;
		/// <summary>
		/// Wanted display state, written by the IsDisplayed setter and read by the worker thread.
		/// </summary>
		private bool _threadIsDisplayed;
		/// <summary>
		/// True while no worker is running; the setter starts a new worker only while this is true.
		/// </summary>
		private bool _threadFinish = true;
		private object _objectForLock = new object();
		private System.ComponentModel.Container _components = null;
		/// <summary>
		/// Worker that runs Set_IsDisplayed. A Thread cannot be started twice, so a finished worker
		/// is joined and replaced.
		/// </summary>
		private Thread _thread;

		static protected readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private event BaseUpdatableData.OnUpdateHandler OnBeforeUpdateDataEvent;
		private event BaseUpdatableData.OnUpdateHandler OnUpdateDataEvent;

		public UpdatableView()
		{
			InitializeComponent();
			// Stored once so that the same delegate instances that were added can later be
			// removed.
			OnBeforeUpdateDataEvent = new BaseUpdatableData.OnUpdateHandler(OnBeforeUpdateData);
			OnUpdateDataEvent = new BaseUpdatableData.OnUpdateHandler(OnUpdateData);
			_threadIsDisplayed = base.IsDisplayed;
			_thread = new Thread( new ThreadStart(Set_IsDisplayed) );
		}


		protected override void Dispose( bool disposing )
		{
			// Asks the worker to detach from the data; this only starts the thread and does not
			// wait for it to finish.
			if ( !(ao==null) )
				if (IsDisplayed)
					IsDisplayed = false;
			if( disposing )
			{
				if (_components != null)
				{
					_components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		// Обязательный метод для поддержки конструктора - не нужно изменять
		// содержимое этого метода с помощью редактора кода.
		private void InitializeComponent()
		{
			this.Name = "UpdatableView";
		}
		#region Члены
		/// <summary>
		/// Данные, для визуализации
		/// </summary>
		public BaseUpdatableData Data
		{
			get { return ao; }
		}

		public override bool IsDisplayed
		{
			set
			{
				Monitor.Enter( _objectForLock );
				try
				{
					_threadIsDisplayed = value;
					// A running worker rechecks the wanted state before it finishes, so it picks
					// up this value without starting a second thread.
					if ( !_threadFinish ) return;
					if ( ( _thread.ThreadState != ThreadState.Unstarted) )
					{
						_thread.Join();
						_thread = new Thread( new ThreadStart(Set_IsDisplayed) );
					}
					_thread.Start();
					_threadFinish = false;
				}
				finally
				{
					Monitor.Exit(_objectForLock);
				}
			}
			get
			{
				return base.IsDisplayed;
			}
		}

		private void Set_IsDisplayed()
		{
			Monitor.Enter( _objectForLock );

			bool newStates;
			bool threadIsDisplayed;

			try
			{
				newStates = _threadIsDisplayed;
				// When the shown state already matches, the worker marks itself finished so the
				// next setter call can start a new one.
				if ( base.IsDisplayed == _threadIsDisplayed )
				{
					_threadFinish = true;
					return;
				}
				if ( ao == null )
				{
					// The wanted state differs here and needs data to attach to, so a view without
					// data fails on the worker thread.
					throw new ArgumentNullException( "У View'шки оказалась Data == null" );
				}
			}
			finally
			{
				Monitor.Exit(_objectForLock);
			}

			if ( newStates )
			{
				Monitor.Enter( ao );
				try
				{
					// If nobody listens yet, the view subscribes and triggers a fetch: immediately
					// when RefreshTime is 0, otherwise through DataNeeded.
					if ( !ao.IsThereOnUpdateSubscribers() )
					{
						ao.OnBeforeUpdate += OnBeforeUpdateDataEvent;
						ao.OnUpdate += OnUpdateDataEvent;
						if ( ao.RefreshTime == 0 )
						{
							ao.ForceUpdate();
						}
						else
						{
							ao.DataNeeded();
						}
					}
					else
					{
						// Others already listen, so both handlers are run once directly and the
						// view draws the current data without waiting for the next update.
						ao.OnBeforeUpdate += OnBeforeUpdateDataEvent;
						ao.OnUpdate += OnUpdateDataEvent;
						OnBeforeUpdateData();
						OnUpdateData();
					}
				}
				finally
				{
					Monitor.Exit( ao );
				}
				base.IsDisplayed = true;
			}
			else
			{
				Monitor.Enter( ao );
				try
				{
					ao.OnBeforeUpdate -= OnBeforeUpdateDataEvent;
					ao.OnUpdate -= OnUpdateDataEvent;
				}
				finally
				{
					Monitor.Exit( ao );
				}
				base.IsDisplayed = false;
			}

			Monitor.Enter( _objectForLock );
			try
			{
				// Another setter call may have changed the wanted state while the lock was
				// released. If so, the worker calls itself again to apply it; otherwise it marks
				// itself finished.
				threadIsDisplayed = !( base.IsDisplayed == _threadIsDisplayed );
				_threadFinish = !threadIsDisplayed;
			}
			finally
			{ 
				Monitor.Exit( _objectForLock );
			}

			if ( threadIsDisplayed )
				Set_IsDisplayed();
		}

		public override void SetNode( SystemStateNode node, BaseParams @params )
		{
			base.SetNode( node, @params );
			// Null data returns without error. Data of any other type leaves ao unchanged, so the
			// exception below fires only if ao is still null.
			BaseData data = TreeNode.Data;
			if ( data==null ) return;
				if( data is BaseUpdatableData )
				{
					ao = (BaseUpdatableData)data;
					// Links the data back to this view.
					ao.View = this;
				}
			if ( ao == null )
			{
				ArgumentException ae = new ArgumentException( "Данные пусты (null), или не возможно их приведение к типу BaseArrayListData");
				Log.Error( ae );
				throw ae;
			}
		}


		/// <summary>
		/// вызывается при обновлении данных до генерации OnUpdateData событий в data
		/// </summary>
		protected virtual void OnBeforeUpdateData() {}
		/// <summary>
		/// вызывается при обновлении данных после генерации OnUpdateData событий в data,
		/// вывод данных
		/// </summary>
		protected virtual void OnUpdateData()
		{
			try
			{
				string temp = "";
				// обработка события в ходе визуализации
				bool bUserInterfaceExists = GlobalSettings.MUserInterface!=null;
				if (bUserInterfaceExists)
					bUserInterfaceExists = !GlobalSettings.MUserInterface.MainContainer.IsDockingManagerSuspended();
				if (bUserInterfaceExists)
				{
					temp = GlobalSettings.MUserInterface.MainContainer.GetDockLabel( this );
					GlobalSettings.MUserInterface.MainContainer.SetDockLabel( this, temp + " - идет обновление..." );
					// Invoke needs a window handle, so this waits in 300 ms steps until one
					// exists; Invoke moves the cursor change onto the UI thread.
					while (!IsHandleCreated)
						System.Threading.Thread.Sleep(300);
					Invoke( new System.Windows.Forms.MethodInvoker( delegate()  {	Cursor = System.Windows.Forms.Cursors.AppStarting; } ) );
				}
				if ( ao.IsUpdatable )
					RefreshAll();
				else
					RefreshNew();
				ShowTime();
				if ( bUserInterfaceExists )
				{
					try
					{
						// A failed cursor reset is swallowed so that the dock label below is still
						// restored.
						Invoke( new System.Windows.Forms.MethodInvoker( delegate()  {	Cursor = System.Windows.Forms.Cursors.Default; } ) );
					}
					catch { }
					GlobalSettings.MUserInterface.MainContainer.SetDockLabel( this, temp );
				}
			}
			catch ( Exception )
			{ // для устойчивости - если перерисовки нет, то лучше это не замечать, чем потерять работоспособность всей системы
			}
		}

		/// <summary>
		/// добавление в rows/DataGrid новых колонок к старым
		/// </summary>
		public virtual void RefreshAll() { }
		/// <summary>
		/// перезапись всей таблицы (не поддерживает сохранение состояния GrouDataRow)
		/// </summary>
		public virtual void RefreshNew() { }

		public void ShowTime()
		{
			if ( GlobalSettings.MUserInterface == null ) return;
			// Auto-refresh counts as on whenever RefreshTime is not 0.
			GlobalSettings.MUserInterface.SetTime( this, ao.LastUpdateTime, ao.RefreshTime != 0, ao.Paused, ao.LastDataUpdateSuccess );
			GlobalSettings.MUserInterface.SetDataLoading( this );
		}


		public void ChangePaused()
		{
			// Toggles the pause and redraws the time display so the change shows at once.
			ao.Paused = !ao.Paused;
			ShowTime();
		}


		#endregion
	}
}
