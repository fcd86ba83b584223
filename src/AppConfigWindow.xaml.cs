/*
 * Shows a borderless, maximized, topmost configuration window that hosts four pages in a frame,
 * switched by a selector list. The constructor passes the shared AppConfig to the three settings
 * pages and shows the first page. Each selection change calls Leave on the outgoing page and Enter
 * on the incoming one, then navigates. Closing calls Leave on every page and asks the main window
 * to close its balloon.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Reflection;

namespace Dorvoza
{
  /// <summary>
  /// AppConfigWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class AppConfigWindow : Window
  {
    private AppConfig m_AppConfig;
    /// <summary>
    /// -1 means no page has been shown yet, so SelectedPage returns null; the constructor sets it
    /// to 0.
    /// </summary>
    private int m_CurrentIndex = -1;
    private List<Page> m_Pages = new List<Page>();

    public Page SelectedPage
    {
      get
      {
        if (m_CurrentIndex == -1) 
          return null;
        return m_Pages[m_CurrentIndex];
      }
    }

    public AppConfigWindow(ref AppConfig cfg)
    {
      InitializeComponent();
      this.WindowStyle = WindowStyle.None;
      this.WindowState = WindowState.Maximized;
      this.Topmost = true;
      this.Title = String.Format("アプリの構成 - {0}", Assembly.GetEntryAssembly().GetName().Name);

      m_AppConfig = cfg;
      m_Pages.Add(new AppStartStopPage(ref m_AppConfig));
      m_Pages.Add(new AppNotificationPage(ref m_AppConfig));
      m_Pages.Add(new AppFolderPage(ref m_AppConfig));
      m_Pages.Add(new AppVersionPage());
      // If this raises SelectionChanged, m_CurrentIndex is still -1, so the handler skips Leave
      // for the first page.
      AppConfigPageSelector.SelectedIndex = 0;
      Page nextPage = m_Pages[AppConfigPageSelector.SelectedIndex];
      AppConfigFrame.Navigate(nextPage);
      m_CurrentIndex = AppConfigPageSelector.SelectedIndex;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Logging.Log.Info("アプリの構成画面を表示しました");
      Mouse.OverrideCursor = null;
    }

    public void EnterPages()
    {
      // Every page, including the version page, is treated as an IConfigPage here.
      foreach (Page p in m_Pages)
        (p as IConfigPage).Enter();
    }

    public void LeavePages()
    {
      foreach (Page p in m_Pages)
        (p as IConfigPage).Leave();
    }

    private void Button_MouseDown(object sender, MouseButtonEventArgs e)
    {
      IconButtonEffect.Shine(sender as TextBlock, 200);
    }

    private void Close_Click(object sender, MouseButtonEventArgs e)
    {
      // Leave runs on all pages, not only the visible one, before the window closes.
      LeavePages();
      CloseBalloon();
      this.Close();   // 窓を閉じる！
    }
    
    private void Window_Closed(object sender, EventArgs e)
    {
      Logging.Log.Info("アプリの構成画面を閉じました");
    }

    /// <summary>
    /// 左のページセレクターでページを切り替えたときの処理。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AppConfigPageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The first selection has no previous page to leave.
      if (m_CurrentIndex >= 0)  // 初回のときはずらない
        (m_Pages[m_CurrentIndex] as IConfigPage).Leave();

      Page nextPage = m_Pages[AppConfigPageSelector.SelectedIndex];
      Logging.Log.Debug("navigate {0}", nextPage.Title);
      SubTitle.Text = nextPage.Title;

      (nextPage as IConfigPage).Enter();
      AppConfigFrame.Navigate(nextPage);

      // Set last, so the next selection change calls Leave on the page shown now.
      m_CurrentIndex = AppConfigPageSelector.SelectedIndex;

      CloseBalloon();
    }

    private void CloseBalloon()
    {
      try
      {
        // BeginInvoke only queues the call, so the catch sees failures in queuing but not
        // exceptions thrown later by CloseBalloon itself.
        this.Dispatcher.BeginInvoke(new Action(() => { App.MainWindow.CloseBalloon(); }));
      }
      catch (Exception ex)
      {
        Logging.Log.Error("closing balloon failed: {0}", ex.ToString());
      }
    }
  }
}
