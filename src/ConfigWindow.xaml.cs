using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvoza
{
  /// <summary>
  /// The camera settings window: a page selector and the pages Page1 to Page8.
  /// </summary>
  public partial class ConfigWindow : Window
  {
    private Camera m_Camera;
    /// <summary>
    /// Stays -1 until the first page is shown.
    /// </summary>
    private int m_CurrentIndex = -1;
    private List<Page> m_Pages = new List<Page>();

    public ConfigWindow(Camera camera)
    {
      InitializeComponent();
      this.WindowStyle = WindowStyle.None;
      this.WindowState = WindowState.Maximized;
      this.Topmost = true;
      this.Title = String.Format("カメラの構成 - {0}", camera.Name);

      m_Camera = camera;
      // The scheduler leaves the camera alone while its settings are open.
      m_Camera.IsConfiguring = true;
      // Page order must match the ListViewItem order in the selector.
      m_Pages.Add(new Page1(ref m_Camera, this));
      m_Pages.Add(new Page2(ref m_Camera));
      m_Pages.Add(new Page3(ref m_Camera));
      m_Pages.Add(new Page4(ref m_Camera));
      m_Pages.Add(new Page5(ref m_Camera));
      m_Pages.Add(new Page6(ref m_Camera));
      m_Pages.Add(new Page7(ref m_Camera));
      m_Pages.Add(new Page8(ref m_Camera));
      ConfigPageSelector.SelectedIndex = 0;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Logging.Log.Info("カメラの構成画面を表示しました - {0}", m_Camera.Name);
      Mouse.OverrideCursor = null;
    }

    public void EnterPages()
    {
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
      this.Close();
    }

    /// <summary>
    /// Every way of closing stores the pages into the camera.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      LeavePages();
      m_Camera.IsConfiguring = false;
      Logging.Log.Info("カメラの構成画面を閉じました - {0}", m_Camera.Name);
    }

    /// <summary>
    /// 左のページセレクターでページを切り替えたときの処理。
    /// </summary>
    private void ConfigPageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (m_CurrentIndex >= 0)
        (m_Pages[m_CurrentIndex] as IConfigPage).Leave();

      Page nextPage = m_Pages[ConfigPageSelector.SelectedIndex];
      SubTitle.Text = (ConfigPageSelector.SelectedItem as ListViewItem).Content as string;
      Logging.Log.Debug("navigate {0}", SubTitle.Text);

      (nextPage as IConfigPage).Enter();
      ConfigFrame.Navigate(nextPage);

      m_CurrentIndex = ConfigPageSelector.SelectedIndex;
    }
  }
}
