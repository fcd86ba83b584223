/*
 * Shows a modal message window whose text and title are set before it opens, and returns the
 * button the user pressed. Each static helper makes a new instance, fills it through Open and
 * blocks in ShowDialog until a button handler or the window's own close ends it. The handlers and
 * Open share m_Result: a handler writes it just before closing, and Open reads it after ShowDialog
 * returns. Question mode shows Yes and No; the other modes show only OK.
 */
using System.Windows;
using System.Reflection;
using Logging;

namespace Dorvoza
{
    /// <summary>
    /// A modal message with a caption, an icon style and OK or yes/no buttons.
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// What the dialog answers: OK from the single button, YES or NO from the question buttons.
        /// </summary>
        public enum Result { OK, YES, NO }

        /// <summary>
        /// Starts as OK, so an info or error window closed without pressing OK still reports OK;
        /// ShowYesNoQuestion overwrites it first.
        /// </summary>
        private Result m_Result = Result.OK;

        public MessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A fresh window per call, since a WPF window that has been closed cannot be shown again.
        /// </summary>
        public static void ShowInfo(string caption, string text, string icon)
        {
            new MessageDialog().ShowInfoMessage(caption, text, icon);
        }

        public static void ShowError(string caption, string text, string icon)
        {
            new MessageDialog().ShowErrorMessage(caption, text, icon);
        }

        public static Result ShowQuestion(string caption, string text, string icon)
        {
            return new MessageDialog().ShowYesNoQuestion(caption, text, icon);
        }

        public void ShowInfoMessage(string caption, string text, string icon)
        {
            Open(caption, text, icon, false);
        }

        /// <summary>
        /// Same layout as ShowInfoMessage, with only the OK button; the icon style key passed in is
        /// what tells the two kinds apart.
        /// </summary>
        public void ShowErrorMessage(string caption, string text, string icon)
        {
            Open(caption, text, icon, false);
        }

        /// <summary>
        /// Answers NO when the window is closed without a choice.
        /// </summary>
        public Result ShowYesNoQuestion(string caption, string text, string icon)
        {
            // Only the button handlers change m_Result, so this value survives when the window is
            // closed from its title bar.
            m_Result = Result.NO;
            return Open(caption, text, icon, true);
        }

        private Result Open(string caption, string text, string icon, bool question)
        {
            // For example, caption "Error" in a program whose entry assembly is named "App" gives
            // the title "Error - App".
            this.Title = string.Format("{0} - {1}", caption, Assembly.GetEntryAssembly().GetName().Name);
            Caption.Text = caption;
            Message.Text = text;
            // A missing style key leaves the icon empty instead of throwing.
            SymbolIcon.SetResourceReference(StyleProperty, icon);
            // Question mode shows Yes and No and hides OK, and the other mode does the reverse, so
            // exactly one button set is ever visible.
            OkButton.Visibility = question ? Visibility.Collapsed : Visibility.Visible;
            YesButton.Visibility = question ? Visibility.Visible : Visibility.Collapsed;
            NoButton.Visibility = question ? Visibility.Visible : Visibility.Collapsed;
            // Makes Enter choose Yes in a question; in the OK mode this is false.
            YesButton.IsDefault = question;
            Log.Debug("...message open: {0}", caption);
            // Blocks until Close is called by a handler or the user closes the window.
            this.ShowDialog();
            Log.Debug("...message closed: {0}", m_Result);
            return m_Result;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            m_Result = Result.OK;
            this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            m_Result = Result.YES;
            this.Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            m_Result = Result.NO;
            this.Close();
        }
    }
}
