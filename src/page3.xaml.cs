/*
 * Binds a camera's mail and LINE notification settings to this page and sends test notifications
 * through a native library. Enter copies Configuration.Mail and Configuration.Line into the
 * controls, and Leave writes the combo box and check box choices back, while password and token
 * edits go straight into the configuration as they change. The test buttons call Leave first so
 * the send sees the current form. They then run the native send on a worker thread under the
 * camera's lock, passing the snapshot's pixels when the license allows attaching images.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Threading.Tasks;

namespace Dorvoza
{
    /// <summary>
    /// Page3.xaml の相互作用ロジック
    /// </summary>
    public partial class Page3 : Page, IConfigPage
    {
        /// <summary>
        /// Native mail sender. Every string is marshalled as LPTStr, and rgb_data points to
        /// width×height 32-bit pixels or is IntPtr.Zero with zero sizes when no image is attached.
        /// </summary>
        [DllImport("Lorbetia5DLL.dll", EntryPoint = "SendTestMail")]
        static extern bool SendTestMail([MarshalAs(UnmanagedType.LPTStr)] string logfile, [MarshalAs(UnmanagedType.LPTStr)] string smtp_host, int smtp_port, [MarshalAs(UnmanagedType.LPTStr)] string encryption, [MarshalAs(UnmanagedType.LPTStr)] string user, [MarshalAs(UnmanagedType.LPTStr)] string password, [MarshalAs(UnmanagedType.LPTStr)] string sender, [MarshalAs(UnmanagedType.LPTStr)] string from_addr, [MarshalAs(UnmanagedType.LPTStr)] string to_addr, [MarshalAs(UnmanagedType.LPTStr)] string subject, [MarshalAs(UnmanagedType.LPTStr)] string camera_name, IntPtr rgb_data, int width, int height);

        private Camera m_Camera;
        /// <summary>
        /// True only while Enter fills the combo boxes, so Enchription_SelectionChanged does not
        /// replace the stored SMTP port with a default during loading.
        /// </summary>
        private bool m_Entering = false;

        /// <summary>
        /// Only the camera reference is stored; the ref parameter is never written back, and Enter
        /// runs at once so the controls reflect the configuration from construction on.
        /// </summary>
        public Page3(ref Camera camera)
        {
            InitializeComponent();
            m_Camera = camera;
            Enter();
        }

        public void Enter()
        {
            m_Entering = true;

            // Data bindings on this page resolve against the mail settings object; the remaining
            // controls below are filled by hand.
            DataContext = m_Camera.Configuration.Mail;

            CheckMail.IsChecked = m_Camera.Configuration.Mail.IsEnabled;
            MailPanel.IsEnabled = (bool)CheckMail.IsChecked;
            // Both password controls receive the stored value, then the masked one is shown.
            textPasswd.Text = passwordPasswd.Password = m_Camera.Configuration.Mail.Password;
            SetPasswordVisivility(false);

            MailSendTiming.Items.Clear();
            MailSendTiming.Items.Add("イベントが終了した時");
            MailSendTiming.Items.Add("イベントが開始した時");
            MailSendTiming.Items.Add("警告モードになった時");
            // The fourth choice exists only when the license enables no-motion detection, so index
            // 3 is valid only then.
            if (Availability.Get(Dorvoza.App.License, BoolCaps.NOMOTION_DETECT))
            {
                MailSendTiming.Items.Add("動きまセンサーが検出された時");
            }

            // The mail list order is end, start, alarm, unlike the LINE list below, which begins
            // with event start; these index mappings and those in Leave must match the Add order.
            // A timing matching no branch leaves the selection unchanged.
            if (m_Camera.Configuration.Mail.Timing == EventAction.Timing.OnEventEnd)
            {
                MailSendTiming.SelectedIndex = 0;
            }
            else if (m_Camera.Configuration.Mail.Timing == EventAction.Timing.OnEventStart)
            {
                MailSendTiming.SelectedIndex = 1;
            }
            else if (m_Camera.Configuration.Mail.Timing == EventAction.Timing.OnAlarm)
            {
                MailSendTiming.SelectedIndex = 2;
            }
            else if (m_Camera.Configuration.Mail.Timing == EventAction.Timing.OnNoMotion)
            {
                if (Availability.Get(Dorvoza.App.License, BoolCaps.NOMOTION_DETECT))
                {
                    MailSendTiming.SelectedIndex = 3;
                }
                else
                {
                    // Without the license a stored OnNoMotion timing is shown as index 0, which
                    // Leave then saves as OnEventEnd.
                    MailSendTiming.SelectedIndex = 0;
                }
            }

            //indexとencription_methodを対応から外した！！
            // 暗号化方法のコンボボックス
            Enchription.Items.Clear();
            Enchription.Items.Add("SMTP Over SSL");
            Enchription.Items.Add("Start TLS");
            Enchription.Items.Add("暗号化しない");
            // Setting SelectedIndex raises Enchription_SelectionChanged, but with m_Entering still
            // true the port from the configuration is kept.
            if (m_Camera.Configuration.Mail.Encryption == Mail.EncryptionMethod.SmtpOverSSL)
            {
                Enchription.SelectedIndex = 0;
            }
            else if (m_Camera.Configuration.Mail.Encryption == Mail.EncryptionMethod.StartTLS)
            {
                Enchription.SelectedIndex = 1;
            }
            else if (m_Camera.Configuration.Mail.Encryption == Mail.EncryptionMethod.None)
            {
                Enchription.SelectedIndex = 2;
            }

            //必ずキャプチャ画像を添付する様にする
            m_Camera.Configuration.Mail.AttachImage = Availability.Get(Dorvoza.App.License, BoolCaps.MAIL_ATTACH_IMAGE);


            CheckLine.IsChecked = m_Camera.Configuration.Line.IsEnabled;
            // LINE controls are enabled only under the LINE notification license; the check box
            // state still comes from the configuration even when disabled.
            IconLine.IsEnabled = CheckLine.IsEnabled = Availability.Get(Dorvoza.App.License, BoolCaps.LINE_NOTIFICATION);
            LinePanel.IsEnabled = (bool)CheckLine.IsChecked;
            textLineToken.Text = passwdLineToken.Password = m_Camera.Configuration.Line.Token;
            SetTokenVisivility(false);

            //index対応に変更
            LineSendTiming.Items.Clear();
            LineSendTiming.Items.Add("イベントが開始した時");
            LineSendTiming.Items.Add("イベントが終了した時");
            LineSendTiming.Items.Add("警告モードになった時");
            if (Availability.Get(Dorvoza.App.License, BoolCaps.NOMOTION_DETECT))
            {
                LineSendTiming.Items.Add("動きまセンサーが検出された時");
            }
            // The LINE list order is start, end, alarm, and Leave maps the same indexes back.
            if (m_Camera.Configuration.Line.Timing == EventAction.Timing.OnEventStart)
            {
                LineSendTiming.SelectedIndex = 0;
            }
            else if (m_Camera.Configuration.Line.Timing == EventAction.Timing.OnEventEnd)
            {
                LineSendTiming.SelectedIndex = 1;
            }
            else if (m_Camera.Configuration.Line.Timing == EventAction.Timing.OnAlarm)
            {
                LineSendTiming.SelectedIndex = 2;
            }
            else if (m_Camera.Configuration.Line.Timing == EventAction.Timing.OnNoMotion)
            {
                if (Availability.Get(Dorvoza.App.License, BoolCaps.NOMOTION_DETECT))
                {
                    LineSendTiming.SelectedIndex = 3;
                }
                else
                {
                    // Unlicensed OnNoMotion falls back to index 0, which Leave saves as
                    // OnEventStart for LINE.
                    LineSendTiming.SelectedIndex = 0;
                }
            }

            // Cleared last, so encryption changes the user makes after loading do reset the port.
            m_Entering = false;
        }

        /// <summary>
        /// Copies the form back into the configuration. An index of -1 or one with no branch leaves
        /// timing or encryption as stored, and both AttachImage values come from the license, not
        /// from any control.
        /// </summary>
        public void Leave()
        {
            m_Camera.Configuration.Mail.IsEnabled = (bool)CheckMail.IsChecked;
            if (MailSendTiming.SelectedIndex == 0)
            {
                m_Camera.Configuration.Mail.Timing = EventAction.Timing.OnEventEnd;
            }
            else if (MailSendTiming.SelectedIndex == 1)
            {
                m_Camera.Configuration.Mail.Timing = EventAction.Timing.OnEventStart;
            }
            else if (MailSendTiming.SelectedIndex == 2)
            {
                m_Camera.Configuration.Mail.Timing = EventAction.Timing.OnAlarm;
            }
            else if (MailSendTiming.SelectedIndex == 3)
            {
                m_Camera.Configuration.Mail.Timing = EventAction.Timing.OnNoMotion;
            }
            if (Enchription.SelectedIndex == 0)
            {
                m_Camera.Configuration.Mail.Encryption = Mail.EncryptionMethod.SmtpOverSSL;
            }
            else if (Enchription.SelectedIndex == 1)
            {
                m_Camera.Configuration.Mail.Encryption = Mail.EncryptionMethod.StartTLS;
            }
            else if (Enchription.SelectedIndex == 2)
            {
                m_Camera.Configuration.Mail.Encryption = Mail.EncryptionMethod.None;
            }

            //必ずキャプチャ画像を添付する様にする
            m_Camera.Configuration.Mail.AttachImage = Availability.Get(Dorvoza.App.License, BoolCaps.MAIL_ATTACH_IMAGE);

            m_Camera.Configuration.Line.IsEnabled = (bool)CheckLine.IsChecked;
            if (LineSendTiming.SelectedIndex == 0)
            {
                m_Camera.Configuration.Line.Timing = EventAction.Timing.OnEventStart;
            }
            else if (LineSendTiming.SelectedIndex == 1)
            {
                m_Camera.Configuration.Line.Timing = EventAction.Timing.OnEventEnd;
            }
            else if (LineSendTiming.SelectedIndex == 2)
            {
                m_Camera.Configuration.Line.Timing = EventAction.Timing.OnAlarm;
            }
            else if (LineSendTiming.SelectedIndex == 3)
            {
                m_Camera.Configuration.Line.Timing = EventAction.Timing.OnNoMotion;
            }

            // LINE attachment follows the license flag alone.
            m_Camera.Configuration.Line.AttachImage = Availability.Get(Dorvoza.App.License, BoolCaps.LINE_ATTACH_IMAGE);
        }

        private void ValidateServerPort(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing any non-digit: input "8a" matches and is marked
            // handled, so it never reaches the port box, while "8" passes.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void IconMail_Click(object sender, MouseButtonEventArgs e)
        {
            // The icon toggles the check box, then reuses CheckMail_Click so the panel state and
            // icon color stay consistent.
            CheckMail.IsChecked = !CheckMail.IsChecked;
            CheckMail_Click(sender,e);
        }

        private void CheckMail_Click(object sender, RoutedEventArgs e)
        {
            MailPanel.IsEnabled = (bool)CheckMail.IsChecked;
            // The eye icon color follows the panel's new enabled state through GetVisibleColor.
            PasswordVisibility.Foreground = GetVisibleColor(MailPanel);
        }

        private void Enchription_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the method after loading resets the port to that method's usual default,
            // updating both the configuration and the text box: 465 for SMTP over SSL, 587 for
            // STARTTLS, 25 unencrypted.
            if (!m_Entering && Enchription.SelectedIndex == 0)
            {
                m_Camera.Configuration.Mail.SmtpPort = 465;
                ServerPort.Text = "" + 465;
            }
            else if (!m_Entering && Enchription.SelectedIndex == 1)
            {
                m_Camera.Configuration.Mail.SmtpPort = 587;
                ServerPort.Text = "" + 587;
            }
            else if (!m_Entering && Enchription.SelectedIndex == 2)
            {
                m_Camera.Configuration.Mail.SmtpPort = 25;
                ServerPort.Text = "" + 25;
            }
        }

        private void passwordPasswd_Changed(object sender, RoutedEventArgs e)
        {
            // Either password control writes straight into the configuration, so the value
            // survives switching between the masked and plain views.
            m_Camera.Configuration.Mail.Password = passwordPasswd.Password;
        }

        /// <summary>パスワードのテキストボックスが編集された時呼ばれる。</summary>
        /// <param name="sender">イベント発生源。</param>
        /// <param name="e">イベント引数。</param>
        private void textPasswd_Changed(object sender, TextChangedEventArgs e)
        {
            m_Camera.Configuration.Mail.Password = textPasswd.Text;
        }

        /// <summary>パスワードの表示ボタンが押下された時呼ばれる。</summary>
        /// <param name="sender">イベント発生源。</param>
        /// <param name="e">イベント引数。</param>
        private void PasswordVisibility_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The current visibility is read back from the icon style: IconNoEye means the plain
            // text box is showing.
            bool visible = IsVisibleStyle(PasswordVisibility.Style);
            visible = !visible;
            SetPasswordVisivility(visible);
            // Both controls are refilled from the configuration, so the newly shown one holds the
            // latest value whichever was edited.
            textPasswd.Text = passwordPasswd.Password = m_Camera.Configuration.Mail.Password;
        }

        /// <summary>パスワードの可視状態を設定する。</summary>
        /// <param name="visible">可視状態。</param>
        private void SetPasswordVisivility(bool visible)
        {
            // Hidden rather than Collapsed keeps layout space reserved for the control not shown.
            textPasswd.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            passwordPasswd.Visibility = visible ? Visibility.Hidden : Visibility.Visible;
            PasswordVisibility.Style = GetVisibleIcon(visible);
            PasswordVisibility.Foreground = GetVisibleColor(MailPanel);
            PasswordVisibility.ToolTip = visible ? "非表示" : "表示";
        }

        /// <summary>メールのテスト送信ボタンが押下された時呼ばれる。</summary>
        /// <param name="sender">イベント発生源。</param>
        /// <param name="e">イベント引数。</param>
        private void TestMail_Click(object sender, RoutedEventArgs e)
        {
            // Leave commits the current form so the checks and the send use what is on screen.
            Leave();
            MessageDialog dlg = new MessageDialog();
            // The host, the recipient list, its first comma-separated entry and the port text are
            // mandatory; for example To = " , second" splits to a blank first entry and stops
            // here.
            if (m_Camera.Configuration.Mail.SmtpHost.Length == 0 || m_Camera.Configuration.Mail.To.Length == 0 || m_Camera.Configuration.Mail.To.Split(',')[0].Trim().Length == 0 || ServerPort.Text.Trim().Length == 0)
            {
                dlg.ShowInfoMessage("操作ガイド", Properties.Messages.Default.MSG_MAIL_MANDATORY_ITEMS, "IconInfo");                
                return;
            }

            // 送信元がブランクでも送ってしまっていたのを修正
            if (m_Camera.Configuration.Mail.From.Length == 0)
            {
                // A blank From takes the first recipient, trimmed, and Leave runs again to commit
                // the form once more before sending.
                m_Camera.Configuration.Mail.From = m_Camera.Configuration.Mail.To.Split(',')[0].Trim();
                Leave();
            }

            // The send runs on the thread pool and its bool result is discarded; the message below
            // appears at once and points the user to the log file instead of reporting the
            // outcome.
            Task.Run(() =>
            {
                TestMail();
            });
            dlg.ShowInfoMessage("操作ガイド", string.Format(Properties.Messages.Default.MSG_SEND_TEST_MAIL, Logging.Log.FILE), "IconInfo");
        }

        /// <summary>メールのテスト送信。</summary>
        private bool TestMail()
        {
            Logging.Log.Info("メールのテスト送信...");
            try
            {
                // The camera lock is held across LockBits, the native send and UnlockBits, so
                // other code taking m_Camera.Lock waits until the send finishes.
                lock (m_Camera.Lock)
                {
                    // スナップショット画像を取得してBitmapDataを用意
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, m_Camera.Snapshot.Width, m_Camera.Snapshot.Height);
                    // The pixels are locked as 32 bpp RGB even when no image will be attached; a
                    // missing snapshot throws here and lands in the catch, returning false.
                    System.Drawing.Imaging.BitmapData bmpData = m_Camera.Snapshot.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                    //常に画像を添付する様に変更
                    m_Camera.Configuration.Mail.AttachImage = Availability.Get(Dorvoza.App.License, BoolCaps.MAIL_ATTACH_IMAGE);
                    // When attachment is off, the native call gets IntPtr.Zero and 0×0 instead of
                    // the locked pixels.
                    bool bHasImage = m_Camera.Configuration.Mail.AttachImage;

                    // テスト送信
                    bool success;
                    try
                    {
                        success = SendTestMail(
                            Logging.Log.FILE, 
                            m_Camera.Configuration.Mail.SmtpHost, 
                            m_Camera.Configuration.Mail.SmtpPort, 
                            // 暗号化方法の文字列を渡したいので「.ToString()」を付けた！！
                            m_Camera.Configuration.Mail.Encryption.ToString(),
                            m_Camera.Configuration.Mail.User, 
                            m_Camera.Configuration.Mail.Password, 
                            m_Camera.Configuration.Mail.Sender, 
                            m_Camera.Configuration.Mail.From, 
                            m_Camera.Configuration.Mail.To, 
                            m_Camera.Configuration.Mail.Subject,
                            m_Camera.Name, 
                            bHasImage ? bmpData.Scan0 : IntPtr.Zero, 
                            bHasImage ? m_Camera.Snapshot.Width : 0, 
                            bHasImage ? m_Camera.Snapshot.Height : 0);
                    }
                    finally
                    {
                        // The bitmap is unlocked even when the native call throws.
                        m_Camera.Snapshot.UnlockBits(bmpData);
                    }

                    return success;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the native call after finally has unlocked the
                // bitmap, is only logged, and the method returns false.
                Logging.Log.Error("SendTestMail failed {0}", e.Message);
            }
            return false;
        }

        private void IconLine_Click(object sender, MouseButtonEventArgs e)
        {
            // Same toggle pattern as IconMail_Click, applied to the LINE panel.
            CheckLine.IsChecked = !CheckLine.IsChecked;
            CheckLine_Click(sender, e);
        }

        private void CheckLine_Click(object sender, RoutedEventArgs e)
        {
            LinePanel.IsEnabled = (bool)CheckLine.IsChecked;
            TokenVisibility.Foreground = GetVisibleColor(LinePanel);
        }

        private void textLineToken_Changed(object sender, TextChangedEventArgs e)
        {
            // Both token controls write straight into the configuration, as with the mail
            // password.
            m_Camera.Configuration.Line.Token = textLineToken.Text;
        }

        private void passwdLineToken_Changed(object sender, RoutedEventArgs e)
        {
            m_Camera.Configuration.Line.Token = passwdLineToken.Password;
        }

        private void PastToken_Click(object sender, RoutedEventArgs e)
        {
            // Empty clipboard text does nothing; an existing token is replaced only after the user
            // answers YES, while an empty token is filled without asking.
            string text = Clipboard.GetText();
            if (text.Length > 0)
            {
                bool past = false;
                if (m_Camera.Configuration.Line.Token.Length > 0)
                {
                    MessageDialog msg = new MessageDialog();
                    MessageDialog.Result result = msg.ShowYesNoQuestion("操作ガイド", string.Format(Properties.Messages.Default.MSG_ASK_CHANGE_LINE_TOKEN, text), "IconQuestion");
                    if (result == MessageDialog.Result.YES)
                    {
                        past = true;
                    }
                }
                else
                {
                    past = true;
                }
                if (past)
                {
                    // Setting both controls also fires their change handlers, which write the same
                    // text to the configuration again.
                    m_Camera.Configuration.Line.Token = textLineToken.Text = passwdLineToken.Password = text;
                }
            }
        }

        private void TokenVisibility_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as for the password: the icon style gives the current state and both
            // controls are refilled from the stored token.
            bool visible = IsVisibleStyle(TokenVisibility.Style);
            visible = !visible;
            SetTokenVisivility(visible);
            passwdLineToken.Password = textLineToken.Text = m_Camera.Configuration.Line.Token;
        }

        private void SetTokenVisivility(bool visible)
        {
            textLineToken.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            passwdLineToken.Visibility = visible ? Visibility.Hidden : Visibility.Visible;
            TokenVisibility.Style = GetVisibleIcon(visible);
            TokenVisibility.Foreground = GetVisibleColor(LinePanel);
            TokenVisibility.ToolTip = visible ? "非表示" : "表示";
        }

        private void TestLine_Click(object sender, RoutedEventArgs e)
        {
            Leave();
            MessageDialog msg = new MessageDialog();
            // Only the token is mandatory for a LINE test.
            if (m_Camera.Configuration.Line.Token.Length == 0)
            {
                msg.ShowInfoMessage("操作ガイド", Properties.Messages.Default.MSG_LINE_MANDATORY_ITEMS, "IconInfo");
                return;
            }

            // As with mail, the result is not awaited; the message only points to the log file.
            Task.Run(() =>
            {
                TestLine();
            });
            msg.ShowInfoMessage("操作ガイド", string.Format(Properties.Messages.Default.MSG_SEND_TEST_LINE, Logging.Log.FILE), "IconInfo");
        }

        /// <summary>
        /// A disabled panel gets DarkControlColor for its eye icon, an enabled one TextColor.
        /// </summary>
        private System.Windows.Media.Brush GetVisibleColor(Panel panel)
        {
            if (!panel.IsEnabled)
            {
                return FindResource("DarkControlColor") as System.Windows.Media.Brush;
            }
            else
            {
                return FindResource("TextColor") as System.Windows.Media.Brush;
            }
        }

        /// <summary>
        /// The icon shows the action available: IconEye while the secret is masked, IconNoEye while
        /// it is plain text.
        /// </summary>
        private Style GetVisibleIcon(bool visible)
        {
            if (!visible)
            {
                return FindResource("IconEye") as Style;
            }
            else
            {
                return FindResource("IconNoEye") as Style;
            }
        }

        private bool IsVisibleStyle(Style style)
        {
            // Compares by reference against the shared resource, so a style set by GetVisibleIcon
            // is recognized and any other style counts as masked.
            return style == FindResource("IconNoEye") as Style;
        }

        /// <summary>
        /// Native LINE sender; its image arguments follow the same zero-pointer, zero-size
        /// convention as SendTestMail.
        /// </summary>
        [DllImport("Lorbetia5DLL.dll", EntryPoint = "SendTestLine")]
        static extern bool SendTestLine([MarshalAs(UnmanagedType.LPTStr)] string logfile, [MarshalAs(UnmanagedType.LPTStr)] string token, [MarshalAs(UnmanagedType.LPTStr)] string camera_name, IntPtr rgb_data, int width, int height);

        private bool TestLine()
        {
            Logging.Log.Info("LINEのテスト送信...");
            try
            {
                // Mirrors TestMail: camera lock, pixel lock, native send, unlock in finally, and
                // false on any exception.
                lock (m_Camera.Lock)
                {
                    // スナップショット画像を取得してBitmapDataを用意
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, m_Camera.Snapshot.Width, m_Camera.Snapshot.Height);
                    System.Drawing.Imaging.BitmapData bmpData = m_Camera.Snapshot.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                    //常に画像を添付するように変更
                    m_Camera.Configuration.Line.AttachImage = Availability.Get(Dorvoza.App.License, BoolCaps.LINE_ATTACH_IMAGE);
                    bool bHasImage = m_Camera.Configuration.Line.AttachImage;

                    // テスト送信
                    bool success;
                    try
                    {
                        success = SendTestLine(Logging.Log.FILE, m_Camera.Configuration.Line.Token, 
                            m_Camera.Name, bHasImage ? bmpData.Scan0 : IntPtr.Zero, bHasImage ? m_Camera.Snapshot.Width : 0, bHasImage ? m_Camera.Snapshot.Height : 0);
                    }
                    finally
                    {
                        // The bitmap is unlocked even when the native call throws.
                        m_Camera.Snapshot.UnlockBits(bmpData);
                    }
                    return success;
                }
            }
            catch (Exception e)
            {
                Logging.Log.Error("SendTestLine failed {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// パスワードからコピペを禁止。入力禁止。
        /// </summary>
        private void passwdHandler(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
