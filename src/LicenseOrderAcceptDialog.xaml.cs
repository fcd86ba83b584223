/*
 * Shows a borderless, maximized, topmost window with a bound Message text, and keeps a bitmap
 * snapshot of its message panel for printing. The constructor makes the window its own DataContext
 * so that XAML bindings resolve against Message. Window_Loaded captures the snapshot once, and
 * Print_Click sends that snapshot to the printer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop; 
using System.Threading;                     //thread用で必要
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using Logging;

namespace Dorvoza
{
    /// <summary>
    /// Interaction logic for LicenseOrderAcceptDialog.xaml
    /// </summary>
    public partial class LicenseOrderAcceptDialog : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string m_Message;
        public string Message {
            get { return m_Message; }
            // Raising PropertyChanged lets bindings refresh when Message is set after
            // construction.
            set { m_Message = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Message")); }
        }
        public System.Drawing.Bitmap HardCopy {
            get;
            set;
        }

        public LicenseOrderAcceptDialog() {
            InitializeComponent();
            this.Title = string.Format("Msako有償版購入お申込み受付票 - {0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;

            // The snapshot is taken only once, at load, so a later Message change does not appear
            // in the printed page.
            HardCopy = (Bitmap)PrintUtil.GetUIImage(this.MessagePanel, 1.0, 100).Clone();
        }

        private void Print_Click(object sender, RoutedEventArgs e) {
            Log.Debug("open");
            // HardCopy stays null until Window_Loaded has run.
            PrintUtil.PrintBitmap(HardCopy);
            Log.Debug("close");
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
