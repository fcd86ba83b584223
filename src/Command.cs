using System;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Xml.Serialization;


namespace Dorvoza {
    /// <summary>
    /// WorkingDirectory is shared: setting it writes to all four commands, and reading it returns
    /// OnEventStart's value.
    /// </summary>
    public class Commands : IFunction { // インスタンス化してシリアライズ可能としている
        private string m_WorkingDirectory;


        public Command OnEventStart { get; set; }

        public Command OnAlarm { get; set; }

        public Command OnEventEnd { get; set; }

        public Command OnNoMotion { get; set; }

        [XmlIgnore ()]
        public string WorkingDirectory {
            get {
                m_WorkingDirectory = OnEventStart.WorkingDirectory;
                return m_WorkingDirectory;
            }
            set {
                m_WorkingDirectory = value;
                OnEventStart.WorkingDirectory = m_WorkingDirectory;
                OnAlarm.WorkingDirectory = m_WorkingDirectory;
                OnEventEnd.WorkingDirectory = m_WorkingDirectory;
                OnNoMotion.WorkingDirectory = m_WorkingDirectory;
            }
        }


        public Commands () {
            OnEventStart = new Command ();
            OnAlarm = new Command ();
            OnEventEnd = new Command ();
            OnNoMotion = new Command ();
            WorkingDirectory = ApplicationFolder.WorkingDirectory;
        }


        public bool Restrict (License lic) {
            bool result = false;
            bool availability = Availability.Get (lic, BoolCaps.COMMANDS);
            // Every command is disabled when the licence lacks the feature, and the return value
            // is true only if one of them had been enabled.
            if (!availability) {
                // 有効だったら問答無用でただの監視アプリへ
                if (OnEventStart.IsEnabled || OnAlarm.IsEnabled || OnEventEnd.IsEnabled || OnNoMotion.IsEnabled) {
                    result = true;
                }
                OnEventStart.IsEnabled = false;
                OnAlarm.IsEnabled = false;
                OnEventEnd.IsEnabled = false;
                OnNoMotion.IsEnabled = false;
            }

            if (result) {
                Logging.Log.Debug ("...command function restricted");
            }

            return result;
        }
    }


    /// <summary>
    /// イベントハンドラで使う EventArgs
    /// CommandExecArgs は Result と Message のみ
    /// </summary>
    public class CommandExecArgs : EventArgs {
        private int m_Result;
        private string m_Message;

        public CommandExecArgs (int result, string message) {
            m_Result = result;
            m_Message = message;
        }

        public int Result {
            get {
                return m_Result;
            }
        }

        public string Message {
            get {
                return m_Message;
            }
        }
    }


    /// <summary>
    /// ユーザー定義イベントアクションを実装する Command クラス
    /// </summary>
    public class Command {
        [XmlIgnore ()]
        private Process m_Proc;


        [XmlAttribute ("IsEnabled")]
        public bool IsEnabled { get; set; }

        public string Text { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Not persisted; callers fill it per execution, and the keys are upper-cased when they are
        /// passed to the process.
        /// </summary>
        [XmlIgnore ()]
        public StringDictionary EnvilonmentVariables { get; set; }


        public event CommandExecHandler ErrorOccured;

        public event CommandExecHandler Exited;


        public Command () {
            IsEnabled = false;
            Text = "";
            WorkingDirectory = ApplicationFolder.WorkingDirectory;
            EnvilonmentVariables = new StringDictionary ();
        }


        public void ClearEvents () {
            Exited = null;
            ErrorOccured = null;
        }


        /// <summary>
        /// Returns true when there is nothing to run (disabled or empty text), so true does not
        /// mean a process was started.
        /// </summary>
        public bool Execute () {
            if (!IsEnabled) {
                return true;
            }

            // テキストを分割
            string exepath = "";
            string args = "";
            string text = Text.Trim ();
            if (text.Length == 0) {
                return true;
            }

            // A leading quote means the path runs up to the closing quote, with the quotes kept in
            // exepath; the arguments start one character after it, skipping the separator.
            if (text.Substring (0, 1).Equals ("\"")) {
                int end = text.IndexOf ("\"", 1) + 1;
                exepath = text.Substring (0, end);
                if (end < text.Length) {
                    args = text.Substring (end + 1);
                }
            } else {
                // Without quotes the first space splits the path from the arguments, so an
                // unquoted path containing spaces is split wrongly.
                int space = text.IndexOf (" ");
                if (space > 0) {
                    exepath = text.Substring (0, space);
                    if (space < text.Length) {
                        args = text.Substring (space + 1);
                    }
                } else {
                    exepath = text;
                }
            }

            Logging.Log.Debug ("execute...");
            Logging.Log.Debug ("...exe: {0}", exepath);
            Logging.Log.Debug ("...args: {0}", args);

            // インスタンス作成
            m_Proc = new Process ();

            // ProcessStartInfo 設定
            m_Proc.StartInfo.FileName = exepath;
            m_Proc.StartInfo.Arguments = args;
            m_Proc.StartInfo.CreateNoWindow = true;
            m_Proc.StartInfo.UseShellExecute = false; // IFEO を気にする場合は true
            m_Proc.StartInfo.ErrorDialog = false;
            m_Proc.StartInfo.WorkingDirectory = WorkingDirectory;
            m_Proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

            Logging.Log.Debug ("environment variables...");

            foreach (string env in EnvilonmentVariables.Keys) {
                Logging.Log.Debug ("...{0}: {1}", env.ToUpper (), EnvilonmentVariables[env]);
                // Add throws if two keys differ only in case, because both map to the same
                // upper-cased name.
                m_Proc.StartInfo.EnvironmentVariables.Add (env.ToUpper (), EnvilonmentVariables[env]);
            }

            // Exited is raised only when EnableRaisingEvents is set; it arrives on a thread-pool
            // thread.
            m_Proc.Exited += new EventHandler (ProcessExited);
            m_Proc.EnableRaisingEvents = true;

            try {
                return m_Proc.Start ();
            } catch (Exception e) {
                string msg = e.Message;
                Logging.Log.Error ("failed to execute: {0}", msg);
                CommandExecArgs args2 = new CommandExecArgs (-1, msg);
                // The handler is copied to a local first so that a concurrent ClearEvents cannot
                // null it between the check and the call.
                CommandExecHandler errorHandler = ErrorOccured;
                if (errorHandler != null) {
                    errorHandler (this, args2);
                }
                return false;
            }
        }


        private void ProcessExited (object sender, EventArgs e) {
            // m_Proc is replaced on every Execute, so the exit code is read from the process that
            // raised the event, which is then released.
            Process proc = (Process)sender;
            string message = string.Format ("exit code {0}", proc.ExitCode);
            Logging.Log.Debug ("{0}", message);
            CommandExecArgs args = new CommandExecArgs (proc.ExitCode, message);
            proc.Dispose ();
            CommandExecHandler exitedHandler = Exited;
            if (exitedHandler != null) {
                exitedHandler (this, args);
            }
        }
    }
}
