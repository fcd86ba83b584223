/*
 * Shows read-only application and version details for an About-style page; each property reads
 * from App every time it is evaluated. Current, stable and latest versions share the form "version
 * (yyyy/MM/dd HH:mm)". Clicking the homepage copies its text to the clipboard and shows a guide
 * message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace Dorvoza
{
	/// <summary>
	/// AppVersionPage.xaml の相互作用ロジック
	/// </summary>
	public partial class AppVersionPage : Page, IConfigPage, INotifyPropertyChanged
	{
		public string AppName { get { return App.AppName; } }
		public string Description { get { return App.Description; } }
		public string CurrentVersion { get { return String.Format("{0} ({1})", App.Version.ToString(3), App.BuildDate.ToString("yyyy/MM/dd HH:mm")); } }
		/// <summary>
		/// Both announced-version properties read App.Announce, so it must be populated before the
		/// bindings are evaluated.
		/// </summary>
		public string StableVersion {
			get { return String.Format("{0} ({1})",
				App.Announce.StableVersion.Version,
				App.Announce.StableVersion.BuildDate.ToString("yyyy/MM/dd HH:mm")); }
		}
		public string LatestVersion {
			get { return String.Format("{0} ({1})",
				App.Announce.LatestVersion.Version,
				App.Announce.LatestVersion.BuildDate.ToString("yyyy/MM/dd HH:mm")); }
		}
		public string Copyright { get { return App.Copyright; } }
		public string Homepage { get { return App.Homepage; } }

		public AppVersionPage()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		public void Enter()
		{
		}

		public void Leave()
		{
		}
		
		private void Homepage_Click(object sender, MouseButtonEventArgs e)
		{
			// The homepage text is copied to the clipboard; it is not opened.
			Clipboard.SetText(Homepage);
			MessageDialog.ShowInfo("操作ガイド", "クリップボードにホームページのURLをコピーしました。", "IconInfo");
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (null == handler) return;
			handler(this, new PropertyChangedEventArgs(name));
		}
	}
}
