/*
 * Shows announcement messages filtered for the current license and lets the user turn notification
 * balloons on or off, writing each setting into the shared AppConfig. The constructor forces all
 * balloon settings off and locks their checkboxes when the license lacks the notify-icon
 * capability. Enter and Leave flip a flag that gates UpdateMessageList, so the list is only
 * rebuilt while the page is shown. Selecting a row opens a balloon through the main window; that
 * balloon's closing callback queues a rebuild, which re-reads the trash file to refresh read
 * marks.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Dorvoza
{
	/// <summary>
	/// AppNotificationPage.xaml の相互作用ロジック
	/// </summary>
	public partial class AppNotificationPage : Page, IConfigPage, INotifyPropertyChanged
	{
		AppConfig m_AppConfig;

		/// <summary>
		/// True between Enter and Leave; UpdateMessageList does nothing while it is false.
		/// </summary>
		bool m_ShowingThisPage = false;
		/// <summary>
		/// Backing list for the ListMessage view; it is cleared and refilled in place, so the
		/// binding set in the constructor stays valid.
		/// </summary>
		ObservableCollection<Message> m_Messages = new ObservableCollection<Message>();
        
		public bool ShowNotifyBalloonOnStartup { 
			get { return m_AppConfig.ShowNotifyBalloonOnStartup; } 
			set { m_AppConfig.ShowNotifyBalloonOnStartup = value; this.OnPropertyChanged("ShowNotifyBalloonOnStartup"); }
		}
		public bool ShowNotifyBalloonOnEvent{ 
			get { return m_AppConfig.ShowNotifyBalloonOnEvent; } 
			set { m_AppConfig.ShowNotifyBalloonOnEvent = value; this.OnPropertyChanged("ShowNotifyBalloonOnEvent"); }
		}
		public bool ShowNotifyBalloonOnLowDisk{ 
			get { return m_AppConfig.ShowNotifyBalloonOnLowDisk; } 
			set { m_AppConfig.ShowNotifyBalloonOnLowDisk = value; this.OnPropertyChanged("ShowNotifyBalloonOnLowDisk"); }
		}
		public bool ShowNotifyBalloonOnAnnounce { 
			get { return m_AppConfig.ShowNotifyBalloonOnAnnounce; } 
			set { m_AppConfig.ShowNotifyBalloonOnAnnounce = value; this.OnPropertyChanged("ShowNotifyBalloonOnAnnounce"); }
		}


		public AppNotificationPage(ref AppConfig cfg)
		{
			InitializeComponent();
			m_AppConfig = cfg;
			// The checkboxes are disabled and the config values cleared together, so a restricted
			// license cannot leave a balloon setting on.
			if (!Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON)) {
				// 機能制限によるコントロール設定
				this.CheckStartupBalloon.IsEnabled = false;
				this.CheckEventBalloon.IsEnabled = false;
				this.CheckLowDiskBalloon.IsEnabled = false;
				this.CheckAnnounceBalloon.IsEnabled = false;
				// コンフィグも無効化
				m_AppConfig.ShowNotifyBalloonOnStartup = false;
				m_AppConfig.ShowNotifyBalloonOnEvent = false;
				m_AppConfig.ShowNotifyBalloonOnLowDisk = false;
				m_AppConfig.ShowNotifyBalloonOnAnnounce = false;
			} 
			this.DataContext = this;
			this.ListMessage.DataContext = m_Messages;
		}

		public void Enter() {
			m_ShowingThisPage = true;
			this.UpdateMessageList();
		}

		public void Leave() {
			m_ShowingThisPage = false;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (null == handler) return;
			handler(this, new PropertyChangedEventArgs(name));
		}

		private bool UpdateMessageList() {
			// Returns false when hidden, and callers use that to skip follow-up work. With no
			// announcement messages it returns true but leaves the list untouched.
			if (!m_ShowingThisPage) return false;
			Logging.Log.Debug("update message list...");

			Trash trash = null;
			if (App.Announce.Messages.Count > 0) {
				try {
					// A load failure is only logged; trash stays null and every message is then
					// marked unread.
					trash = Serializable.Load(ApplicationFolder.TrashFile, typeof(Trash)) as Trash;
				} catch (Exception e) {
					Logging.Log.Debug("load trash failed {0}", e.Message);
				}

				m_Messages.Clear();
				foreach (Message msg in App.Announce.Messages) {
					// Messages with a null or empty Id, or marked obsolete, are skipped before
					// their read state is set.
					if (msg.Id == null || msg.Id.Length == 0) continue;
					if (msg.Obsolete) continue;

					// 既読リストチェック
					bool alreadyread = false;
					if (trash != null) {
						foreach (TrashedMessage trashed in trash.Messages) {
							// A message counts as read if any trashed entry has the same Id.
							if (trashed.Id == msg.Id) {
								alreadyread = true;
								break;
							}
						}	// trash
					}
					msg.AlreadyRead = alreadyread;

					// プロダクトＩＤ照合
					bool checkpid = false;
					// Any one match is enough. For example, a message flagged IsForLite is shown
					// on a Lite license even when its ProductID differs from the license's
					// formatted ID.
					if (App.License.FormattedProductID == msg.ProductID)
						checkpid = true;
					if (msg.IsForFree && App.License.Edition == Edition.Free)
						checkpid = true;
					if (msg.IsForLite && App.License.Edition == Edition.Lite)
						checkpid = true;
					if (msg.IsForPro && App.License.Edition == Edition.Pro)
						checkpid = true;

					// 無効かプロダクトＩＤが合わなければスキップ
					if (checkpid)
						m_Messages.Add(msg);
				}	// for msg
			}
			return true;
		}

		private void ListMessage_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			GridView grid = this.ListMessage.View as GridView;
			if (grid == null) return;

			// The four column shares add up to 100% of the list width. A width of 800 gives 40,
			// 472, 208 and 80, and columns after index 3 are left alone.
			double width = this.ListMessage.ActualWidth;
			foreach (GridViewColumn col in grid.Columns) {
				switch (grid.Columns.IndexOf(col)) {
					case 0: col.Width = width * 0.05; break; // NEW
					case 1: col.Width = width * 0.59; break; // 件名
					case 2: col.Width = width * 0.26; break; // 内容
					case 3: col.Width = width * 0.10; break; // 発行日
				}
			}
		}

		private void ListMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Message msg = this.ListMessage.SelectedItem as Message;
			if (msg == null) return;

			Logging.Log.Debug("message {0} selected", msg.Id);

			// Levels other than Hint, Info and Alert keep the System icon.
			BalloonTipIcon icon = BalloonTipIcon.System;
			switch (msg.Level) {
				case MessageLevel.Hint: icon = BalloonTipIcon.Hint; break;
				case MessageLevel.Info: icon = BalloonTipIcon.Info; break;
				case MessageLevel.Alert: icon = BalloonTipIcon.Alert; break;
			}

			App.MainWindow.ShowBalloon(this, msg.Id, msg.Title, msg.Contents, FileUtil.ToDateString(msg.IssueDate), icon,
						200, m_AppConfig.NotifyBalloonDurationLong, true, true, msg.AlreadyRead, 
						new BalloonClosingCallback(this.BalloonClosingCB), BalloonClickAction.None);
			// Clearing the selection lets the same row be clicked again later; the re-raised event
			// finds no selected item and returns early.
			this.ListMessage.SelectedIndex = -1;	// Note: this will raise SelectionChanged event with SelectedIndex set to -1
		}
		
		public void BalloonClosingCB(string arg) 
		{
			// The refresh is queued on the page's dispatcher. The catch only covers queuing;
			// errors inside the queued action surface on the dispatcher.
			try {
				this.Dispatcher.BeginInvoke(new Action(() => {
					if (UpdateMessageList()) {
						Logging.Log.Debug(arg);
					}
				}));
			} catch (Exception e) {
				Logging.Log.Error("balloon closing callback failed: {0}", e);
			}
		}

		private void OnCheckAnnounceBalloonClick(object sender, RoutedEventArgs e)
		{
			// Once the announce setting reads false, any open balloon is closed through a queued
			// call.
			if (!this.ShowNotifyBalloonOnAnnounce) {
				try {
					this.Dispatcher.BeginInvoke(new Action(() => {
						App.MainWindow.CloseBalloon();
					}));
				} catch (Exception err) {
					Logging.Log.Error("closing balloon failed: {0}", err);
				}
			}
		}
	}
}
