/*
 * Runs the main window of a camera-monitoring desktop app. It keeps a list of cameras, finds new
 * ones on a background thread through a set of finders, saves each camera as a serialized file,
 * and starts one external monitor process per camera. Those processes report back through
 * registered window messages and WM_COPYDATA, which WndProc turns into list refreshes, tray
 * balloons and restarts. A one-minute DispatcherTimer applies weekly schedules and restarts dead
 * monitors. Shared state is guarded by locks, and work from other threads reaches the UI through
 * the Dispatcher.
 */
using H.NotifyIcon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dorvoza
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		#region プロパティ

		/// <summary>
		/// A new WindowInteropHelper is built on every read. The handle is IntPtr.Zero until the
		/// window's HWND exists, so code that needs a real handle runs from Window_Loaded onward.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				var win = new WindowInteropHelper(this);
				return win.Handle;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for data binding and does nothing when nobody subscribes.
		/// Window_Loaded makes this window the notify icon's DataContext, so the tray tooltip can
		/// follow NotifyIconToolTipText through this call.
		/// </summary>
		protected virtual void OnPropertyChanged(string name)
		{
			if (PropertyChanged == null) return;
			PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public string NotifyIconToolTipText
		{
			get { return m_NotifyIconToolTipText; }
			set
			{
				m_NotifyIconToolTipText = value;
				OnPropertyChanged("NotifyIconToolTipText");
			}
		}

		/// <summary>
		/// Each name is registered with RegisterWindowMessage, so a monitor process that registers
		/// the same string gets the same message number. The numbers are only known at run time,
		/// which is why WndProc compares against these fields in an if/else chain instead of a
		/// switch on constants.
		/// </summary>
		private readonly int WM_LORBETIA_EVENT_BEGIN = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_EVENT_BEGIN");
		private readonly int WM_LORBETIA_EVENT_END = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_EVENT_END");
		private readonly int WM_LORBETIA_STARTED = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_STARTED");
		private readonly int WM_LORBETIA_STOPPED = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_STOPPED");
		private readonly int WM_LORBETIA_WAKEUP = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_WAKEUP");
		private readonly int WM_LORBETIA_SHUTDOWN = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_SHUTDOWN");

		/// <summary>
		/// Finders for the current search. Find adds to the list on the find thread while StopFind
		/// walks it on the UI thread to abort them, so additions, clearing and the abort loop all
		/// take lock(m_Finders).
		/// </summary>
		private List<Finder> m_Finders = new List<Finder>();
		/// <summary>
		/// Cameras shown in the list view. WndProc, the Scheduler, the tray tooltip and shutdown
		/// all walk this model to find a camera by its monitor process or state.
		/// </summary>
		private CameraListModel m_CameraListModel = new CameraListModel();
		private SearchCondition m_SearchCond = new SearchCondition();
		private AppConfig m_AppConfig = App.Config;

		private string m_NotifyIconToolTipText = "";

		/// <summary>
		/// USB capture cameras waiting for IconUpdator. FindAction enqueues on the UI thread and
		/// IconUpdator dequeues on its own thread, so both sides take m_IconRequestQueuLock.
		/// </summary>
		private Queue<Camera> m_IconRequestQueu = new Queue<Camera>();
		private readonly object m_IconRequestQueuLock = new object();

		/// <summary>
		/// m_BreakFind is set by StopFind and checked between cameras in StartupFind and between
		/// finders in Find. The flag does not interrupt a probe that is already running.
		/// </summary>
		private Thread m_FindThread;
		private bool m_BreakFind = false;
		/// <summary>
		/// Progress units for the search. At startup m_TotalDuty is the number of index entries;
		/// for a manual search it is the sum of the finders' Duty values. finder_End compares the
		/// two counters to decide when the search is over.
		/// </summary>
		private int m_TotalDuty = 0;
		private int m_TotalWork = 0;
		/// <summary>
		/// Ticks once a minute and runs Scheduler on the UI thread. Shutdown stops it before it
		/// closes the monitor processes.
		/// </summary>
		private DispatcherTimer m_ScheduleTimer;

		/// <summary>
		/// Holds the ids of announcement messages marked as read. The field stays null until
		/// LoadTrash succeeds, so readers check for null first.
		/// </summary>
		private Trash m_Trash;
		/// <summary>
		/// The balloon created most recently. Each ShowBalloon call replaces it, so CloseBalloon
		/// can only close the latest one.
		/// </summary>
		private BalloonTipCtrl m_Balloon;

		/// <summary>
		/// m_IconUpdateThread runs IconUpdator. It is started on the first USB camera and ended by
		/// Shutdown through m_BreakIconRequestQueu.
		/// </summary>
		private Thread m_IconUpdateThread;
		private bool m_BreakIconRequestQueu;
		
		/// <summary>
		/// Kept after AppConfig_Click so that dBalloonDelegate can hold back balloons while the
		/// settings dialog shows its notification page.
		/// </summary>
		private AppConfigWindow m_AppConfigWindow;

		/// <summary>
		/// Set once, at the start of Shutdown. After that, tooltip updates, balloons, new monitor
		/// starts and the work after a monitor stops are all skipped.
		/// </summary>
		private bool m_Sutdown;

		#endregion
		#region 構築処理

		public MainWindow()
		{
			Logging.Log.Info("メイン画面を表示します...");

			InitializeComponent();
			Title = App.AppName;

			Logging.Log.Debug("...collapse progress bar");
			ProgressFind.Visibility = System.Windows.Visibility.Collapsed;
			ProgressMessage.Visibility = System.Windows.Visibility.Collapsed;

			Logging.Log.Debug("...collapse trash box");
			TrashBox.Visibility = System.Windows.Visibility.Collapsed;
						
			Logging.Log.Debug("...fold left-side panel");
			// The column starts at zero width and is then folded. The first animation tick
			// computes 0 - 100 = -100, clamps it to 0 and stops the timer. The call therefore
			// mainly sets the splitter's tooltip and the right-pointing arrow.
			FindPanels.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
			FoldUnfoldFindPanel(true);

			// Editions without the RETAIN_EVENT_LIST capability purge the recorded files of listed
			// cameras here at startup, and again in Shutdown.
			if (!Availability.Get(App.License, BoolCaps.RETAIN_EVENT_LIST))
			{
				ClearRecords();
			}

			// LoadSettings returns how many camera files it could read. Any exception that escapes
			// it is fatal: the error is shown in a dialog and the process exits before any binding
			// is set up.
			int searched = 0;
			try
			{
				searched = LoadSettings();
			}
			catch (Exception ex)
			{
				Logging.Log.Error("システム障害: {0}", ex.Message);
				MessageDialog ed = new MessageDialog();
				ed.ShowErrorMessage(
					"システム障害", string.Format(Dorvoza.Properties.Messages.Default.MSG_FAIL_READ_SETTINGS, ex.Message), "IconError");
				Logging.Log.Info("終了");
				Environment.Exit( 0 );
			}

			Logging.Log.Debug("...binding search conditions");
			// Bound only after LoadSettings, because LoadSettings replaces m_SearchCond with the
			// loaded object. A binding set up earlier would point at the discarded default
			// instance.
			this.DataContext = m_SearchCond;
						
			Logging.Log.Debug("...binding camera list");
			CameraListView.DataContext = m_CameraListModel;

            // Without a usable network adapter only the USB search can work. The network options
            // are disabled, and the stored flags are forced to USB only so that Find builds no
            // network finders.
            if (m_SearchCond.SelectedAdapter == null)
            {
				Radio_H264.IsEnabled = false;
				CheckONVIF.IsEnabled = false;
				Radio_MJPG.IsEnabled = false;
				m_SearchCond.FindH264 = false;
				m_SearchCond.FindONVIF = false;
				m_SearchCond.FindMJPG = false;
				m_SearchCond.FindUSB = true;
            }

			if (m_SearchCond.SelectedAdapter == null)
			{
				Logging.Log.Warn("no available network adapter");
			}
            else
            {
				Logging.Log.Debug("network adapter is {0}", m_SearchCond.SelectedAdapter);
			}

			Logging.Log.Debug("...count known ip camera");
			// Shows how many H.264 and MJPEG camera models are known. With the user-extension
			// capability a non-zero extended count is appended: 12 system and 3 extended models
			// show as "12 + 3", while 12 and 0 show as "12".
			KnownIPCamera.Load();
			int sh = KnownIPCamera.CountSystemH264;
			int eh = KnownIPCamera.CountExtendedH264;
			int sm = KnownIPCamera.CountSystemMJPG;
			int em = KnownIPCamera.CountExtendedMJPG;

			if (Availability.Get(App.License, BoolCaps.IPCAMERA_USER_EXTENSION))
			{
				if (eh > 0)
					CountH264.Text = string.Format("{0} + {1}", sh, eh);
				else
					CountH264.Text = string.Format("{0}", sh);

				if (em > 0)
					CountMJPG.Text = string.Format("{0} + {1}", sm, em);
				else
					CountMJPG.Text = string.Format("{0}", sm);
			}
			else
			{
				CountH264.Text = string.Format("{0}", sh);
				CountMJPG.Text = string.Format("{0}", sm);
			}

			// With no readable camera files the search panel opens for a first search. Otherwise
			// StartupFind reconnects the stored cameras on m_FindThread, and the button turns into
			// a stop button, since FindButton_Click stops a search whenever the thread is alive.
			if (searched == 0)
			{
				Logging.Log.Debug("...unfold left-side panel");
				FoldUnfoldFindPanel(false);
			}
            else
            {
				Logging.Log.Debug("...start camera search");
				m_FindThread = new Thread(StartupFind);
				m_FindThread.Start();
				FindButton.Content = "中止";
			}
		}

		#endregion
		#region 開始・終了関連イベントハンドラ

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Logging.Log.Info("メイン画面を表示しました");

			// The HWND exists by the time Loaded is raised, so the handle read here and the
			// HwndSource below are real.
			int handle = this.Handle.ToInt32();
			Logging.Log.Debug("window handle 0x{0}", handle.ToString("X8"));

			Logging.Log.Debug("enable message handler...");
			// The hook routes every message for this window through WndProc. Without it none of
			// the monitor-process messages, snapshots or session-end messages would be seen.
			HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			src.AddHook(new HwndSourceHook(WndProc));

			Maximize(force : true);

			// The tray icon and minimizing to it are tied to the MINIMIZE_NOTIFY_ICON capability.
			// Editions without it get a collapsed, disabled icon, and UpdateNotifyIconToolTipText
			// returns early for them.
			if (Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON))
			{
				Logging.Log.Debug("show notify icon...");
				NotifyIcon.DataContext = this;
				NotifyIcon.Visibility = Visibility.Visible;
				UpdateNotifyIconToolTipText();
			}
            else
            {
				Logging.Log.Debug("disable notify icon...");
				NotifyIcon.Visibility = Visibility.Collapsed;
				NotifyIcon.IsEnabled = false;
			}
						
			// Minimizing at startup needs both the tray capability and the config option. The
			// startup balloon is not forced, but the window has just been minimized, so
			// dBalloonDelegate's minimized check lets it show.
			if (Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON) && m_AppConfig.MinimizeOnStartupActual)
			{
				Logging.Log.Info("起動時のオプションによって最小化します");
				Minimize( force : true );

				if (m_AppConfig.ShowNotifyBalloonOnStartup)
				{
					ShowBalloon(
						src: this, 
						msgid: null, 
						title: App.AppName + " 起動", 
						message: "起動時のオプションによって最小化し、タスクバーにある通知領域で実行しています", 
						footer: DateTime.Now.ToString("H時m分"), 
						icon: BalloonTipIcon.System, 
						delay: 0, 
						timeout: m_AppConfig.NotifyBalloonDurationShort, 
						force: false,
						show_read_button: false, 
						is_already_read: false,
						cb: null,
						act: BalloonClickAction.ShowMain);
				}
			}
            else
            {
				Maximize(force : true);
			}
						
			// Each announcement that has an id, is not obsolete, is not in the trash and targets
			// this product id or edition gets its own balloon, and the balloons are staggered.
			// With an initial delay of 3000 ms and an interval of 5000 ms, the first shows after
			// 3000 ms and the second after 8000 ms. Only messages that are shown advance the
			// delay.
			if (m_AppConfig.ShowNotifyBalloonOnAnnounce && App.Announce.Messages.Count > 0)
			{
				LoadTrash();
				
				int delay = m_AppConfig.AnnounceBalloonInitialDelay;
				foreach (Message msg in App.Announce.Messages)
				{
					if (msg.Id != null && msg.Id.Length > 0 && !msg.Obsolete)
					{
						bool already_read = false;
						// If LoadTrash failed, m_Trash may be null. All messages then count as
						// unread, and TrashMessage tries to load it again.
						if (m_Trash != null)
						{
							foreach (TrashedMessage trashed in m_Trash.Messages)
							{
								if (trashed.Id == msg.Id)
								{
									already_read = true;
									break;
								}
							}
						}

						if (!already_read)
						{
							bool for_myedition = false;
							// A single match is enough: either the exact formatted product id or
							// the flag for the running edition.
							if (App.License.FormattedProductID == msg.ProductID)
								for_myedition = true;
							if (msg.IsForFree && App.License.Edition == Edition.Free)
								for_myedition = true;
							if (msg.IsForLite && App.License.Edition == Edition.Lite)
								for_myedition = true;
							if (msg.IsForPro && App.License.Edition == Edition.Pro)
								for_myedition = true;
							if (for_myedition)
							{
								// Message levels other than Hint, Info and Alert keep the System
								// icon.
								BalloonTipIcon icon = BalloonTipIcon.System;
								switch (msg.Level)
								{
									case MessageLevel.Hint:
										icon = BalloonTipIcon.Hint;
										break;
									case MessageLevel.Info:
										icon = BalloonTipIcon.Info;
										break;
									case MessageLevel.Alert:
										icon = BalloonTipIcon.Alert;
										break;
								}

								ShowBalloon(
									src: this, 
									msgid: msg.Id, 
									title: msg.Title, 
									message: msg.Contents, 
									footer: FileUtil.ToDateString(msg.IssueDate), 
									icon: icon, 
									delay: delay, 
									timeout: m_AppConfig.NotifyBalloonDurationLong, 
									force: true, 
									show_read_button: true, 
									is_already_read: already_read,
									cb: null,
									act: BalloonClickAction.None); 

								delay += m_AppConfig.AnnounceBalloonInterval;
							}
						}
					}
				}
			}

			// Brings the IP panel and the find button in line with the radio buttons restored from
			// the loaded search conditions.
			EnableIPPanel();
			EnableFindButton();

			Logging.Log.Debug("start scheduler...");
			// A one-minute interval means schedule starts and stops, and crash restarts, take
			// effect within about a minute of their time.
			m_ScheduleTimer = new DispatcherTimer();
			m_ScheduleTimer.Interval = new TimeSpan(0, 1, 0);
			m_ScheduleTimer.Tick += new EventHandler( Scheduler );
			m_ScheduleTimer.Start();
		}

		#endregion
		#region  通知アイコン (実際の表示は　MainWindow.xaml を参照)

		/// <summary>
		/// Counts registered, active and in-event cameras and rebuilds the three-line tooltip.
		/// Setting the property raises PropertyChanged, so the bound tooltip updates. It is called
		/// after every camera state change handled in WndProc, after FindAction, and after a
		/// monitor stops.
		/// </summary>
		private void UpdateNotifyIconToolTipText()
		{
			if (!Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON))
			{
				return;
			}

			if (m_Sutdown)
			{
				return;
			}

			Logging.Log.Debug("update notify icon's tooltip");
			int registered = 0;
			int active = 0;
			int events = 0;
			if (m_CameraListModel != null)
			{
				registered = m_CameraListModel.Cameras.Count;
				foreach( Camera camera in m_CameraListModel.Cameras )
                {
					if (camera.IsActive)
						active++;
					if (camera.IsEvent)
						events++;
                }
			}

			NotifyIconToolTipText = string.Format(
				"{0} v{1} {2}\n" +
				"登録 {3}台 / 監視中 {4}台 / イベント発生中 {5}台\n" +
				"{6}",
				App.AppName, App.Version.ToString(3), App.License.ToString(),
				registered,
				active,
				events,
				"ここを左クリックで最大化 / 右クリックでメニュー表示"
				);
		}

		/// <summary>
		/// Closes any open custom balloon when the tray menu opens, so the two popups are not shown
		/// at once.
		/// </summary>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			if (NotifyIcon.CustomBalloon != null)
			{
				NotifyIcon.CustomBalloon.IsOpen = false;
			}
		}
			
		#endregion
		#region バルーンチップ

		/// <summary>
		/// Builds the balloon control on the calling thread and hands it, with its timing flags, to
		/// a BackgroundWorker. DoBalloon waits out the delay off the UI thread. dBalloonDelegate
		/// then decides on the UI thread whether to show it. force lets a balloon show even when
		/// the main window is not minimized.
		/// </summary>
		public void ShowBalloon(
			object src,
			string msgid,
			string title,
			string message,
			string footer, 
			BalloonTipIcon icon = BalloonTipIcon.System,
			int delay = 0,
			int timeout = 10000,
			bool force = false,
			bool show_read_button = false,
			bool is_already_read = false,
			BalloonClosingCallback cb = null,
			BalloonClickAction act = BalloonClickAction.None)
		{
			BalloonArg arg = new BalloonArg();
			m_Balloon = new BalloonTipCtrl(src);
			arg.balloon = m_Balloon;
			arg.balloon.MessageId = msgid;
			arg.balloon.Icon = icon;
			arg.balloon.Title = title;
			arg.balloon.Message = message;
			arg.balloon.ClickAction = act;
			// A balloon that closes itself when clicked gets no separate close button.
			arg.balloon.ShowCloseButton = (act == BalloonClickAction.Close) ? false : true;
			arg.balloon.ShowReadButton = show_read_button;
			arg.balloon.IsAlreadyRead = is_already_read;
			arg.balloon.Footer = footer;
			arg.balloon.ClosingCallback = cb;
			arg.balloon.BalloonTipClicked += new BalloonTipCtrl.BalloonTipClickHandler(balloon_BalloonClicked);
			arg.balloon.BalloonTipClosing += new BalloonTipCtrl.BalloonTipClosingHandler(balloon_BalloonClosing);
			arg.delay = delay;
			arg.timeout = timeout;
			arg.force = force;

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(DoBalloon);
			worker.RunWorkerAsync(arg);
		}

		public void CloseBalloon()
		{
			if (m_Balloon != null && m_Balloon.IsLoaded)
			{
				m_Balloon.Close();
			}
		}

		/// <summary>
		/// Carries one balloon request from ShowBalloon through the worker to the dispatcher. As a
		/// struct it is boxed into DoWorkEventArgs.Argument and unboxed by DoBalloon.
		/// </summary>
		private struct BalloonArg
		{
			public BalloonTipCtrl balloon;
			public int delay;
			public int timeout;
			public bool force;
		}

		private delegate void BalloonDelegate(BalloonArg arg);

		private void dBalloonDelegate(BalloonArg arg)
		{
			try
			{
				Logging.Log.Debug("show balloon...");
				Logging.Log.Debug("...source: {0}", (arg.balloon.Source != null) ? arg.balloon.Source.GetType().ToString() : "null");
				Logging.Log.Debug("...icon: {0}", arg.balloon.Icon);
				Logging.Log.Debug("...message id: {0}", (arg.balloon.MessageId != null) ? arg.balloon.MessageId : "null");
				Logging.Log.Debug("...title: {0}", arg.balloon.Title);
				Logging.Log.Debug("...show close button: {0}", arg.balloon.ShowCloseButton);
				Logging.Log.Debug("...show read button: {0}", arg.balloon.ShowReadButton);
				Logging.Log.Debug("...already read: {0}", arg.balloon.IsAlreadyRead);
				Logging.Log.Debug("...footer: {0}", arg.balloon.Footer);

				// Non-forced balloons show only while the main window is minimized. denyby keeps
				// the last reason that applied, so when several hold, the log names shutdown
				// first, then the notification page, then a maximized monitor window.
				bool cond = (WindowState == WindowState.Minimized) ? true : false;
				string denyby = "";
				if(!cond)
				{
					denyby = "main_window_maximized";
				}

				// For a camera balloon, the camera's monitor window style is read. A set
				// WS_MAXIMIZE bit means the monitor is being watched full screen, so a non-forced
				// balloon is held back.
				if (arg.balloon.Source != null && arg.balloon.Source.GetType() == typeof(Camera))
				{
					Camera camera = arg.balloon.Source as Camera;
					if (camera.Monitor != null && camera.IsActive)
					{
						IntPtr hwnd = camera.Monitor.MainWindowHandle;
						int mode = WindowsUtil.GetWindowLong(hwnd, WindowsUtil.GWL_STYLE);
						if ((mode & (int)WindowsUtil.WindowStyles.WS_MAXIMIZE) != 0)
						{
							cond = false;
							denyby = "monitor_window_maximized";
						}
					}
				}

				bool forappconfig = false;
				// While the settings dialog is active on its notification page, balloons from any
				// other source are held back, even forced ones. Only balloons whose source is that
				// page get through.
				if (m_AppConfigWindow != null && m_AppConfigWindow.IsActive && m_AppConfigWindow.SelectedPage.GetType() == typeof(AppNotificationPage) && arg.balloon.Source.GetType() != typeof(AppNotificationPage) ) 
				{
					forappconfig = true;
					denyby = "app_notification_page";
				}

				if (m_Sutdown)
                {
					denyby = "shutdown";
                }
				
				// The notification-page and shutdown checks cannot be overridden. force overrides
				// only the minimized and maximized-monitor conditions.
				if ( !forappconfig && !m_Sutdown && (cond || arg.force) )
				{
					// The tray menu is closed first so it does not cover the balloon. The timeout
					// is passed to the notify icon as the balloon's display time in milliseconds.
					NotifyIcon.ContextMenu.IsOpen = false;
					NotifyIcon.ShowCustomBalloon(arg.balloon, PopupAnimation.Slide, arg.timeout);
					System.Media.SystemSounds.Asterisk.Play();
					Logging.Log.Info("通知バルーンを表示しました");
				}
				else
				{
					Logging.Log.Info("通知バルーンを表示しませんでした（理由：{0}）", denyby.ToUpper());
				}
			}
			catch (Exception e)
			{
				Logging.Log.Error("BalloonDelegate failed: {0}", e);
			}
		}

		/// <summary>
		/// Runs on a pool thread, so sleeping through the delay does not freeze the UI. BeginInvoke
		/// returns to the UI thread, where the balloon, the window state and the notify icon must
		/// be used.
		/// </summary>
		private void DoBalloon(object sender, DoWorkEventArgs e)
		{
			BalloonArg arg = (BalloonArg)e.Argument;

			if (arg.delay > 0)
			{
				Thread.Sleep(arg.delay);
			}
			this.Dispatcher.BeginInvoke(new BalloonDelegate(dBalloonDelegate), arg);
		}

		/// <summary>
		/// A balloon with a read button records its read state when it closes. TrashMessage with
		/// add = IsAlreadyRead puts the id in the trash when it was marked read and takes it out
		/// when it was not.
		/// </summary>
		void balloon_BalloonClosing(object sender, EventArgs e)
		{
			BalloonTipCtrl balloon = sender as BalloonTipCtrl;
			string msgid = balloon.MessageId;

			Logging.Log.Debug(string.Format("closing balloon {0}...", msgid));

			if (balloon.ShowReadButton)
			{
				TrashMessage(msgid, balloon.IsAlreadyRead);
			}

			if (balloon.ClosingCallback != null)
			{
				balloon.ClosingCallback(string.Format("...balloon {0} closed", msgid));
			}

			Logging.Log.Info("通知バルーンを閉じました");
		}
			
		void balloon_BalloonClicked(object sender, EventArgs e)
		{
			BalloonTipCtrl balloon = sender as BalloonTipCtrl;
			string msgid = balloon.MessageId;

			Logging.Log.Debug("balloon clicked to {0}", balloon.ClickAction);

			// ShowMain brings back the main window. ShowMonitor brings the source camera's monitor
			// to the front. Close only records the read state, and any other action does nothing.
			switch (balloon.ClickAction)
			{
				case BalloonClickAction.ShowMain:
					{
						Maximize(force : false);
					}
					break;
				case BalloonClickAction.ShowMonitor:
					{
						if (balloon.Source != null)
						{
							try
							{
								// The cast fails for a source that is not a Camera, and that
								// exception is swallowed, so such a click does nothing.
								Camera camera = (Camera)balloon.Source;
								MaximizeRealTimeMonitor(camera);
							}
							catch (Exception)
							{
							}
						}
					}
					break;
				case BalloonClickAction.Close:
					{
						if (balloon.ShowReadButton)
						{
							TrashMessage(msgid, balloon.IsAlreadyRead);
						}
					}
					break;
			}
		}

		#endregion
		#region ごみ箱（既読の通知メッセージ）

		/// <summary>
		/// Marks a message read (add = true) or unread (add = false) and saves the trash only when
		/// it changes. Adding id "a" appends it and saves, and adding "a" again finds it and does
		/// nothing. Removing an id that is not in the trash also leaves the file untouched. A null
		/// or empty id is rejected before the trash is loaded.
		/// </summary>
		private void TrashMessage(string msgid, bool add = true)
		{
			if (msgid == null || msgid.Length == 0)
			{
				Logging.Log.Warn("in TrashMessage msgid equals null or empty");
				return;
			}

			// An unreadable trash file leaves nothing to mark.
			if (m_Trash == null && !LoadTrash()) return;
			TrashedMessage found = null;
			foreach (TrashedMessage d in m_Trash.Messages)
			{
				if (msgid == d.Id)
				{
					found = d;
					break;
				}
			}

			if (add && found == null)
			{
				Logging.Log.Debug("trash message {0}", msgid);
				m_Trash.Messages.Add(new TrashedMessage(msgid));
				if (StoreTrash())
				{
					Logging.Log.Info("通知メッセージ {0} を既読にしました", msgid);
				}
			}
			else if (!add && found != null)
			{
				Logging.Log.Debug("extract message {0} from trash", found.Id);
				m_Trash.Messages.Remove(found);
				if (StoreTrash())
				{
					Logging.Log.Info("通知メッセージ {0} を未読にしました", msgid);
				}
			}
		}

		/// <summary>
		/// Store is given only the type, while LoadTrash names ApplicationFolder.TrashFile. A
		/// failure is logged at debug level and returns false, which leaves the change in memory
		/// but not on disk.
		/// </summary>
		private bool StoreTrash()
		{
			Logging.Log.Debug("store trash...");
			try
			{
				Serializable.Store(typeof(Trash), m_Trash);
				return true;
			}
			catch (Exception e)
			{
				Logging.Log.Debug("store trash failed {0}", e.Message);
			}
			return false;
		}

		/// <summary>
		/// Replaces m_Trash with the file's contents. When Load throws, m_Trash keeps its previous
		/// value and false is returned, which TrashMessage uses to give up.
		/// </summary>
		private bool LoadTrash()
		{
			Logging.Log.Debug("load trash...");
			try
			{
				m_Trash = Serializable.Load(ApplicationFolder.TrashFile, typeof(Trash)) as Trash;
				return true;
			}
			catch (Exception e)
			{
				Logging.Log.Debug("load trash failed {0}", e.Message);
			}
			return false;
		}

		#endregion
		#region プロセス間メッセージ

		/// <summary>
		/// Mirrors the Win32 COPYDATASTRUCT that a WM_COPYDATA lParam points to. dwData is the
		/// sender's tag, cbData the byte count and lpData the payload. The payload is valid only
		/// while the message is being handled.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		private const int WM_COPYDATA = 0x00004A;
		/// <summary>
		/// MM_UPDATE_SNAPSHOT is the dwData tag of a snapshot payload. FOLD_UNFOLD_THRESUHOLD is
		/// the x position in pixels that separates an open left panel from a folded one.
		/// LEFT_PANEL_WIDTH is the widest the panel opens.
		/// </summary>
		private const int MM_UPDATE_SNAPSHOT = 0x0008;
		private const int FOLD_UNFOLD_THRESUHOLD = 300;
		private const int LEFT_PANEL_WIDTH = 600;

		/// <summary>
		/// Standard Win32 message numbers for the session-end query and the session-end notice.
		/// </summary>
		private const int WM_ENDSESSION = 0x0016;
		private const int WM_QUERYENDSESSION = 0x0011;

		private const int SW_HIDE = 0;

		private delegate void SetMainWindowHandleDelegate(Camera camera);

		// プロセス間メッセージ受信
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Every monitor process sends its own process id in wParam, and the camera is the one
			// whose Monitor.Id matches it. A begin for a camera already in an event is ignored.
			// Only the first begin marks it and shows the non-forced 2.5 s delayed balloon, whose
			// click opens that camera's monitor.
			if (msg == WM_LORBETIA_EVENT_BEGIN)
			{
				int wparam = wParam.ToInt32();
				Logging.Log.Debug("receive WM_LORBETIA_EVENT_BEGIN from process 0x{0}", wparam.ToString("X8"));
				foreach (Camera camera in m_CameraListModel.Cameras)
				{
					if (camera.Monitor != null)
					{
						if (camera.Monitor.Id == wparam)
						{
							if (camera.IsEvent) break;

							camera.IsEvent = true;
							Logging.Log.Info("イベントが開始しました - {0}", camera.Name);

							if (m_AppConfig.ShowNotifyBalloonOnEvent)
							{
								ShowBalloon(
									src: camera,
									msgid: null,
									title: "動体検知",
									message: string.Format("{0} が動体を検知しました", camera.Name),
									footer: DateTime.Now.ToString("H時m分"),
									icon: BalloonTipIcon.System,
									delay: 2500,
									timeout: m_AppConfig.NotifyBalloonDurationShort,
									force: false,
									show_read_button: false,
									is_already_read: false,
									cb: null,
									act: BalloonClickAction.ShowMonitor);
							}

							// The list refresh is queued instead of run inside the message hook.
							// Several messages arriving close together then each cost one queued
							// refresh.
							this.Dispatcher.BeginInvoke(new Action(() =>
							{
								CameraListView.Items.Refresh();
							}));

							break;
						}
					}
				}				
				UpdateNotifyIconToolTipText();
			}

			else if (msg == WM_LORBETIA_EVENT_END)
			{

				// The end of an event clears the flag and then checks the recording drive. A
				// low-disk balloon is therefore raised at most once per finished event.
				int wparam = wParam.ToInt32();
				Logging.Log.Debug("receive WM_LORBETIA_EVENT_END from process 0x{0}", wparam.ToString("X8"));

				foreach (Camera camera in m_CameraListModel.Cameras)
				{
					if (camera.Monitor != null)
					{ 
						if (camera.Monitor.Id == wparam)
						{
							camera.IsEvent = false;
							Logging.Log.Info("イベントが終了しました - {0}", camera.Name);
							this.Dispatcher.BeginInvoke(new Action(() =>
							{
								CameraListView.Items.Refresh();
							}));
							WatchDiskSpace(camera);
							break;
						}
					}
				}
				UpdateNotifyIconToolTipText();
			}

			else if (msg == WM_LORBETIA_STARTED)
			{
				// lParam is only logged. The scan runs under m_MonitorLock, as the stop handler's
				// scan does. When the process is found, the wait cursor set by
				// StartRealTimeMonitorAsync is cleared and the list redrawn.
				int pid = wParam.ToInt32();
				int aux = lParam.ToInt32();

				Logging.Log.Debug("receive WM_LORBETIA_STARTED from process 0x{0} with param 0x{1}", pid.ToString("X8"), aux.ToString("X8"));

				bool found = false;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_MonitorLock, ref lockTaken);
					foreach (Camera camera in m_CameraListModel.Cameras)
					{
						if (camera.Monitor != null)
						{
							if (camera.Monitor.Id == pid)
							{
								Logging.Log.Info("監視画面が開始しました - {0}", camera.Name);
								Logging.Log.Debug("...pid=0x{0}", pid.ToString("X8"));
								Logging.Log.Debug("...hwnd=0x{0}", camera.Monitor.MainWindowHandle.ToInt32().ToString("X8"));
								found = true;
							}
						}
					}
				}
				finally
				{
					if (lockTaken) Monitor.Exit(m_MonitorLock);
				}
				
				if (found)
				{
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						Mouse.OverrideCursor = null;
						CameraListView.Items.Refresh();
					}));
				}

				UpdateNotifyIconToolTipText();
			}

			else if (msg == WM_LORBETIA_STOPPED)
			{
				// lParam is the exit status. Zero is a normal exit. Any other value schedules a
				// one-shot restart one minute later through a DispatcherTimer that carries the
				// camera in Tag, and RestartMonitor stops that timer on its first tick.
				int pid = wParam.ToInt32();
				int aux = lParam.ToInt32();

				Logging.Log.Debug("receive WM_LORBETIA_STOPPED from process 0x{0} with param 0x{1}", pid.ToString("X8"), aux.ToString("X8"));

				Camera found = null;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_MonitorLock, ref lockTaken);
					foreach (Camera camera in m_CameraListModel.Cameras)
					{
						if (camera.Monitor != null)
						{
							if (camera.Monitor.Id == pid)
							{
								camera.IsEvent = false;

								found = camera;

								if (aux == 0)
								{
									Logging.Log.Info("監視プロセスが終了しました - {0}", camera.Name);
									break;
								}
								else
								{
									Logging.Log.Warn("監視プロセスが異常終了しました - {0}", camera.Name);
									Logging.Log.Info("1分後に監視プロセスを再起動します - {0}", camera.Name);

									DispatcherTimer timer = new DispatcherTimer();
									timer.Interval = new TimeSpan(0, 1, 0);
									timer.Tick += new EventHandler(RestartMonitor);
									timer.Tag = camera;
									timer.Start();
									break;
								}
							}
						}
					}
				}
				finally
				{
					if (lockTaken) Monitor.Exit(m_MonitorLock);
				}

				// The process is waited for on a worker so the hook returns at once.
				// OnLorbetiaStopped then clears Monitor and refreshes the list. During shutdown
				// this is skipped, because StopRealTimeMonitor does its own waiting.
				if (found != null && !m_Sutdown)
				{
					BackgroundWorker worker = new BackgroundWorker();
					worker.DoWork += new DoWorkEventHandler(OnLorbetiaStopped);
					worker.RunWorkerAsync( found );
				}

				handled = true;
			}

			else if (msg == WM_COPYDATA)
			{
				// Payload layout: bytes 0 to 3 hold the monitor process id, 4 to 7 the width, 8 to
				// 11 the height, then width × height 32-bit pixels. The cbData >= 12 check keeps
				// the three header reads inside the buffer.
				COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
				int dwData = data.dwData.ToInt32();

				if (dwData == MM_UPDATE_SNAPSHOT && data.lpData != IntPtr.Zero && data.cbData >= 12)
				{
					int monitor = Marshal.ReadInt32(data.lpData);
					Logging.Log.Debug("receive WM_COPYDATA (MM_UPDATE_SNAPSHOT) from process 0x{0}", monitor.ToString("X8"));
					Camera camera = m_CameraListModel.GetItemOf(monitor);
					if (camera != null)
					{
						int w = Marshal.ReadInt32(data.lpData, 4);
						int h = Marshal.ReadInt32(data.lpData, 8);
						Logging.Log.Debug("snapshot size is {0}x{1}", w, h);

						// The size is computed as long so that a large width times height cannot
						// overflow before it is checked. For example, 640x480 needs 1,228,800
						// pixel bytes and is accepted when cbData is at least 1,228,812.
						long size = (long)w * h * 4;
						// Rejects non-positive sizes, sizes that do not fit the int arguments used
						// below, and payloads too short to hold the pixels after the 12-byte header.
						if (w <= 0 || h <= 0 || size > int.MaxValue || 12 + size > data.cbData)
						{
							Logging.Log.Warn("invalid snapshot size {0}x{1} ({2} bytes)", w, h, data.cbData);
							return IntPtr.Zero;
						}

						// The pixels are copied into unmanaged memory that backs a temporary
						// Bitmap. new Bitmap(bitmap) then makes a copy that owns its own pixels,
						// so the temporary and its buffer are freed right after. The copy is
						// needed because lpData is only valid during this message.
						IntPtr bits = Marshal.AllocHGlobal(w * h * 4);
						IntPtr iper = new IntPtr(data.lpData.ToInt32() + 12);
						System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(w, h, w * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, bits);

						WindowsUtil.CopyMemory(bits, iper, w * h * 4);

						camera.Snapshot = new System.Drawing.Bitmap(bitmap);

						Logging.Log.Info("サムネイル画像更新 - {0}", camera.Name);

						this.Dispatcher.BeginInvoke(new Action(() =>
						{
							CameraListView.Items.Refresh();
						}));

						bitmap.Dispose();
						Marshal.FreeHGlobal(bits);
					}
				}
			}
			else if (msg == App.WM_LORBETIA_MAXIMIZE)
			{
				// Requests to show or hide the main window. force is false, so a window already in
				// the requested state is left alone.
				Logging.Log.Debug("receive WM_LORBETIA_MAXIMIZE");
				Maximize(force: false);
			}
			else if (msg == App.WM_LORBETIA_MINIMIZE)
			{
				Logging.Log.Debug("receive WM_LORBETIA_MINIMIZE");
				Minimize(force: false);
			}
			else if (msg == WM_QUERYENDSESSION)
            {
				// Records Shutdown as the closing option, so Window_Closing neither saves nor asks
				// anything when the session closes the window. Returning 1 lets the session end.
				int wparam = wParam.ToInt32();
				int lparam = lParam.ToInt32();
				Logging.Log.Debug(string.Format("receive WM_QUERYENDSESSION wparam=0x{0} lparam=0x{1}", wparam.ToString("X8"), lparam.ToString("X8")));
				Logging.Log.Info("システムがシャットダウンしようとしています");
				App.ClosingOption = App.ClosingOptions.Shutdown;
				
				WindowsUtil.SetWindowLong( hwnd, 0, 1 );
				return (IntPtr)1;
			}
			else if (msg == WM_ENDSESSION)
            {
				int wparam = wParam.ToInt32();
				int lparam = lParam.ToInt32();
				Logging.Log.Debug(string.Format("receive WM_ENDSESSION wparam=0x{0} lparam=0x{1}", wparam.ToString("X8"), lparam.ToString("X8")));

				// A wParam of 1 means the session really is ending. The process exits at once
				// without the normal closing path. Any other value means the end was cancelled,
				// and the app carries on.
				if (wparam == 1)
				{
					Logging.Log.Info("緊急停止");
					Environment.Exit(0);
				}

				return (IntPtr)1;
			}

			return IntPtr.Zero;
		}

		#endregion
		#region 設定ファイル管理

		/// <summary>
		/// Static, so shared by every MainWindow instance. m_MonitorLock guards the camera scans in
		/// the started and stopped handlers. m_SettingsLock makes loading and storing of the
		/// settings files take turns.
		/// </summary>
		private static object m_MonitorLock = new object();
		private static object m_SettingsLock = new object();

		/// <summary>
		/// Loads the search conditions and binds them to the search controls, then reads the index
		/// and counts how many listed camera files deserialize. It returns that count but adds no
		/// camera to the list. StartupFind reloads and reconnects the cameras later.
		/// </summary>
		private int LoadSettings()
		{
			// Lock
			bool lockTaken = false;
			try
			{
				Monitor.Enter(m_SettingsLock, ref lockTaken);

				Logging.Log.Debug("load settings...");

				string search_file = ApplicationFolder.SearchConditionsFile;
				try
				{
					// A broken search file is deleted and loaded again from the same path. If that
					// second load throws, the error is wrapped in a new exception, and the
					// constructor shows it and exits.
					m_SearchCond = Serializable.Load(search_file, typeof(SearchCondition)) as SearchCondition;
					Logging.Log.Debug("...search conditions");
				}
				catch (Exception ex)
				{
					Logging.Log.Error("ファイルが壊れています {0} {1}", search_file, ex.Message);
					try
					{
						File.Delete(search_file);
						search_file = ApplicationFolder.SearchConditionsFile;
						m_SearchCond = Serializable.Load(search_file, typeof(SearchCondition)) as SearchCondition;
					}
					catch (Exception sex)
					{
						throw new Exception(string.Format("ファイル修復失敗 {0} {1}", search_file, sex.Message));
					}
				}

				Radio_H264.DataContext = m_SearchCond;
				Radio_MJPG.DataContext = m_SearchCond;
				Radio_USB.DataContext = m_SearchCond;

				AdapterBox.Items.Clear();
				AdapterBox.DataContext = m_SearchCond.AdapterData;
				// The combo box takes its adapters from the bound AdapterData, and the stored
				// index selects one. Items are cleared first because a bound ItemsSource cannot be
				// combined with existing items.
				AdapterBox.SelectedIndex = m_SearchCond.NetworkAdapterIndex;

				UserBox.DataContext = m_SearchCond;
				// The plain and masked password boxes both get the stored password.
				// SetPasswordVisivility(false) then shows the masked one.
				textPasswd.Text = passwordPasswd.Password = m_SearchCond.Password;

				IPAddrBox.DataContext = m_SearchCond;
				PortBox.DataContext = m_SearchCond;

				SetPasswordVisivility(visible: false);

				string index_file = ApplicationFolder.IndexFile;
				Index index = new Index();
				try
				{
					// On failure the broken index file is deleted and index keeps the empty Index
					// created above, so the loop below loads nothing.
					index = Serializable.Load(index_file, typeof(Index)) as Index;
					Logging.Log.Debug("...master index");
				}
				catch (Exception ex)
				{
					Logging.Log.Error("ファイルが壊れています {0} {1}", index_file, ex.Message);
					try
					{
						File.Delete(index_file);
						search_file = ApplicationFolder.IndexFile;
					}
					catch (Exception sex)
					{
						throw new Exception(string.Format("ファイル修復失敗 {0} {1}", index_file, sex.Message));
					}
				}

				// searched counts every index entry tried and numbers the log lines. found counts
				// only files that deserialized and is what the constructor gets back. Three
				// entries with one missing file give searched 3 and found 2.
				int found = 0;
				int searched = 0;
				if (index.Cameras.Count > 0)
				{
					Logging.Log.Debug("load {0} camera(s)...", index.Cameras.Count);

					foreach (CameraIndex ci in index.Cameras)
					{
						string camera_file = Path.Combine(ApplicationFolder.BaseDirectory, ci.Path);
						if (File.Exists(camera_file))
						{
							Camera camera;
							try
							{
								camera = Serializable.Load(camera_file, typeof(Camera)) as Camera;
								Logging.Log.Debug("...[{0}] {1}", searched, camera.Name);
								found++;
							}
							catch (Exception ex)
							{
								Logging.Log.Error("...[{0}] {1} failed {2}", searched, ci.Name, ex.Message);
							}
						}
						else
						{
							Logging.Log.Error("...[{0}] {1} file not found {2}", searched, ci.Name, camera_file);
						}

						searched++;
					}
				}

				Logging.Log.Info("設定を読み込みました");

				return found;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(m_SettingsLock);
			}
		}

		/// <summary>
		/// Writes the app config, then the search conditions, then each camera to its own Path, and
		/// last an index that lists every camera. The index is written after all the camera files
		/// it names.
		/// </summary>
		private void StoreSettings()
		{
			// Lock
			bool lockTaken = false;
			try
			{
				Monitor.Enter(m_SettingsLock, ref lockTaken);

				Logging.Log.Debug("store settings...");

				Serializable.Store(typeof(AppConfig), m_AppConfig);
				Logging.Log.Debug("...app config");
				
				Serializable.Store(typeof(SearchCondition), m_SearchCond);
				Logging.Log.Debug("...search condition");

				Logging.Log.Debug("...camera setting");
				foreach (Camera camera in m_CameraListModel.Cameras)
				{
					Serializable.StoreAs(camera.Path, typeof(Camera), camera);
					Logging.Log.Debug("......{0}", camera.Name);
				}

				Index index = new Index();
				index.SetCamera(m_CameraListModel.Cameras);
				Serializable.StoreAs(ApplicationFolder.IndexFile, typeof(Index), index);
				Logging.Log.Debug("...master index");
			}
			finally
			{
				if (lockTaken) Monitor.Exit(m_SettingsLock);
			}
		}

		/// <summary>
		/// Saves one camera's file under the same lock as the full save, so it cannot interleave
		/// with StoreSettings writing that file.
		/// </summary>
		private void StoreSettings(Camera camera)
		{
			// Lock
			bool lockTaken = false;
			try
			{
				Monitor.Enter(m_SettingsLock, ref lockTaken);

				Serializable.StoreAs(camera.Path, typeof(Camera), camera);
				Logging.Log.Debug("store settings - {0}", camera.Name);
			}
			finally
			{
				if (lockTaken) Monitor.Exit(m_SettingsLock);
			}
		}

		#endregion
		#region カメラ検出処理

		/// <summary>
		/// Starts Find on a new thread. The search ends when finder_End has counted all duty and
		/// queues StopFind, or when the user clicks the button again.
		/// </summary>
		private void StartFind()
		{
			// Cleared before the thread starts, so a stop pressed while Find is still making its
			// finders is not undone.
			m_BreakFind = false;
			m_FindThread = new Thread(Find);
			m_FindThread.Start();
			FindButton.Content = "中止";
			Logging.Log.Info("カメラの検出を開始しました");
		}
		
		/// <summary>
		/// Runs on the UI thread. It sets the break flag, aborts every finder, then blocks on Join
		/// until the find thread returns. It is reached from the button, from finder_End, from the
		/// end of StartupFind and from Shutdown.
		/// </summary>
		private void StopFind()
		{
			m_BreakFind = true;
			// The find thread may still be filling m_Finders, so the list is read under its lock.
			lock (m_Finders)
			{
				foreach (Finder finder in m_Finders)
				{
					finder.Abort();
				}
			}
			m_FindThread.Join();
			FindButton.Content = "検出...";
			Logging.Log.Info("カメラの検出が終了しました");
		}

		/// <summary>
		/// Runs on m_FindThread at startup. It reloads the index and probes each stored camera with
		/// the finder for its type. For a camera that answers, it builds a result carrying the
		/// stored name, location and credentials and queues FindAction to add it to the list. The
		/// progress bar advances one step per index entry.
		/// </summary>
		private void StartupFind()
		{
			Logging.Log.Debug("カメラを検出しています...");

			lock (m_Finders) m_Finders.Clear();

			NetworkAdapter adapter = m_SearchCond.SelectedAdapter;
			Index index = Serializable.Load(ApplicationFolder.IndexFile, typeof(Index)) as Index;
			m_TotalDuty = index.Cameras.Count;
			m_TotalWork = 0;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressFind.Maximum = m_TotalDuty;
				ProgressFind.Value = m_TotalWork;
				ProgressFind.Visibility = System.Windows.Visibility.Visible;

				ProgressMessage.Text = "";
				ProgressMessage.Visibility = System.Windows.Visibility.Visible;
			}));

			// Reset here because the constructor starts this thread without going through
			// StartFind.
			m_BreakFind = false;
			
			foreach (CameraIndex ci in index.Cameras)
			{
				if (m_BreakFind) break;

				// Send priority puts these progress updates ahead of the normal-priority
				// FindAction work this loop also queues.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
				{
					ProgressFind.Value = m_TotalWork++;
				}));

				string camera_file = Path.Combine(ApplicationFolder.BaseDirectory, ci.Path);
				if (File.Exists(camera_file))
				{
					Camera camera;
					try
					{
						camera = Serializable.Load(camera_file, typeof(Camera)) as Camera;
					}
					catch (Exception ex)
					{
						// A broken camera file is skipped, as LoadSettings does, and the scan goes on.
						Logging.Log.Error("connect {0} failed {1}", ci.Name, ex.Message);
						continue;
					}

					Logging.Log.Debug("connect {0}...", camera.Name);
					this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
					{
						ProgressMessage.Text = camera.Name;
					}));

					// カメラごとのスキャンブロック

					if (adapter != null && (camera.Type == CameraType.H264Camera || camera.Type == CameraType.OnvifCamera))
					{
						if (AdapterBox != null)
						{
							// H.264 and ONVIF cameras are probed through the chosen adapter with
							// their stored name, URI and credentials. A camera that does not
							// answer is left out of the list.
							H264ScanFinder h264finder = new H264ScanFinder(adapter);
							Uri location = new Uri(camera.Location);
							VideoProfile profile = new VideoProfile();
							if (h264finder.Scan(camera.Name, location, camera.User, camera.Password, ref profile))
							{
								H264FindResult result = new H264FindResult( camera.Name, location, camera.User, camera.Password );
								result.CameraType = camera.Type;


								// The listed profile is built from the stored camera's size and
								// frame rate, with DataWidth and DataHeight taking the video size,
								// so the reconnected camera keeps its saved video settings.
								VideoProfile found = new VideoProfile();
								found.VideoWidth = camera.VideoWidth;
								found.VideoHeight = camera.VideoHeight;
								found.DataWidth = camera.VideoWidth;
								found.DataHeight = camera.VideoHeight;
								found.FrameRate = camera.FrameRate;
								result.AddProfile(found);

								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<FindResult>(FindAction), result);
							}
						}
					}
					else if (adapter != null && camera.Type == CameraType.MJPGCamera)
					{
						MJPGScanFinder mjpgFinder = new MJPGScanFinder(adapter);
						Uri location = new Uri(camera.Location);

						if (mjpgFinder.Scan(camera.Name, location, camera.User, camera.Password, "", ""))
						{
							MJPGFindResult result = new MJPGFindResult(camera.Name, location, camera.User, camera.Password );
							result.CameraType = camera.Type;

							VideoProfile found = new VideoProfile();
							found.VideoWidth = camera.VideoWidth;
							found.VideoHeight = camera.VideoHeight;
							found.DataWidth = camera.VideoWidth;
							found.DataHeight = camera.VideoHeight;
							found.FrameRate = camera.FrameRate;
							result.AddProfile(found);

							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<FindResult>(FindAction), result);
						}
					}
					else if (camera.Type == CameraType.VideoCaptureDevice)
					{
						// A USB capture device is looked up by its name and location, and the
						// result goes to FindAction without an answer check.
						VCapFinder vcapFinder = new VCapFinder();
						VCapFindResult result = vcapFinder.Find( camera.Name, camera.Location );

						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<FindResult>(FindAction), result);
					}

					// Pauses 100 ms between cameras, so with many cameras the probes and the UI
					// updates they queue are spread out.
					Thread.Sleep(100);
				}
			}

			// When no camera could be reconnected the search panel opens. StopFind then joins this
			// thread, which has only its return left by then, and resets the button.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (CameraListView.Items.Count == 0)
				{
					FoldUnfoldFindPanel(false);
				}

				ProgressFind.Visibility = System.Windows.Visibility.Hidden;
				ProgressMessage.Visibility = System.Windows.Visibility.Hidden;

				StopFind();
			}));
		}

		/// <summary>
		/// Builds one finder per selected search kind, each wired to the same four handlers. It
		/// sums their Duty for the progress bar, then runs them one after another on this thread
		/// and checks m_BreakFind only between finders.
		/// </summary>
		private void Find()
		{
			Logging.Log.Debug("start find...");

			Logging.Log.Debug("...H264: {0}", m_SearchCond.FindH264);
			Logging.Log.Debug("...MJPG: {0}", m_SearchCond.FindMJPG);
			Logging.Log.Debug("...USB: {0}", m_SearchCond.FindUSB);
			Logging.Log.Debug("...Network Adapter Count: {0}", m_SearchCond.AdapterData.Count);
			foreach (NetworkAdapter item in m_SearchCond.AdapterData)
			{
				// With no adapter selected (a stored index past the list) none is marked.
				string mark = (m_SearchCond.SelectedAdapter != null && item.ToString() == m_SearchCond.SelectedAdapter.ToString()) ? "*" : " ";
				Logging.Log.Debug("......[{0}] {1}", mark, item);
			}
			Logging.Log.Debug("...User: {0}", m_SearchCond.User);
			Logging.Log.Debug("...Password: {0}", m_SearchCond.SecurPassword);
			Logging.Log.Debug("...IP Address: {0}", m_SearchCond.IPAddress);
			Logging.Log.Debug("...Port: {0}", m_SearchCond.Port);

			lock (m_Finders) m_Finders.Clear();

			NetworkAdapter adapter = m_SearchCond.SelectedAdapter;

			if (m_SearchCond.FindUSB)
			{
				VCapFinder usbFinder = new VCapFinder();
				usbFinder.Found += new FoundEventHandler(finder_Found);
				usbFinder.Progress += new ProgressEventHandler(finder_Progress);
				usbFinder.Begin += new BeginFindEventHandler(finder_Begin);
				usbFinder.End += new EndFindEventHandler(finder_End);
				lock (m_Finders) m_Finders.Add(usbFinder);
			}

			// ONVIF discovery needs both the H.264 option and the ONVIF box. The H.264 address
			// scan needs an address as well.
			if (m_SearchCond.FindH264 && m_SearchCond.FindONVIF)
			{
				OnvifFinder onvifFinder = new OnvifFinder(adapter);
				onvifFinder.User = m_SearchCond.User;
				onvifFinder.Password = m_SearchCond.Password;
				onvifFinder.Found += new FoundEventHandler(finder_Found);
				onvifFinder.Progress += new ProgressEventHandler(finder_Progress);
				onvifFinder.Begin += new BeginFindEventHandler(finder_Begin);
				onvifFinder.End += new EndFindEventHandler(finder_End);
				lock (m_Finders) m_Finders.Add(onvifFinder);
			}

			if (m_SearchCond.FindH264 && m_SearchCond.IPAddress.Length > 0)
			{
				H264ScanFinder scanFinder = new H264ScanFinder(m_SearchCond.IPAddress, m_SearchCond.PortNumber, adapter);
				scanFinder.User = m_SearchCond.User;
				scanFinder.Password = m_SearchCond.Password;
				scanFinder.Found += new FoundEventHandler(finder_Found);
				scanFinder.Progress += new ProgressEventHandler(finder_Progress);
				scanFinder.Begin += new BeginFindEventHandler(finder_Begin);
				scanFinder.End += new EndFindEventHandler(finder_End);
				lock (m_Finders) m_Finders.Add(scanFinder);
			}

			if (m_SearchCond.FindMJPG)
			{
				MJPGScanFinder mjpgFinder = new MJPGScanFinder(m_SearchCond.IPAddress, m_SearchCond.PortNumber, adapter);
				mjpgFinder.User = m_SearchCond.User;
				mjpgFinder.Password = m_SearchCond.Password;
				mjpgFinder.Found += new FoundEventHandler(finder_Found);
				mjpgFinder.Progress += new ProgressEventHandler(finder_Progress);
				mjpgFinder.Begin += new BeginFindEventHandler(finder_Begin);
				mjpgFinder.End += new EndFindEventHandler(finder_End);
				lock (m_Finders) m_Finders.Add(mjpgFinder);
			}

			// Duty values are progress units. Duties of 10 and 20 give a total of 30, and the bar
			// is full once both End events have arrived.
			m_TotalDuty = 0;
			m_TotalWork = 0;
			foreach (Finder finder in m_Finders)
			{
				Logging.Log.Debug("...{0} duty is {1}", finder.GetType(), finder.Duty);
				m_TotalDuty += finder.Duty;
			}
			Logging.Log.Debug("total duty is {0}", m_TotalDuty);

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressFind.Maximum = m_TotalDuty;
				ProgressFind.Value = m_TotalWork;
				ProgressFind.Visibility = System.Windows.Visibility.Visible;

				ProgressMessage.Text = "";
				ProgressMessage.Visibility = System.Windows.Visibility.Visible;
			}));

			foreach (Finder finder in m_Finders)
			{
				if (m_BreakFind) break;
				finder.Find();
			}

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressFind.Visibility = System.Windows.Visibility.Hidden;
				ProgressMessage.Visibility = System.Windows.Visibility.Hidden;
			}));
		}

		/// <summary>
		/// Raised as a finder starts and only logs the finder's type.
		/// </summary>
		private void finder_Begin(object finder, EventArgs e)
		{
			string begin = string.Format("begin {0}...", finder.GetType());
			Logging.Log.Debug(begin);

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
			}));
		}

		/// <summary>
		/// Adds the finished finder's whole Duty, so the count jumps to that finder's end even when
		/// it was aborted early. Once the total is reached StopFind is queued to the UI thread.
		/// With a total of 30, a finder of Duty 10 brings work to 10 and a second of Duty 20 brings
		/// it to 30, which stops the search.
		/// </summary>
		private void finder_End(object finder, EventArgs e)
		{
			string end = string.Format("...end {0}", finder.GetType());
			Logging.Log.Debug(end);

			m_TotalWork += (finder as Finder).Duty;
			if (m_TotalWork >= m_TotalDuty)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					StopFind();
				}));
			}
		}

		/// <summary>
		/// The bar shows the work of finished finders, plus the current finder's own progress, plus
		/// one, capped at Maximum. With 10 done and e.Work at 4, the bar shows 15 of 30.
		/// </summary>
		private void finder_Progress(object finder, ProgressEventArgs e)
		{
			Logging.Log.Debug("...find progress {0} of {1} {2}",
				(1 + m_TotalWork + e.Work), m_TotalDuty, e.Name);
			
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressFind.Maximum = m_TotalDuty;
				ProgressFind.Value = Math.Min(ProgressFind.Maximum, (1 + m_TotalWork + e.Work));
				ProgressMessage.Text = e.Name;
			}));
		}

		/// <summary>
		/// Results whose Location is already in the list are only logged. New ones go to FindAction
		/// on the UI thread.
		/// </summary>
		private void finder_Found(object finder, FoundEventArgs e)
		{
			bool exist = m_CameraListModel.Contains(e.Result.Location);

			if (!exist)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<FindResult>(FindAction), e.Result);
			}

			Logging.Log.Info("{0} - {1}", (exist) ? "既に一覧にある" : "発見", e.Result.Name);
		}

		/// <summary>
		/// Runs on the UI thread. A stored config file with the same Location is reused, keeping
		/// its settings, and only its profiles are refreshed. Otherwise a camera is made from the
		/// result, takes the first profile as its default and is saved under a new GUID file name.
		/// Either way it is then restricted by the license, added to the list and given a snapshot
		/// creator.
		/// </summary>
		private void FindAction(FindResult result)
		{
			Camera camera = null;
			foreach (FileInfo file in ApplicationFolder.ConfigFiles)
			{
				// FileInfo.FullName is an absolute path, so Path.Combine returns it unchanged.
				string path = Path.Combine(ApplicationFolder.SettingsDirectory, file.FullName);
				try
				{
					// Files that fail to load as a Camera are skipped silently, so one broken file
					// does not stop the search for a match.
					Camera cam = Serializable.Load(path, typeof(Camera)) as Camera;
					if (cam.Location == result.Location)
					{
						camera = cam;
						Logging.Log.Debug("{0} is already stored in {1}", camera.Name, path);
						break;
					}
				}
				catch (Exception)
				{
				}
			}

			if (camera == null)
			{
				camera = new Camera(result.Name);

				camera.Type = result.CameraType;
				camera.Name = result.Name;
				camera.Location = result.Location;
				camera.User = result.User;
				camera.Password = result.Password;

				Logging.Log.Debug("new {0} {1} [{2}] found", camera.Type, camera.Name, camera.Location);

				if (result.ProfileCount > 0 )
                {
					camera.Profiles = result.Profiles;
					camera.SubType = result.Profiles[0].SubType;
					camera.VideoWidth = result.Profiles[0].VideoWidth;
					camera.VideoHeight = result.Profiles[0].VideoHeight;
					camera.FrameRate = result.Profiles[0].FrameRate;
					camera.BitRate = result.Profiles[0].BitRate;
				}

				// The "B" format wraps the GUID in braces, giving a file name such as {…}.xml that
				// does not clash with other camera files.
				string path = Path.Combine(ApplicationFolder.SettingsDirectory, Guid.NewGuid().ToString("B") +".xml");
				camera.Path = path;
				try
				{
					Serializable.StoreAs(path, typeof(Camera), camera);
					Logging.Log.Debug("{0} stored in {1}", camera.Name, path);
				}
				catch (Exception ex)
				{
					Logging.Log.Error("{0}", ex.Message);
				}
			}
			else
			{
				if (result.ProfileCount > 0)
				{
					camera.Profiles = result.Profiles;
				}
			}

			// The handle goes to the monitor process on its command line, so it has to be set
			// before any monitor for this camera starts.
			this.Dispatcher.BeginInvoke(new SetMainWindowHandleDelegate(dSetMainWindowHandleDelegate), camera);

			Logging.Log.Debug("{0} license restricts functions for {1}...", App.License.Edition, camera.Name);
			
			// The license restriction, the host name and the description strings are applied
			// before the camera enters the list, so the list never shows a camera without them.
			camera.Configuration.Restrict(App.License);
			camera.Configuration.SetCurrentHostName();
			camera.BuildLocationDescription();
			camera.BuildProfileDescription();
			
			m_CameraListModel.AddItem(camera);
			Logging.Log.Info("カメラ追加 - {0}::{1}", camera.Configuration.HostName, camera.Name);
			
			// The creator's icon, error and end events report back here. result_SnapshotEnd is
			// where a camera set to monitor at startup gets its monitor process.
			camera.SnapshotCreator = result.GetSnapshotCreator();
			camera.SnapshotCreator.IconChanged += new SnapshotCreator.IconChangedEventHandler(result_IconChanged);
			camera.SnapshotCreator.ErrorOccured += new SnapshotCreator.ErrorOccuredEventHandler(result_ErrorOccured);
			camera.SnapshotCreator.SnapshotEnd += new SnapshotCreator.SnapshotEndEventHandler(result_SnapshotEnd);

			// USB capture cameras are queued for IconUpdator, which handles them one at a time and
			// is started on first need. Other cameras begin updating their icon right away.
			if (camera.Type == CameraType.VideoCaptureDevice)
			{
				if (m_IconUpdateThread == null)
				{
					m_IconUpdateThread = new Thread(IconUpdator);
					m_IconUpdateThread.Start();
				}

				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_IconRequestQueuLock, ref lockTaken);

					m_IconRequestQueu.Enqueue(camera);
				}
				finally
				{
					if (lockTaken) Monitor.Exit(m_IconRequestQueuLock);
				}
			}
			else
			{
				camera.BeginUpdateIcon();
			}

			
			UpdateNotifyIconToolTipText();
		}

		/// <summary>
		/// Runs through the dispatcher so that it reads the window handle on the UI thread.
		/// </summary>
		private void dSetMainWindowHandleDelegate(Camera camera)
		{
			camera.MainWindowHandle = (int)Handle;
			Logging.Log.Debug("set main window handle 0x{0} - {1}", camera.MainWindowHandle.ToString("X8"), camera.Name);
		}

		/// <summary>
		/// Takes one camera at a time off the queue and starts its icon update. It sleeps 500 ms
		/// whenever the queue is empty. It checks m_BreakIconRequestQueu only between items, which
		/// is why Shutdown waits up to 2 s for it.
		/// </summary>
		private void IconUpdator()
		{
			m_BreakIconRequestQueu = false;

			Logging.Log.Debug("start icon updator...");

			while (!m_BreakIconRequestQueu)
			{
				Camera camera = null;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_IconRequestQueuLock, ref lockTaken);

					if(m_IconRequestQueu.Count > 0)
						camera = m_IconRequestQueu.Dequeue();
				}
				finally
				{
					if (lockTaken) Monitor.Exit(m_IconRequestQueuLock);
				}

				if (camera == null)
				{
					Thread.Sleep(500);
				}
				else
				{
					camera.BeginUpdateIcon();
				}
			}

			Logging.Log.Debug("...end icon updator");
		}

		// icon_changed
		void result_IconChanged(object sender, SnapshotEventArgs e)
		{
			// The list is redrawn on the UI thread because the creator may raise this event from
			// another thread.
			Camera camera = e.Source as Camera;

			Logging.Log.Debug("catch icon changed - {0}", camera.Name);

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				CameraListView.Items.Refresh();
			}));
		}

		// error_occured
		void result_ErrorOccured(object sender, SnapshotEventArgs e)
		{
			Camera camera = e.Source as Camera;
			Logging.Log.Debug("catch error occured - {0}", camera.Name);
		}

		// snapshot_end
		void result_SnapshotEnd(object sender, SnapshotEventArgs e)
		{
			// After a camera's snapshot ends, a camera set to monitor on startup gets its monitor
			// process, unless it is already active. When its weekly schedule is enabled the start
			// is left to Scheduler instead.
			Camera camera = e.Source as Camera;

			Logging.Log.Debug("catch snapshot end - {0}", camera.Name);

			if(camera.IsActive)
            {
				Logging.Log.Debug("camera is active - {0}", camera.Name);
				return;
            }

			if( camera.Configuration.BeginMonitorOnStartup )
			{
				if (camera.Configuration.WeeklySchedule.IsEnabled)
				{
					Logging.Log.Info("起動時のオプションにより監視を開始せずに、スケジュールの設定を優先して監視をします。 - {0}", camera.Name);
					return;
				}

				Logging.Log.Info("起動時のオプションにより監視を開始します - {0}", camera.Name);

				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					InvokeRealTimeMonitorProcess(camera, false, true);
				}));
			}
		}


		// アイコンアップデータ
		private void IconUpdater(object sender, EventArgs e)
		{
			foreach (Camera camera in m_CameraListModel.Cameras)
			{
				if (camera.Monitor == null)
				{
					try
					{
						if (camera.SnapshotCreator.IsUpdating)
						{
							camera.SnapshotCreator.EndUpdateIcon();
						}
						camera.SnapshotCreator.BeginUpdateIcon(camera);
					}
					catch (Exception ex)
					{
						Logging.Log.Error("IconUpdater failed: {0}", ex.Message);
					}
					Thread.Sleep(8000);
				}
			}
		}

		#endregion
		#region パスワード表示 (実際の表示は　MainWindow.xaml を参照)

		/// <summary>
		/// Both password boxes write to the same search condition, so whichever one is visible
		/// keeps it current.
		/// </summary>
		private void passwordPasswd_Changed(object sender, RoutedEventArgs e)
		{
			m_SearchCond.Password = passwordPasswd.Password;
		}

		private void textPasswd_Changed(object sender, TextChangedEventArgs e)
		{
			m_SearchCond.Password = textPasswd.Text;
		}

		/// <summary>
		/// The current state is read back from the icon's style. IconNoEye means the password is
		/// shown, and each click flips it and copies the stored password into both boxes.
		/// </summary>
		private void PasswordVisibility_MouseDown(object sender, MouseButtonEventArgs e)
		{
			bool visible = IsVisibleStyle(PasswordVisibility.Style);
			
			visible = !visible;
		SetPasswordVisivility(visible);

			textPasswd.Text = passwordPasswd.Password = m_SearchCond.Password;
		}

		/// <summary>
		/// The eye icon takes the text color when the IP panel is enabled and a darker color when
		/// it is not.
		/// </summary>
		private Brush GetVisibleColor(Panel panel)
		{
			if (panel.IsEnabled)
				return this.FindResource("TextColor") as Brush;
			else
				return this.FindResource("DarkControlColor") as Brush;
		}

		private Style GetVisibleIcon(bool visible)
		{
			if (visible)
				return this.FindResource("IconNoEye") as Style;
			else
				return this.FindResource("IconEye") as Style;
		}

		private bool IsVisibleStyle(Style style)
		{
			return style == (this.FindResource("IconNoEye") as Style);
		}

		/// <summary>
		/// Hidden rather than Collapsed keeps both password boxes laid out in the same spot while
		/// only one is visible.
		/// </summary>
		private void SetPasswordVisivility(bool visible)
		{
			textPasswd.Visibility = (visible) ? Visibility.Visible : Visibility.Hidden;
			passwordPasswd.Visibility = (visible) ? Visibility.Hidden : Visibility.Visible;
			PasswordVisibility.Style = GetVisibleIcon(visible);
			PasswordVisibility.Foreground = GetVisibleColor(PanelIP1);
			PasswordVisibility.ToolTip = (visible) ? "非表示" : "表示";
		}

		#endregion
		#region 左右ペイン間の折りたたみ (実際の表示は　MainWindow.xaml を参照)

		/// <summary>
		/// Folds when the right panel's left edge is past the threshold, meaning the left panel is
		/// open, and opens it otherwise. At x = 450 it folds, and at x = 20 it opens.
		/// </summary>
		private void SplitterThumb_Click(object sender, MouseButtonEventArgs e)
		{
			Point pos = RightPanel.TranslatePoint(new Point(0, 0), this);
			FoldUnfoldFindPanel((pos.X > FOLD_UNFOLD_THRESUHOLD) ? true : false);
		}

		/// <summary>
		/// Each animation tick moves the panel by 100 px: -100 to fold and +100 to open.
		/// </summary>
		private void FoldUnfoldFindPanel(bool fold)
		{
			double delta = 100 * ((fold) ? -1 : 1);
			DrowerAnimation(delta);
			SplitterThumb.ToolTip = (fold) ? "開く" : "折りたたむ";
		}

		// 左側パネルの開閉アニメーション
		public void DrowerAnimation(double delta, int duration = 10)
		{
			// Each call starts its own timer with the step stored in Tag. The timer ticks every
			// duration milliseconds, 10 by default, until timer_Tick stops it at an edge.
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0, 0, 0, 0, duration);
			timer.Tick += new EventHandler(timer_Tick);
			timer.Tag = delta;
			timer.Start();
		}

		/// <summary>
		/// Opening from 0 goes 100, 200 … 600, and the timer stops at 600. A width left between
		/// steps by a drag, such as 250, goes 350, 450, 550, 650, which is clamped to 600 and
		/// stops. The arrow flips when the width crosses 300.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if (sender == null) return;
			DispatcherTimer timer = sender as DispatcherTimer;
			double delta = (double)timer.Tag;
			double w = FindPanels.ColumnDefinitions[0].ActualWidth;
			w += delta;
			if (w <= 0 || w >= LEFT_PANEL_WIDTH)
			{
				timer.Stop();
			}
			w = Math.Max(0, Math.Min(LEFT_PANEL_WIDTH, w));
			FindPanels.ColumnDefinitions[0].Width = new GridLength(w, GridUnitType.Pixel);
			if (w > FOLD_UNFOLD_THRESUHOLD)
				SplitterThumb.Style = this.FindResource("IconAngleLeft") as Style;
			else
				SplitterThumb.Style = this.FindResource("IconAngleRight") as Style;
		}

		/// <summary>
		/// After a manual drag of the splitter, only the arrow is updated to match where the right
		/// panel now starts.
		/// </summary>
		private void CenterSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			Point pos = RightPanel.TranslatePoint(new Point(0, 0), this);
			if (pos.X < FOLD_UNFOLD_THRESUHOLD)
				SplitterThumb.Style = this.FindResource("IconAngleRight") as Style;
			else
				SplitterThumb.Style = this.FindResource("IconAngleLeft") as Style;
		}

		#endregion
		#region カメラ検出ボタン

		/// <summary>
		/// Starts a search when none is running and stops it otherwise. StopFind blocks the UI
		/// thread until the find thread ends, and the button stays disabled during that time.
		/// </summary>
		private void FindButton_Click(object sender, RoutedEventArgs e)
		{
			FindButton.IsEnabled = false;
			if (m_FindThread == null || !m_FindThread.IsAlive)
			{
				StartFind();
			}
			else
			{
				StopFind();
			}
			FindButton.IsEnabled = true;
		}

		#endregion
		#region メニュー

		/// <summary>
		/// A left click opens the TextBlock's own context menu, placed against the TextBlock.
		/// </summary>
		private void Menu_Click(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				TextBlock block = sender as TextBlock;
				ContextMenu menu = block.ContextMenu;
				menu.PlacementTarget = block;
				menu.IsOpen = true;
			}
		}

		private void License_Click(object sender, RoutedEventArgs e)
		{
			License license = null;
			try
			{
				// The license file is read fresh from disk for the dialog. If it cannot be read,
				// an error is shown and the dialog is not opened.
				license = Serializable.Load(ApplicationFolder.LicenseFile, typeof(License)) as License;
			}
			catch (Exception ex)
			{
				MessageDialog.ShowError("システム障害", ex.Message, "IconError");
				return;
			}

			Logging.Log.Info("ライセンスを選択");
			Mouse.OverrideCursor = Cursors.Wait;
			LicenseWindow licenseWindow = new LicenseWindow(license);
			licenseWindow.ShowDialog();
			Mouse.OverrideCursor = null;
		}

		private void AppConfig_Click(object sender, RoutedEventArgs e)
		{
			Logging.Log.Info("アプリの構成を選択");
			Mouse.OverrideCursor = Cursors.Wait;
			// m_AppConfig is passed by ref so the dialog can replace it. The window is kept in a
			// field for dBalloonDelegate.
			m_AppConfigWindow = new AppConfigWindow(ref m_AppConfig);
			m_AppConfigWindow.ShowDialog();
			Mouse.OverrideCursor = null;
		}

		private void Open_Click(object sender, RoutedEventArgs e)
		{
			Logging.Log.Info("マイカメラを選択");
			Maximize(false);
		}

		/// <summary>
		/// Minimizing is routed through Close so that Window_Closing sees ClosingOptions.Minimize,
		/// hides the window and cancels the close.
		/// </summary>
		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Logging.Log.Info("最小化を選択");
			if(!Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON))
			{
				Logging.Log.Debug("reject iconfy");
				MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_PAID_EDITION_ONLY, "IconInfo");
				e.Handled = true;
				return;
			}

			App.ClosingOption = App.ClosingOptions.Minimize;
			Close();
		}

		/// <summary>
		/// Quitting is refused while a search thread is running, because the search would still be
		/// using the finders and the list.
		/// </summary>
		private void Quite_Click(object sender, RoutedEventArgs e)
		{
			Logging.Log.Info("終了を選択");
			if (m_FindThread != null && m_FindThread.IsAlive)
			{
				Logging.Log.Debug("reject quitting");
				MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_DONOT_QUIT_WHILE_FINDING, "IconInfo");
				return;
			}

			App.ClosingOption = App.ClosingOptions.Quit;
			Close();
		}
				
		/// <summary>
		/// WindowStyle None with Maximized fills the screen without a frame. Every active camera's
		/// monitor window is hidden and given the EXSTYLE_TASKBAR extended style. force skips the
		/// early return when the window is already maximized.
		/// </summary>
		public void Maximize(bool force = false)
		{
			if (!force && WindowState == WindowState.Maximized) return;

			Logging.Log.Debug("{0}maximize window...", force ? "force " : "");

			WindowStyle = WindowStyle.None;
			WindowState = WindowState.Maximized;
			ShowInTaskbar = true;
			Show();
			Activate();

			Logging.Log.Info("メイン画面を最大化しました");

			foreach (Camera camera in m_CameraListModel.Cameras)
			{
				if (camera.IsActive)
				{
					IntPtr hwnd = camera.Monitor.MainWindowHandle;
					WindowsUtil.SetWindowLong(hwnd, WindowsUtil.GWL_EXSTYLE, WindowsUtil.EXSTYLE_TASKBAR);
					WindowsUtil.ShowWindow(hwnd, SW_HIDE);
				}
			}
		}

		/// <summary>
		/// Takes the main window off the taskbar. Active monitor windows are hidden and given
		/// EXSTYLE_NONTASKBAR.
		/// </summary>
		public void Minimize( bool force = false)
		{
			if (!force && WindowState == WindowState.Minimized) return;
			
			Logging.Log.Debug("{0}minimize window...", force ? "force " : "");
			
			WindowStyle = WindowStyle.None;
			WindowState = WindowState.Minimized;
			ShowInTaskbar = false;

			foreach (Camera camera in m_CameraListModel.Cameras)
			{
				if (camera.IsActive)
				{
					IntPtr hwnd = camera.Monitor.MainWindowHandle;
					WindowsUtil.SetWindowLong(hwnd, WindowsUtil.GWL_EXSTYLE, WindowsUtil.EXSTYLE_NONTASKBAR);
					WindowsUtil.ShowWindow(hwnd, SW_HIDE);
				}
			}
		}

		/// <summary>
		/// Minimize cancels the close. Quit asks first when SaftyExit is on and a camera is active,
		/// and answering No cancels. QuitForce shuts down without asking. Shutdown, set by the
		/// session-end query, lets the window close without saving or stopping monitors.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Logging.Log.Debug("closing...");
			if (App.ClosingOption == App.ClosingOptions.Minimize)
			{
				Minimize( force : false);
				e.Cancel = true;
			}
			else if (App.ClosingOption == App.ClosingOptions.Quit)
			{
				if (m_AppConfig.SaftyExit)
				{
					Logging.Log.Debug("safty check on exit...");

					bool active = false;
					foreach (Camera camera in m_CameraListModel.Cameras)
					{
						if (camera.IsActive)
						{
							active = true;
							break;
						}
					}

					if (active)
					{
						Logging.Log.Debug("...there are some active camera");
						MessageDialog.Result result = MessageDialog.ShowQuestion(
								"操作ガイド",
								Dorvoza.Properties.Messages.Default.MSG_ASK_FORCE_QUIT,
								"IconQuestion");
						if (result == MessageDialog.Result.NO)
						{
							e.Cancel = true;
							Logging.Log.Info("終了を中止しました");
							return;
						}
							
						Logging.Log.Info("終了を強行します");
					}
					else
					{
						Logging.Log.Debug("...there is no active camera");
					}
				}
				Shutdown();
			}

			else if (App.ClosingOption == App.ClosingOptions.QuitForce)
			{
				Logging.Log.Info("オプションにより強制終了します");
				Shutdown();
			}

			else if (App.ClosingOption == App.ClosingOptions.Shutdown)
			{
				Logging.Log.Info("システムのシャットダウンにより緊急停止します");
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			Logging.Log.Info("メイン画面終了");
		}

		/// <summary>
		/// The flag comes first so that no new balloons, tooltips or monitor starts begin during
		/// shutdown. The tray icon is removed and the search is stopped or the settings saved. The
		/// icon thread gets up to 2 s, and the scheduler is stopped before every monitor process is
		/// asked to close, so it cannot restart them. Records are purged last for editions that do
		/// not keep them.
		/// </summary>
		public void Shutdown()
		{
			m_Sutdown = true;

			Logging.Log.Info("最終処理をしています...");

			// The busy window is shown only when the main window is maximized, and stopped under
			// the same condition at the end.
			BusyWindowHandler handler = new BusyWindowHandler();
			if (WindowState == WindowState.Maximized)
			{
				handler.Start();
			}

			FinalizeNotifyIcon();

			if (m_FindThread != null && m_FindThread.IsAlive)
			{
				StopFind();
			}
			else
			{
				StoreSettings();
			}

			if (m_IconUpdateThread != null && m_IconUpdateThread.IsAlive)
			{
				Logging.Log.Debug("waiting end icon updator...");
				m_BreakIconRequestQueu = true;
				m_IconUpdateThread.Join(2000);
			}

			Logging.Log.Debug("end scheduler...");
			m_ScheduleTimer.Stop();

			StopRealTimeMonitor();

			if (!Availability.Get(App.License, BoolCaps.RETAIN_EVENT_LIST))
			{
				ClearRecords();
			}

			if (WindowState == WindowState.Maximized)
			{
				handler.Stop();
			}
		}

		/// <summary>
		/// Deletes every file under each camera's video folder and its subfolders. A file that
		/// cannot be deleted is skipped, and the rest carry on.
		/// </summary>
		private void ClearRecords()
		{
			Logging.Log.Debug("clean up files...");
			foreach (Camera camera in m_CameraListModel.Cameras)
			{
				Configuration cc = camera.Configuration;
				IEnumerable<string> files = Directory.EnumerateFiles(cc.Record.VideoFolder, "*", SearchOption.AllDirectories);
				foreach (string file in files)
				{
					try
					{
						Logging.Log.Debug("...purge {0}", file);
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Closes the tray menu and balloon, hides the icon and disposes it. Any failure is logged
		/// as a warning so it cannot stop the rest of Shutdown.
		/// </summary>
		public void FinalizeNotifyIcon()
		{
			Logging.Log.Debug("finalize notify icon...");

			try {
				if (NotifyIcon != null)
				{
					if (NotifyIcon.ContextMenu != null)
					{
						NotifyIcon.ContextMenu.IsOpen = false;
					}

					if (NotifyIcon.CustomBalloon != null)
					{
						NotifyIcon.CustomBalloon.IsOpen = false;
					}

					NotifyIcon.Visibility = Visibility.Hidden;
					NotifyIcon.Icon.Dispose();
					NotifyIcon.Dispose();
				}
			}
			catch (Exception e)
			{
				Logging.Log.Warn("{0}", e.Message);
			}
		}

		#endregion
		#region カメラの表示・設定・監視操作

		/// <summary>
		/// Hit-tests a point relative to the list against each item's bounds, shifted by the item's
		/// offset. Items without a generated container are skipped, and -1 means no item was hit.
		/// </summary>
		private int GetCameraListSelectedIndex(Point p)
		{
			Rect viewRect = VisualTreeHelper.GetDescendantBounds(CameraListView);
			if (!viewRect.Contains(p))
				return -1;

			for (int i = 0; i < CameraListView.Items.Count; i++)
			{
				ListViewItem item = (ListViewItem)CameraListView.ItemContainerGenerator.ContainerFromIndex(i);
				if (item != null)
				{
					Vector offset = VisualTreeHelper.GetOffset(item);
					Rect rect = VisualTreeHelper.GetDescendantBounds(item);
					rect.Offset(offset);

					if (rect.Contains(p))
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the container for idx, or null when no container has been generated for it.
		/// </summary>
		private ListViewItem GetListViewItem(int idx)
		{
			for (int i = 0; i < CameraListView.Items.Count; i++)
			{
				ListViewItem item = (ListViewItem)CameraListView.ItemContainerGenerator.ContainerFromIndex(i);
				if (item != null)
				{
					Vector offset = VisualTreeHelper.GetOffset(item);
					Rect rect = VisualTreeHelper.GetDescendantBounds(item);
					rect.Offset(offset);

					if (i == idx)
					{
						return item;
					}
				}
			}

			return null;
		}

		private void Button_MouseDown(object sender, MouseButtonEventArgs e)
		{
			IconButtonEffect.Shine(sender as TextBlock, 200);
		}

		/// <summary>
		/// Starts the same press tracking as a list item, then clears m_Dragging and marks the
		/// event handled, so the press on this button does not bubble up to the list.
		/// </summary>
		private void ConfigRecord_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Button_MouseDown(sender, e);
			CameraListItem_MouseDown(sender, e);
			m_Dragging = false;
			e.Handled = true;
		}

		/// <summary>
		/// Blocks actions when the list holds more cameras than the license allows. With a limit of
		/// 4, a fifth camera makes every Config, Record and monitor click show the limit message.
		/// </summary>
		private bool ChekCameraCount()
		{
			int limit = Availability.Get(App.License, IntCaps.CAMERA_COUNT);
			if (CameraListView.Items.Count > limit)
			{
				MessageDialog md = new MessageDialog();
				md.ShowInfoMessage("操作ガイド", 
					string.Format(Dorvoza.Properties.Messages.Default.MSG_CAMERA_COUNT_LIMIT, limit), "IconInfo");
				return false;
			}
			return true;
		}

		private bool CheckFinding()
		{
			if (m_FindThread != null && m_FindThread.IsAlive)
			{
				MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_BUSY_FINDING, "IconInfo");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Opens the camera's settings only when it is reachable and not being monitored.
		/// Afterwards it renames the list item, saves the camera and redraws the list. If the video
		/// size changed, the app restarts.
		/// </summary>
		private void Config_Click(object sender, MouseButtonEventArgs e)
		{
			CameraListView.SelectedIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
			if (CameraListView.SelectedIndex < 0) return;

			if ( !ChekCameraCount() ) return;
			if ( !CheckFinding() ) return;
			
			Camera camera = m_CameraListModel.GetItem(CameraListView.SelectedIndex);

			Logging.Log.Info("設定を選択 - {0}", camera.Name);
			
			if (!camera.IsAccessible) 
			{
				if (m_FindThread != null && m_FindThread.IsAlive)
				{
					Logging.Log.Debug("finding camera, so config rejected - {0}", camera.Name);
					MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_FINDING, "IconInfo");
				}
				else
				{
					Logging.Log.Debug("no connect camera, so config rejected - {0}", camera.Name);
					MessageDialog.ShowInfo("操作ガイド", 
						string.Format(Dorvoza.Properties.Messages.Default.MSG_FAIL_CONNECT_DEVICE, Logging.Log.FILE), 
						"IconInfo");
				}
				return;
			}

			if (camera.IsActive)
			{
				Logging.Log.Debug("camera is active, so config rejected - {0}", camera.Name);
				MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NOT_CONFIG_DETECTING, "IconInfo");
				return;
			}

			Logging.Log.Debug("open config window - {0}", camera.Name);

			Mouse.OverrideCursor = Cursors.Wait;

			int orginalVideoWidth = camera.VideoWidth;
			int orginalVideoHeight = camera.VideoHeight;

			ConfigWindow configWindow = new ConfigWindow(camera);
			configWindow.ShowDialog();
			Mouse.OverrideCursor = null;

			m_CameraListModel.RenameItem(CameraListView.SelectedIndex, camera.Name);

			StoreSettings(camera);
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				CameraListView.Items.Refresh();
			}));

			if (camera.VideoWidth != orginalVideoWidth || camera.VideoHeight != orginalVideoHeight)
			{
				Logging.Log.Info("画像サイズ変更 {0}x{1} >>> {2}x{3} - {4}", orginalVideoWidth, orginalVideoHeight,
					camera.VideoWidth, camera.VideoHeight, camera.Name);
				MessageDialog.ShowInfo("操作ガイド", 
					string.Format( Dorvoza.Properties.Messages.Default.MSG_VIDEO_SIZE_CHANGED, camera.Name ),
					"IconInfo");
				// QuitForce makes Window_Closing run Shutdown without the safety question, so the
				// settings are saved and the monitors stopped if the restart closes this window.
				App.ClosingOption = App.ClosingOptions.QuitForce;

				Logging.Log.Info("アプリケーションを再起動します");
				App.Restart();
			}
		}

		/// <summary>
		/// Opens the event list for a reachable camera, whether or not it is being monitored, and
		/// redraws the list afterwards.
		/// </summary>
		private void Record_Click(object sender, MouseButtonEventArgs e)
		{
			CameraListView.SelectedIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
			if (CameraListView.SelectedIndex < 0) return;

			if (!ChekCameraCount()) return;
			if (!CheckFinding()) return;

			Camera camera = m_CameraListModel.GetItem(CameraListView.SelectedIndex);

			Logging.Log.Info("イベント一覧を選択 - {0}", camera.Name);

			if (!camera.IsAccessible)
			{
				if (m_FindThread != null && m_FindThread.IsAlive)
				{
					MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_FINDING, "IconInfo");
				}
				else
				{
					MessageDialog.ShowInfo("操作ガイド",
						string.Format(Dorvoza.Properties.Messages.Default.MSG_FAIL_CONNECT_DEVICE, Logging.Log.FILE),
						"IconInfo");
				}
				Logging.Log.Debug("event list rejected - {0}", camera.Name);
				return;
			}

			Logging.Log.Debug("open event list window - {0}", camera.Name);

			Mouse.OverrideCursor = Cursors.Wait;
			EventListWindow eventListWindow = new EventListWindow(camera);
			eventListWindow.ShowDialog();
			CameraListView.Items.Refresh();
			Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Starts drag tracking for the clicked item, but clears m_Dragging right away and stops
		/// the event here. Only a timer tick after this press can then turn it into a drag.
		/// </summary>
		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			CameraListItem_MouseDown(sender, e);
			m_Dragging = false;
			e.Handled = true;
		}

		private void Image_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Drag & Dropと監視開始がコンフリクトしないように。

			if (m_Dragging) return;

			// m_Dragging is set by the 200 ms drag timer, so a press held that long counts as a
			// drag and does not start monitoring.
			CameraListView.SelectedIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
			if (CameraListView.SelectedIndex < 0) return;

			if (!ChekCameraCount()) return;
			if (!CheckFinding()) return;

			Logging.Log.Debug("sender is {0}", sender.GetType().ToString());
			e.Handled = true;

			Camera camera = m_CameraListModel.GetItem(CameraListView.SelectedIndex);

			Logging.Log.Info("監視を選択 - {0}", camera.Name);

			if (!camera.IsAccessible)
			{
				if (m_FindThread != null && m_FindThread.IsAlive)
				{
					MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_FINDING, "IconInfo");
				}
				else
				{
					MessageDialog.ShowInfo("操作ガイド",
						string.Format(Dorvoza.Properties.Messages.Default.MSG_FAIL_CONNECT_DEVICE, Logging.Log.FILE),
						"IconInfo");
				}
				Logging.Log.Debug("reject monitor - {0}", camera.Name);
				return;
			}

			// The monitor process is given camera.Path on its command line, so the camera is saved
			// before the process starts.
			StoreSettings(camera);
			StartRealTimeMonitorAsync( camera );
		}

		/// <summary>
		/// Sets the wait cursor, which is cleared when ShowRealTimeMonitor finishes or when
		/// WM_LORBETIA_STARTED arrives.
		/// </summary>
		private void StartRealTimeMonitorAsync(Camera camera, bool sceduled = false, bool restart = false)
		{
			// IsScheduled is set before the start is queued, so Scheduler and RestartMonitor see
			// it. The start runs later through the dispatcher, so the wait cursor appears first.
			Mouse.OverrideCursor = Cursors.Wait;
			camera.IsScheduled = sceduled;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ShowRealTimeMonitor(camera, sceduled, restart);
			}));
		}

		/// <summary>
		/// Shows an already running monitor full screen and on top. WM_LORBETIA_WAKEUP is sent
		/// synchronously so the monitor redraws before this returns.
		/// </summary>
		private void MaximizeRealTimeMonitor(Camera camera)
		{
			if (!camera.IsActive) return;
			if (camera.Monitor == null)
			{
				Logging.Log.Error("camera monitor is null");
				return;
			}
			IntPtr hwnd = camera.Monitor.MainWindowHandle;
			if (hwnd == IntPtr.Zero)
			{
				Logging.Log.Error("camera monitor MainWindowHandle is null");
				return;
			}

			Logging.Log.Debug("maximize existing monitor window hwnd=0x{0} - {1}",
				hwnd.ToInt32().ToString("X8"), camera.Name);
			WindowsUtil.SetWindowLong( hwnd, WindowsUtil.GWL_EXSTYLE, WindowsUtil.EXSTYLE_NONTASKBAR);
			WindowsUtil.ShowWindow(hwnd, WindowsUtil.SW_SHOWMAXIMIZED);
			WindowsUtil.SetWindowTopMost( hwnd );

			// 監視画面を再表示
			WindowsUtil.SendMessage(hwnd, WM_LORBETIA_WAKEUP, IntPtr.Zero, IntPtr.Zero);
			Logging.Log.Info("監視画面を開きました - {0}", camera.Name);
		}
		
		/// <summary>
		/// An active camera's monitor is brought forward instead of a second process being started.
		/// After shutdown has begun, no new process is started.
		/// </summary>
		private void ShowRealTimeMonitor(Camera camera, bool sceduled, bool restart)
		{
			Logging.Log.Debug("show monitor - {0}", camera.Name);
			if (camera.IsActive)
			{
				MaximizeRealTimeMonitor(camera);
			}
			else
			{
				if (m_Sutdown)
                {
					Logging.Log.Debug("abort starting monitor process - {0}", camera.Name);
					return;
                }

				InvokeRealTimeMonitorProcess(camera, sceduled, restart);
			}
			
			Mouse.OverrideCursor = null;
		}

		private void InvokeRealTimeMonitorProcess(Camera camera, bool sceduled, bool restart)
		{
			try
			{ 
				Logging.Log.Debug("start monitor process sceduled={0} restart={1} - {2}", sceduled, restart, camera.Name);

				Assembly app = Assembly.GetExecutingAssembly();
				string fname = Path.Combine(Path.GetDirectoryName(app.Location), App.REALTIMEMONITOR);

				Logging.Log.Debug("...exe: {0}", fname);

				// The arguments are the main window handle as 8 hex digits, the quoted camera file
				// path, then /s and /r when set. Handle 0x001A2B3C, a scheduled start and no
				// restart give: 001A2B3C "<path>" /s followed by an empty field.
				string arg = string.Format("{0} \"{1}\" {2} {3}", camera.MainWindowHandle.ToString("X8"), camera.Path,
					sceduled ? "/s" : "", restart ? "/r" : "");

				Logging.Log.Debug("...args: {0}", arg);

				// The process reports its own start with WM_LORBETIA_STARTED, and WndProc clears
				// the wait cursor then. Here the cursor is cleared only when the process has
				// already exited.
				camera.Monitor = Process.Start(fname, arg);

				if (!camera.Monitor.HasExited)
				{
					Logging.Log.Debug("...pid: 0x{0}", camera.Monitor.Id.ToString("X8"));

					Logging.Log.Info("監視プロセスを起動しました - {0}", camera.Name);
				}
				else
				{
					Logging.Log.Fail("監視プロセスの起動失敗 - {0} : {1}", camera.Name, camera.Monitor.ToString());
					Mouse.OverrideCursor = null;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(string.Format("システム障害: {0}", e.Message));
				Logging.Log.Info("監視プロセスの起動失敗 - {0} : {1}", camera.Name, e.Message);
			}
		}

		/// <summary>
		/// Fires once, one minute after an abnormal exit. It stops its timer, closes any running
		/// monitor for the camera, and starts a new one with the camera's previous scheduled flag
		/// and /r.
		/// </summary>
		private void RestartMonitor(object sender, EventArgs e)
		{
			if (sender == null) return;
			Logging.Log.Debug("restart monitoring...");

			DispatcherTimer timer = sender as DispatcherTimer;
			timer.Stop();

			Camera camera = (Camera)timer.Tag;
			if (camera.IsActive)
			{
				Logging.Log.Debug("camera is active");
				StopRealTimeMonitor(camera);
			}

			StartRealTimeMonitorAsync(camera, camera.IsScheduled, restart: true);
		}

		/// <summary>
		/// Runs on a worker so the wait does not block the message hook. The list refresh, the
		/// cursor reset and the tooltip update go back to the UI thread.
		/// </summary>
		private void OnLorbetiaStopped(object sender, DoWorkEventArgs e)
		{
			Camera camera = (Camera)e.Argument;
			try
			{
				// Waits up to 4 s. Monitor is cleared only when the wait does not throw, and on the
				// UI thread, which checks and uses it.
				camera.Monitor.WaitForExit(4000);
				this.Dispatcher.Invoke(new Action(() => camera.Monitor = null));
			}
			catch (Exception ex)
			{
				Logging.Log.Warn("WaitForExit failed: {0}", ex.Message);
			}

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				Mouse.OverrideCursor = null;
				CameraListView.Items.Refresh();
				UpdateNotifyIconToolTipText();
			}));
		}

		/// <summary>
		/// Sends WM_LORBETIA_SHUTDOWN to every active monitor first and only then waits, up to 3 s
		/// each, so the processes close side by side. Any process that has not exited in time is
		/// killed. Monitor is not cleared here.
		/// </summary>
		public void StopRealTimeMonitor()
		{
			if (m_CameraListModel.Cameras.Count < 1) return;

			Logging.Log.Info("すべての監視プロセスを終了します");

			if (m_CameraListModel.Cameras.Count > 0)
			{
				List<Camera> stopping = new List<Camera>();
				foreach (Camera camera in m_CameraListModel.Cameras)
				{
					if (camera.IsActive)
					{
						stopping.Add(camera);
						int pid = camera.Monitor.Id;
						string hexpid = pid.ToString("X8");
						Logging.Log.Debug("...stop {0} (0x{1})", camera.Name, hexpid);
						Logging.Log.Debug("...send WM_LORBETIA_SHUTDOWN to 0x{0}", camera.Monitor.MainWindowHandle);

						WindowsUtil.SendMessage(camera.Monitor.MainWindowHandle, WM_LORBETIA_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
					}
					else
					{
						Logging.Log.Debug("...not active {0}", camera.Name);
					}
				}

				foreach( Camera camera in stopping )
				{
					WaitForCameraExit(camera, to_milliseconds: 3000);
				}
			}
			else
			{
				Logging.Log.Debug("no camera registered");
			}
		}

		/// <summary>
		/// Stops one camera's monitor, waiting up to 5 s before killing it, and clears Monitor so
		/// the camera counts as stopped for Scheduler and RestartMonitor.
		/// </summary>
		private void StopRealTimeMonitor(Camera camera)
		{
			if (camera.IsActive)
			{
				int pid = camera.Monitor.Id;
				string hexpid = pid.ToString("X8");
				Logging.Log.Debug("...stop {0} (0x{1})", camera.Name, hexpid);
				Logging.Log.Debug("...send WM_LORBETIA_SHUTDOWN to 0x{0}", camera.Monitor.MainWindowHandle);

				WindowsUtil.SendMessage(camera.Monitor.MainWindowHandle, WM_LORBETIA_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
				
				WaitForCameraExit(camera, to_milliseconds: 5000);
				camera.Monitor = null;
			}
			else
			{
				Logging.Log.Debug("...not active {0}", camera.Name);
			}
		}

		/// <summary>
		/// When WaitForExit returns false or throws, the process is killed and HasExited is checked
		/// to log whether the kill took effect.
		/// </summary>
		private void WaitForCameraExit(Camera camera, int to_milliseconds)
		{
			string hexpid = camera.Monitor.Id.ToString("X8");

			Logging.Log.Debug("...wait for exit 0x{0}", hexpid);
			bool exited = false;
			try
			{
				if (camera.Monitor.WaitForExit(to_milliseconds))
				{
					exited = true;
					Logging.Log.Debug("...exit 0x{0}", hexpid);
				}
			}
			catch (Exception e) {
				Logging.Log.Warn("WaitForExit failed: {0}", e.Message);
			}

			if (!exited)
			{
				Logging.Log.Debug("...timeout killing 0x{0}", hexpid);
				
				camera.Monitor.Kill();
				if (camera.Monitor.HasExited)
				{
					Logging.Log.Debug("...killed 0x{0}", hexpid);
				}
				else
				{
					Logging.Log.Error("...failed 0x{0}", hexpid);
				}
			}
		}

		#endregion
		#region カーソルの形状変更

		// カーソルの形状変更
		protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
		{
			// Uses the cursor of the CursorGrab resource during drags instead of the default drag
			// cursors.
			e.UseDefaultCursors = false;
			TextBlock tb = this.FindResource("CursorGrab") as TextBlock;
			Mouse.SetCursor(tb.Cursor);
			e.Handled = true;
		}
#endregion
		#region ドラッグ＆ドロップ

		/// <summary>
		/// Drag state: m_Dragging turns true 200 ms after a press on a list item, m_DragIndex
		/// remembers which item was pressed, and the ghost shows the dragged item.
		/// </summary>
		private bool m_Dragging = false;
		private Point m_DragStartPoint;
		private int m_DragIndex = -1;
		private DragGhost m_DragGhost = null;
		private DispatcherTimer m_DragTimer = null;

		/// <summary>
		/// Selects the pressed item, records where the press happened and starts the 200 ms drag
		/// timer. The timer keeps ticking until a mouse-up stops it.
		/// </summary>
		private void CameraListItem_MouseDown(object sender, MouseButtonEventArgs e)
		{
			int index = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
			if (index < 0) return;

			CameraListView.SelectedIndex = index;
			m_DragStartPoint = e.GetPosition(null);
			m_DragIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));

			m_DragTimer = new DispatcherTimer();
			m_DragTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
			m_DragTimer.Tick += new EventHandler(DragTimer_Tick);
			m_DragTimer.Start();
		}

		private void DragTimer_Tick(object sender, EventArgs e)
		{
			m_Dragging = true;
		}

		/// <summary>
		/// Moves the ghost to follow the cursor. Handled stays false, so the default drag rules
		/// decide when the drag continues, drops or cancels.
		/// </summary>
		private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (m_DragGhost != null)
			{
				m_DragGhost.Position = WindowsUtil.GetCursorPosition(this);
			}
			e.Handled = false;
		}

		private void CameraListItem_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (m_DragTimer != null) m_DragTimer.Stop();
			m_DragTimer = null;
			m_Dragging = false;
		}

		/// <summary>
		/// A release anywhere over the list ends drag tracking, then runs the monitor-start path
		/// for the item under the cursor, if there is one.
		/// </summary>
		private void CameraList_MouseUp(object sender, MouseButtonEventArgs e)
		{
			#region リスト領域外でカーソルを離した

			if (m_DragTimer != null) m_DragTimer.Stop();
			m_DragTimer = null;
			m_Dragging = false;
			CameraListView.SelectedIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
			Image_MouseUp(sender, e);
			
			#endregion
		}

		/// <summary>
		/// Both axes must move beyond the system minimum. With a minimum of 4 px, a move of (10, 2)
		/// does not start a drag.
		/// </summary>
		private static bool MovedEnoughForDrag(Vector delta)
		{
			return Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(delta.Y) > SystemParameters.MinimumVerticalDragDistance;
		}

		/// <summary>
		/// A drag starts only when the timer has fired, the left button is still down, the pointer
		/// has moved far enough and it is still over the pressed item. Cameras cannot be dragged
		/// while a search runs or while they are being monitored. DoDragDrop blocks until the drop
		/// or cancel, after which the trash box and ghost are removed.
		/// </summary>
		private void CameraListItem_MouseMove(object sender, MouseEventArgs e)
		{
			#region プレビュー領域での動作

			if (!m_Dragging) return;

			Point p = e.GetPosition(null);
			Vector delta = m_DragStartPoint - p;

			if (e.LeftButton == MouseButtonState.Pressed && MovedEnoughForDrag(delta))
			{
				CameraListView.SelectedIndex = GetCameraListSelectedIndex(e.GetPosition(CameraListView));
				if (CameraListView.SelectedIndex < 0 || CameraListView.SelectedIndex != m_DragIndex)
				{
					m_Dragging = false;
					return;
				}

				ListViewItem lvi = GetListViewItem(CameraListView.SelectedIndex);
				Camera camera = m_CameraListModel.GetItem(CameraListView.SelectedIndex);

				if (m_FindThread != null && m_FindThread.IsAlive)
				{
					MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NOT_DELETE_FINDING, "IconInfo");
					m_Dragging = false;
					return;
				}

				if (camera.IsActive)
				{
					MessageDialog.ShowInfo("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NOT_DELETE_DETECTIONG, "IconInfo");
					m_Dragging = false;
					return;
				}

				CameraListView.AllowDrop = true;

				TrashBox.Visibility = System.Windows.Visibility.Visible;

				if (m_DragGhost == null)
				{
					m_DragGhost = new DragGhost(lvi, 0.5, e.GetPosition(lvi));
					m_DragGhost.Show(TrashBox);
				}

				// The camera object travels under the "MyCamera" format. TrashBox_Drop finds the
				// listed camera by Location, not by reference.
				DataObject dragData = new DataObject("MyCamera", camera);

				DragDrop.AddQueryContinueDragHandler(lvi, OnQueryContinueDrag);
				DragDrop.DoDragDrop(lvi, dragData, DragDropEffects.Move);

				CameraListView.AllowDrop = false;
				TrashBox.Visibility = System.Windows.Visibility.Collapsed;

				if (m_DragGhost != null) m_DragGhost.Remove();
				m_DragGhost = null;
			}

			m_Dragging = false;
			
			#endregion
		}
		
		private void TrashBox_DragEnter(object sender, DragEventArgs e)
		{
			#region ゴミ箱へのドラグイン

			// Data without a camera, or a drag whose source is the trash box itself, is refused,
			// and the box is highlighted.
			if ((!e.Data.GetDataPresent("MyCamera")) || (sender == e.Source))
			{
				e.Effects = DragDropEffects.None;
				TrashBox.Foreground = this.FindResource("AccentColor") as Brush;
			}

			#endregion
		}

		private void TrashBox_DragLeave(object sender, DragEventArgs e)
		{
			#region ゴミ箱からのドラグアウト

			TrashBox.Foreground = this.FindResource("DarkTextColor") as Brush;

			#endregion
		}

		/// <summary>
		/// Removes the first listed camera with the dropped camera's Location, then deletes every
		/// config file whose camera has that Location. Files that cannot be read are skipped.
		/// </summary>
		private void TrashBox_Drop(object sender, DragEventArgs e)
		{
			#region ドロップ

			TrashBox.Foreground = this.FindResource("DarkTextColor") as Brush;

			if (e.Data.GetDataPresent("MyCamera"))
			{
				Camera src = e.Data.GetData("MyCamera") as Camera;

				foreach (Camera camera in m_CameraListModel.Cameras)
				{
					if (camera.Location.Equals(src.Location))
					{
						m_CameraListModel.RemoveItem(camera);
						CameraListView.Items.Refresh();

						// 設定ファイルの削除

						foreach (FileInfo file in ApplicationFolder.ConfigFiles)
						{
							string path = Path.Combine(ApplicationFolder.BaseDirectory, file.FullName);
							try
							{
								Camera cam = Serializable.Load(path, typeof(Camera)) as Camera;
								if (camera.Location == cam.Location)
								{
									Logging.Log.Debug("delete {0}", path);
									File.Delete(path);
								}
							}
							catch (Exception)
							{
							}
						}

						Logging.Log.Info("カメラ削除 - {0}", src.Name);

						break;
					}
				}
			}

			#endregion
		}

		#endregion
		#region スケジュール管理

		/// <summary>
		/// For each camera, a monitor whose process has exited is restarted. Then the weekly
		/// schedule is applied. For example, with a Monday range of 08:00 to 18:00, an inactive
		/// camera starts as scheduled at the 08:01 tick. At the 18:01 tick it is stopped only if
		/// IsScheduled is set, so a monitor started by hand keeps running.
		/// </summary>
		private void Scheduler(object sender, EventArgs e)
		{
			foreach (Camera camera in m_CameraListModel.Cameras)
			{

				// A monitor whose process has exited while Monitor is still set is treated as
				// crashed. Its log is copied to a .err file, overwriting any older copy, and it is
				// restarted with /r.
				if (camera.Monitor != null && camera.Monitor.HasExited)
				{
					// 監視プロセスの異常停止時には、ログファイルをバックアップして、強制再開
					try
					{
						string logFile = camera.Configuration.LogFile;
						string copyName = camera.Configuration.LogFile + ".err";
						Logging.Log.Debug("create error log file {0}", copyName);
						File.Copy(logFile, copyName, true);
					}
					catch (Exception ex)
					{
						Logging.Log.Error("failed: {0}", ex.Message);
					}

					Logging.Log.Error("監視プロセスが異常停止したので再起動します - {0}", camera.Name);
					StartRealTimeMonitorAsync(camera, camera.IsScheduled, restart: true);
				}

				if (camera.Configuration.WeeklySchedule != null &&
					camera.Configuration.WeeklySchedule.IsEnabled)
				{
					DateTime now = System.DateTime.Now;
					// Only the time of day is compared against the ranges listed for today's
					// weekday.
					TimeSpan t = new TimeSpan(now.Hour, now.Minute, now.Second);

					List<TimeRange> ranges = new List<TimeRange>();
					if (now.DayOfWeek == DayOfWeek.Sunday)
					{
						ranges = camera.Configuration.WeeklySchedule.Sunday;
					}
					else if (now.DayOfWeek == DayOfWeek.Monday)
					{
						ranges = camera.Configuration.WeeklySchedule.Monday;
					}
					else if (now.DayOfWeek == DayOfWeek.Tuesday)
					{
						ranges = camera.Configuration.WeeklySchedule.Tuesday;
					}
					else if (now.DayOfWeek == DayOfWeek.Wednesday)
					{
						ranges = camera.Configuration.WeeklySchedule.Wednesday;
					}
					else if (now.DayOfWeek == DayOfWeek.Thursday)
					{
						ranges = camera.Configuration.WeeklySchedule.Thursday;
					}
					else if (now.DayOfWeek == DayOfWeek.Friday)
					{
						ranges = camera.Configuration.WeeklySchedule.Friday;
					}
					else if (now.DayOfWeek == DayOfWeek.Saturday)
					{
						ranges = camera.Configuration.WeeklySchedule.Saturday;
					}

					TimeRange targetRange = null;
					foreach (TimeRange range in ranges)
					{
						if (range.IsIn(t))
						{
							targetRange = range;
							break;
						}
					}

					if (targetRange != null)
					{
						// While a camera is being configured during its scheduled range, a running
						// monitor is stopped instead of started. A running icon update is ended
						// before a scheduled start.
						if (!camera.IsConfiguring)
						{
							if (camera.SnapshotCreator.IsUpdating)
							{
								camera.SnapshotCreator.EndUpdateIcon();
							}
							
							if (!camera.IsActive)
							{
								Logging.Log.Info("スケジュールにより監視を開始します - {0}", camera.Name);
								StartRealTimeMonitorAsync(camera, sceduled: true);
							}
							else
							{
								camera.IsScheduled = true;
							}
						}
						else
						{
							if (camera.IsActive)
							{
								Logging.Log.Info("監視プロセスを強制終了します - {0}", camera.Name);
								StopRealTimeMonitor(camera);
							}
						}
					}
					else
					{
						if (camera.IsActive && camera.IsScheduled )
						{
							Logging.Log.Info("スケジュールにより監視を終了します - {0}", camera.Name);
							StopRealTimeMonitor(camera);
						}
					}
				}
			}
		}
		#endregion
		#region 入力検証

		private void ValidateNumber(object sender, TextCompositionEventArgs e)
		{
			#region 数値のみ入力可の終了

			// Rejects typed text that contains any non-digit character.
			Regex reg = new Regex("[^0-9]+");
			e.Handled = reg.IsMatch(e.Text);

			#endregion
		}

		private void ValidateIPAddr(object sender, TextCompositionEventArgs e)
		{
			#region IPアドレス文字のみ入力可の終了

			Regex reg = new Regex(@"[0-9|\.]+");
			e.Handled = !reg.IsMatch(e.Text);

			#endregion
		}

		#endregion
		#region 入力

		/// <summary>
		/// Choosing H.264 sets port 554, the usual RTSP port, and saves the search conditions at
		/// once, so the choice survives a crash.
		/// </summary>
		private void H264_Click(object sender, RoutedEventArgs e)
		{
			EnableIPPanel();
			EnableFindButton();
			PortBox.Text = "554";
			m_SearchCond.Port = "554";
			Serializable.Store(typeof(SearchCondition), m_SearchCond);
		}

		private void ONVIF_Click(object sender, RoutedEventArgs e)
		{
			EnableFindButton();
			Serializable.Store(typeof(SearchCondition), m_SearchCond);
		}

		/// <summary>
		/// Choosing MJPEG sets port 80, the usual HTTP port, and saves the conditions immediately.
		/// </summary>
		private void MJPG_Click(object sender, RoutedEventArgs e)
		{
			EnableIPPanel();
			EnableFindButton();
			PortBox.Text = "80";
			m_SearchCond.Port = "80";
			Serializable.Store(typeof(SearchCondition), m_SearchCond);
		}

		private void USB_Click(object sender, RoutedEventArgs e)
		{
			EnableIPPanel();
			EnableFindButton();
		}

		private void AdapterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A cleared selection (-1) leaves the stored adapter index as it was.
			if (AdapterBox.SelectedIndex >= 0)
			{
				m_SearchCond.NetworkAdapterIndex = AdapterBox.SelectedIndex;
			}
		}

		/// <summary>
		/// ONVIF is offered only with H.264. The address and port panels are enabled only for the
		/// network searches.
		/// </summary>
		private void EnableIPPanel()
		{
			CheckONVIF.IsEnabled = (Radio_H264.IsChecked.Value) ? true : false;
			if (!Radio_H264.IsChecked.Value && !Radio_MJPG.IsChecked.Value)
			{
				PanelIP1.IsEnabled = false;
				PanelIP2.IsEnabled = false;
			}
			else
			{
				PanelIP1.IsEnabled = true;
				PanelIP2.IsEnabled = true;
			}
		}
		
		/// <summary>
		/// Starts enabled and turns off on any failed rule. H.264 without ONVIF and MJPEG need an
		/// address and port and at least one known model. Any non-empty address must parse as an IP
		/// address. For example, H.264 without ONVIF and an address of "cam1" fails IPAddress.Parse
		/// and disables the button. USB alone always leaves it enabled.
		/// </summary>
		private void EnableFindButton()
		{
			#region 「▼検出」ボタンの有効・無効を制御

			bool enabled = true;

			if (Radio_H264.IsChecked.Value)
			{
				if (CheckONVIF.IsChecked.Value == false)
				{
					if (PortBox.Text.Trim().Length == 0)
					{
						enabled = false;
					}
					if (IPAddrBox.Text.Trim().Length == 0)
					{
						enabled = false;
					}
				}
			}

			if (Radio_H264.IsChecked.Value)
			{
				if (CheckONVIF.IsChecked.Value == false)
				{
					if (KnownIPCamera.CountSystemH264 + KnownIPCamera.CountExtendedH264 == 0)
					{
						enabled = false;
					}
				}
			}

			if (Radio_MJPG.IsChecked.Value)
			{
				if (PortBox.Text.Trim().Length == 0)
				{
					enabled = false;
				}
				if (IPAddrBox.Text.Trim().Length == 0)
				{
					enabled = false;
				}
			}

			if (Radio_MJPG.IsChecked.Value)
			{
				if (KnownIPCamera.CountSystemMJPG + KnownIPCamera.CountExtendedMJPG == 0)
				{
					enabled = false;
				}
			}

			if (Radio_H264.IsChecked.Value || Radio_MJPG.IsChecked.Value)
			{
				if (IPAddrBox.Text.Length > 0)
				{
					try
					{
						System.Net.IPAddress.Parse(IPAddrBox.Text);
					}
					catch (Exception)
					{
						enabled = false;
					}
				}
			}

			if (Radio_H264.IsChecked.Value || Radio_MJPG.IsChecked.Value)
			{
				if (IPAddrBox.Text.Trim().Length > 0 && PortBox.Text.Trim().Length == 0)
				{
					enabled = false;
				}
			}

			FindButton.IsEnabled = enabled;

			#endregion
		}

		/// <summary>
		/// Editing the address or port re-checks whether a search can start.
		/// </summary>
		private void IPAddrBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			EnableFindButton();
		}

		private void PortBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			EnableFindButton();
		}

		#endregion
		#region ディスク残量の監視

		private void WatchDiskSpace(Camera camera)
		{
			// Runs only for cameras that record and when the low-disk balloon option is on.
			if (!camera.Configuration.Record.IsEnabled) return;
			if (!App.Config.ShowNotifyBalloonOnLowDisk) return;

			string root = Path.GetPathRoot( camera.Configuration.Record.VideoBaseFolder );
			// Takes the drive letter from a root such as "D:\\" giving "D". A UNC or relative path
			// has no ":\\" and no drive to check.
			int colon = root.IndexOf(":\\");
			if (colon < 0) return;
			string drive = root.Substring(0, colon);
			DriveInfo di = new DriveInfo(drive);
			
			long total = di.TotalSize;
			long free = di.TotalFreeSpace;          // bytes
			long avail = di.AvailableFreeSpace;
			// Used space is the share of the drive that is not available to this user. A 1000 GB
			// drive with 50 GB available gives 95 %, which at a LowDiskPercentage of 90 raises a
			// forced alert balloon.
			int ratio = (int)(100.0 * (total - avail) / total);

			Logging.Log.Debug("disk drive {0}: total {1}GB free {2}GB available {3}GB using rate {4}%",
				drive, (int)(total / 1000000000), (int)(free / 1000000000), (int)(avail / 1000000000), ratio);

			if (ratio >= m_AppConfig.LowDiskPercentage)
			{
				Logging.Log.Warn("ディスクドライブ {0}: の利用可能な領域が残り少なくなっています - {1}", drive, camera.Name);
				// force makes the alert show even while the main window is open. It has no read
				// button, so nothing is stored in the trash when it closes.
				ShowBalloon(
					src: camera,
					msgid: "",
					title: "ディスク残量低下", 
					message: string.Format("ディスクドライブ {0}: の利用可能な領域が残り少なくなっています。\n\n速やかに監視を中止し、十分な録画用のディスク領域を確保したうえで監視を再開してください。", drive), 
					footer: camera.Name,
					icon: BalloonTipIcon.Alert,
					delay: 0,
					timeout: m_AppConfig.NotifyBalloonDurationLong,
					force: true,
					show_read_button: false,
					is_already_read: false,
					cb: null,
					act: BalloonClickAction.None); 
			}
		}

		#endregion
	}
}
