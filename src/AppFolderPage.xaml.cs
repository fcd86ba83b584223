/*
 * Lets the user pick between the default log folder and a custom one, with the flag and the path
 * stored directly on the AppConfig passed to the constructor. The page is its own binding source.
 * The click handler either refreshes the shown path or opens a folder picker. It stores a chosen
 * folder only when it is writable; on refusal or cancel it sets the toggle back to checked.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MessageBox = System.Windows.MessageBox;

namespace Dorvoza
{
	/// <summary>
	/// AppFolderPage.xaml の相互作用ロジック
	/// </summary>
	public partial class AppFolderPage : Page, IConfigPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Config that every bound property reads and writes; it is assigned once, in the
		/// constructor.
		/// </summary>
		AppConfig m_AppConfig;

		/// <summary>
		/// The setter writes straight into the config and raises change notification, so the
		/// two-way binding and the config stay in step.
		/// </summary>
		public bool UseDefaultLogFolder { 
			get { return m_AppConfig.UseDefaultLogFolder; } 
			set { m_AppConfig.UseDefaultLogFolder = value; this.OnPropertyChanged("UseDefaultLogFolder"); }
		}
		public string LogFolderPath { 
			get { return m_AppConfig.LogFolderPath; }
		}

		public AppFolderPage(ref AppConfig cfg)
		{
			InitializeComponent();
			m_AppConfig = cfg;
			this.Enter();
		}

		public void Enter()
		{
			this.DataContext = this;
		}

		public void Leave()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (null == handler) return;
			handler(this, new PropertyChangedEventArgs(name));
		}

		private void CustomLogFolder_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Primitives.ToggleButton toggle = sender as System.Windows.Controls.Primitives.ToggleButton;
			// When the sender's toggle is checked, only the displayed path needs refreshing; an
			// unchecked toggle means a custom folder must be chosen.
			if (toggle.IsChecked != null && (bool)toggle.IsChecked) {
				this.OnPropertyChanged("LogFolderPath");
				return;
			}

			OpenFolderDialog dlg = new OpenFolderDialog();
			dlg.Dialog.Description = Properties.Messages.Default.MSG_CAPTION_LOG_DIR;
			// Opens the picker at the currently configured log path.
			dlg.Dialog.SelectedPath = m_AppConfig.LogFolderPath;
			dlg.ShowDialog();
			if (dlg.Result == System.Windows.Forms.DialogResult.OK) {
				string path = dlg.Dialog.SelectedPath;
				// A folder is kept only if it is writable; otherwise the toggle goes back to
				// checked and UseDefaultLogFolder is re-raised so its bindings re-read the config
				// flag.
				if (ApplicationFolder.HasWriteAccessToFolder(path)) {
					m_AppConfig.LogFolderPath = path;
					this.OnPropertyChanged("LogFolderPath");
				} else {
					MessageDialog.ShowInfo("操作ガイド", Properties.Messages.Default.MSG_HAS_NO_WRITE_ACCESS_TO_FOLDER, "IconInfo");
					toggle.IsChecked = true;
					this.OnPropertyChanged("UseDefaultLogFolder");
				}
			} else {
				// cancel folder dialog, return to default
				toggle.IsChecked = true;
				this.OnPropertyChanged("UseDefaultLogFolder");
			}
		}
	}
}
