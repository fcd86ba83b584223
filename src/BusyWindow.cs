/*
 * Full-screen, borderless, always-on-top window whose symbol uses the named Style resource,
 * "IconBusy" by default; FindResource throws if the key cannot be found.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;

namespace Dorvoza
{
    /// <summary>
    /// BusyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BusyWindow : Window
    {
        public BusyWindow(string icon = "IconBusy")
        {
            InitializeComponent();

            this.WindowStyle = System.Windows.WindowStyle.None;
            this.WindowState = System.Windows.WindowState.Maximized;
            this.Topmost = true;
            SymbolIcon.Style = this.FindResource(icon) as Style;
        }

    }
}
