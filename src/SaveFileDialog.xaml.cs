/*
 * Shows a Windows Forms save-file dialog from a WPF window so the dialog has an owner. When
 * loaded, the window becomes borderless, maximized and topmost. It then shows the dialog modally,
 * owned by its own handle, stores the outcome in Result and closes itself. Callers read Result and
 * Dialog after it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;


namespace Dorvoza
{
    /// <summary>
    /// SaveFileDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveFileDialog : Window
    {
        public System.Windows.Forms.DialogResult Result { get; set; }
        public System.Windows.Forms.SaveFileDialog Dialog { get { return m_Dialog; } }

        private System.Windows.Forms.SaveFileDialog m_Dialog = new System.Windows.Forms.SaveFileDialog();

        public SaveFileDialog()
        {
            InitializeComponent();

            Title = String.Format("ファイルを保存 - {0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;

            System.Windows.Forms.IWin32Window owner = new WindowWrapper(new WindowInteropHelper(this).Handle);
            Logging.Log.Debug("open");
            Result = m_Dialog.ShowDialog(owner);
            Logging.Log.Debug("close " + Result.ToString());
            Close();
        }
    }
}
