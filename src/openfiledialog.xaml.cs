/*
 * Hosts a WinForms OpenFileDialog in a WPF window. Once loaded, the window becomes a borderless,
 * maximized, topmost owner, shows the dialog modally against its own handle, stores the outcome in
 * Result and closes itself. Dialog can be set up before the window is shown and read after it
 * closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Interop;

namespace Dorvoza
{
    /// <summary>
    /// OpenFileDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenFileDialog : Window
    {
        public System.Windows.Forms.DialogResult Result { get; set; }

        public System.Windows.Forms.OpenFileDialog Dialog
        {
            get
            {
                return m_Dialog;
            }
        }

        private System.Windows.Forms.OpenFileDialog m_Dialog = new System.Windows.Forms.OpenFileDialog();

        public OpenFileDialog()
        {
            InitializeComponent();
            Title = string.Format("ファイルを開く - {0}", Assembly.GetEntryAssembly().GetName().Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowStyle = WindowStyle.None;
            this.WindowState = System.Windows.WindowState.Maximized;
            this.Topmost = true;
            System.Windows.Forms.IWin32Window win = new WindowWrapper((new WindowInteropHelper(this)).Handle);
            Logging.Log.Debug("open");
            // ShowDialog blocks here until the file dialog closes, so Result is set before the
            // Close below.
            Result = m_Dialog.ShowDialog(win);
            Logging.Log.Debug("close " + Result.ToString());
            Close();
        }
    }
}
