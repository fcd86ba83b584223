/*
 * Hosts a WinForms FolderBrowserDialog in a WPF window. When loaded, the window turns into a
 * borderless, maximized, topmost owner, shows the folder dialog modally over its handle, keeps the
 * outcome in Result and then closes itself. Dialog can be prepared before the window is shown and
 * read after it closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Interop;

namespace Dorvoza
{
    /// <summary>
    /// OpenFolderDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenFolderDialog : Window
    {
        public System.Windows.Forms.DialogResult Result { get; set; }        

        public System.Windows.Forms.FolderBrowserDialog Dialog
        {
            get
            {
                return m_Dialog;
            }
        }

        private System.Windows.Forms.FolderBrowserDialog m_Dialog = new System.Windows.Forms.FolderBrowserDialog();

        public OpenFolderDialog()
        {
            InitializeComponent();
            Title = string.Format("ダイアログを開く - {0}", Assembly.GetEntryAssembly().GetName().Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowStyle = WindowStyle.None;
            this.WindowState = System.Windows.WindowState.Maximized;
            this.Topmost = true;
            System.Windows.Forms.IWin32Window win = new WindowWrapper((new WindowInteropHelper(this)).Handle);
            Logging.Log.Debug("open");
            // Dialog returns m_Dialog, so this blocks on the same instance until the user
            // dismisses it.
            Result = Dialog.ShowDialog(win);
            Logging.Log.Debug("close " + Result.ToString());
            Close();
        }
    }
}
