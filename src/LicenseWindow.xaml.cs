/*
 * Shows a borderless, maximized, topmost window that holds four license pages and switches among
 * them as the selector changes. The pages are built once in the constructor and reused, and the
 * selector's index is used directly as the position in the page list, so the order of the Add
 * calls decides which page each index shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Logging;
using Dorvoza.Properties;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Forms;
namespace Dorvoza
{
	/// <summary>
	/// LicenseWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class LicenseWindow : Window
	{
		/// <summary>
		/// Index of the page last navigated to; it stays -1 until the constructor shows the first
		/// page.
		/// </summary>
		int m_CurrentIndex = -1;
		List<Page> m_Pages = new List<Page>();

		public LicenseWindow(License lic)
		{
			InitializeComponent();

			WindowStyle = WindowStyle.None;
			WindowState = System.Windows.WindowState.Maximized;
			Topmost = true;

			Title = string.Format("ライセンス - {0}", Assembly.GetEntryAssembly().GetName().Name);

			// 情報画面
			m_Pages.Add(new LicenseInfoPage(lic));

			// 再配置依頼画面
			m_Pages.Add(new LicenseOrderPage(lic));

			// ライセンス登録画面
			m_Pages.Add(new LicenseRegisterPage(lic));

			// 使用約可画面
			m_Pages.Add(new LicenseEULAPage());

			// 初期画面指定
			LicensePageSelector.SelectedIndex = 0;
			var page = m_Pages[LicensePageSelector.SelectedIndex];
			LicenseFrame.Navigate(page);
			m_CurrentIndex = LicensePageSelector.SelectedIndex;
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Log.Info("ライセンス画面を表示しました");
			// Clears any application-wide cursor override so elements show their own cursors
			// again.
			Mouse.OverrideCursor = null;
		}

		void Close_Click(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		void Window_Closed(object sender, EventArgs e)
		{
			Log.Info("ライセンス画面を閉じました");
		}

		void Button_MouseDown(object sender, MouseButtonEventArgs e)
		{
			IconButtonEffect.Shine(sender as TextBlock, 200);
		}

		void LicensePageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores indices outside the page list, such as -1 when nothing is selected.
			if(LicensePageSelector.SelectedIndex < 0 || LicensePageSelector.SelectedIndex >= m_Pages.Count) return;
			var page = m_Pages[LicensePageSelector.SelectedIndex];
			SubTitle.Text = page.Title;
			Log.Debug("navigate {0}", page.Title);
			LicenseFrame.Navigate(page);
			m_CurrentIndex = LicensePageSelector.SelectedIndex;
			// The info page at index 0 is reloaded from App.License on every visit, not from the
			// lic passed to the constructor, so it shows whatever App.License holds at that
			// moment.
			if(m_CurrentIndex == 0){
				((page as LicenseInfoPage)).Reload(App.License);
			}
		}
	}
}
