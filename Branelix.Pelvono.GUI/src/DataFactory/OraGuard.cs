using System;
using System.Data.OracleClient;
using System.Threading;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.DataFactory
{
	/// <summary>
	/// Background watchdog that checks the Oracle connection every 2 seconds and dims the UI while
	/// the connection is down.
	/// </summary>
	public static class OraGuard
	{
		private static OracleConnection _conn = null;
		private static Thread _timer = null;
		private static SomethingReadyNotifier gui = null;
		private static bool _disable;
		public class SomethingReadyNotifier
        {
			public event EventHandler SomethingReady;

			protected void OnSomethingReady()
			{
				if (SomethingReady != null)
					SomethingReady(this, EventArgs.Empty);
			}

			/// <summary>
			/// Raises SomethingReady on the main form's thread
			/// </summary>
			public void NotifySomethingReady()
			{
				// The worker thread must not touch forms directly, so the event is marshalled onto
				// the main form's thread.
				GlobalSettings.MUserInterface.BeginInvoke(new Action(OnSomethingReady));
			}
        }
		/// <summary>
		/// Written by the watchdog thread and read by other code without synchronization.
		/// </summary>
		public static bool State = true;
		/// <summary>
		/// Начинает выполнение цикла тестирования соединения на предмет корректности
		/// </summary>
		public static void Start(OracleConnection conn)
		{
			// A repeated Start only swaps the connection; the first call alone creates the thread.
			State = true;
			_conn = conn;
			if (_timer == null)
			{
				gui = new SomethingReadyNotifier();
				gui.SomethingReady += Gui_SomethingReady;
				// This is a background thread with an endless loop, so it does not keep the
				// process alive after the forms close.
				_timer = new Thread(Callback);
				_timer.IsBackground = true;
				_timer.Start();
			}
		}
		private static void Callback()
		{
			while (true)
			{
				Thread.Sleep(2000);
				try
				{
					// Go runs on every pass, so the UI gets a dim or undim request every 2 seconds
					// even when the state has not changed.
					State = Test();
					if (!State)
					{
						Go(true);
					}
					else
					{
						Go(false);
					}
					if (!State)
					{
						try
						{
							// While the connection is down, reauthorization is retried on each
							// pass. Its failures are ignored, as are all errors in this loop, so
							// the loop never stops.
							GlobalSettings.Sdbc.Authorize();
						}
						catch (System.Exception)
						{
							
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
		}
		private static WaitForm _waitForm = null;
		private static void Go(bool aDisable)
		{
			// _disable is handed to the UI thread through a static field, so a later Go can overwrite
			// it before the posted callback reads it.
			_disable = aDisable;
			gui.NotifySomethingReady();
		}

		private static void Gui_SomethingReady(object sender, EventArgs e)
		{
			DisableAll(_disable);			
		}
		public static bool Test()
		{
			// Without an Oracle connection the XML2SQL connector is in use, and its sign-in state
			// is the test.
			if (_conn == null) return GlobalSettings.Sdbc != null && GlobalSettings.Sdbc.IsAuthorized;
			try
			{
				using (var cmd = new OracleCommand())
				{
					// A minimal query run only to see whether the connection answers; any
					// exception counts as lost.
					cmd.CommandText = "select 1 from dual";
					cmd.Connection = _conn;
					cmd.ExecuteScalar();
					return true;
				}
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		private static void DisableAll(bool disable)
		{
			// The wait form is created lazily on the UI thread and reused afterwards.
			if (_waitForm == null)
				_waitForm = new WaitForm();
			_waitForm.Visible = disable;
			foreach (Form f in Application.OpenForms)
			{
				// The wait form itself stays fully opaque while every other open form is dimmed to
				// 80%.
				if (f == _waitForm) continue;
				f.Opacity = disable ? 0.8 : 1;
			}
		}
	}
}
