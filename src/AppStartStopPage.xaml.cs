/*
 * Binds the startup and exit options to the shared AppConfig. Enter runs from the constructor and
 * on each later entry. It replaces the stored RegisterStartup value with the actual registration
 * state, then forces off and disables the options the license does not allow. The register
 * checkbox click changes the real registration behind a busy indicator. It then reads the state
 * back, so the box shows what actually happened.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Dorvoza
{
	/// <summary>
	/// AppStartStopPage.xaml の相互作用ロジック
	/// </summary>
	public partial class AppStartStopPage : Page, IConfigPage, INotifyPropertyChanged
	{
		AppConfig m_AppConfig;

		public bool RegisterStartup {
			get { return m_AppConfig.RegisterStartup; }
			set { m_AppConfig.RegisterStartup = value; this.OnPropertyChanged("RegisterStartup"); }
		}
		public bool MinimizeOnStartup {
			get { return m_AppConfig.MinimizeOnStartup; }
			set { m_AppConfig.MinimizeOnStartup = value; this.OnPropertyChanged("MinimizeOnStartup"); }
		}
		public bool SaftyExit {
			get { return m_AppConfig.SaftyExit; }
			set { m_AppConfig.SaftyExit = value; this.OnPropertyChanged("SaftyExit"); }
		}

		public AppStartStopPage(ref AppConfig cfg)
		{
			InitializeComponent();
			m_AppConfig = cfg;
			this.Enter();
		}

		public void Enter()
		{
			this.DataContext = this;
			// The real registration state overrides whatever the config held.
			RegisterStartup = App.IsRegisterStartup();
			if (!Availability.Get(App.License, BoolCaps.REGISTER_STARTUP)) {
				// 機能制限のためコントロールを無効にする。
				this.CheckRegisterStartup.IsEnabled = false;
				// アプリイベントは処理していないにも関わらず適用されたように見せているので
				// ここでプロパティも偽値を設定してのちのチェックに備える。
				RegisterStartup = false;
			}
			if (!Availability.Get(App.License, BoolCaps.MINIMIZE_NOTIFY_ICON)) {
				// 機能制限のためコントロールを無効にする。
				this.CheckMinimizeOnStartup.IsEnabled = false;
				// アプリイベントは処理していないにも関わらず適用されたように見せているので
				// ここでプロパティも偽値を設定してのちのチェックに備える。
				MinimizeOnStartup = false;
			}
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

		private void RegisterStartup_Click(object sender, RoutedEventArgs e)
		{
			BusyWindowHandler busy = new BusyWindowHandler();
			busy.Start();
			// The click handler reads the checkbox itself rather than the bound property.
			if ((bool)CheckRegisterStartup.IsChecked) {
				App.RegisterStartup(true);
			} else {
				App.UnRegisterStartup(true);
			}
			// Reading the state back corrects the checkbox if registering or unregistering did not
			// take effect.
			this.RegisterStartup = App.IsRegisterStartup();
			busy.Stop();
		}
	}
}
