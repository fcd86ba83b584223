using System;
using System.Xml.Serialization;


namespace Dorvoza {
    /// <summary>
    /// Persisted as XML; fields marked XmlIgnore are runtime-only state and are rebuilt by the
    /// constructor and the LogFolderPath setter.
    /// </summary>
    public class AppConfig : Serializable {
        [XmlIgnore ()]
        private string m_LogFolderPath;

        [XmlIgnore ()]
        private string m_CachedLogFolderPath;

        [XmlIgnore ()]
        private bool m_FirstTimeSetLogFolderPath;

        [XmlIgnore ()]
        private string m_VideoFolderPath;

        public bool RegisterStartup { get; set; }

        public bool MinimizeOnStartup { get; set; }

        public bool SaftyExit { get; set; }

        public bool ShowNotifyBalloonOnStartup { get; set; }

        public bool ShowNotifyBalloonOnEvent { get; set; }

        public bool ShowNotifyBalloonOnLowDisk { get; set; }

        public int LowDiskPercentage { get; set; }

        public bool ShowNotifyBalloonOnAnnounce { get; set; }

        public int AnnounceBalloonInitialDelay { get; set; }

        public int AnnounceBalloonInterval { get; set; }

        public int NotifyBalloonDurationShort { get; set; }

        public int NotifyBalloonDurationLong { get; set; }

        public bool UseDefaultLogFolder { get; set; }

        /// <summary>
        /// With UseDefaultLogFolder on, the getter ignores the stored path, but the setter still
        /// records it so a custom path survives toggling the flag.
        /// </summary>
        public string LogFolderPath {
            get {
                if (UseDefaultLogFolder) {
                    return ApplicationFolder.LogDirectory;
                }
                return m_LogFolderPath;
            }
            set {
                m_LogFolderPath = value;
                // Only the first assignment after construction, normally the one made by XML
                // deserialization, becomes the cached path; later edits leave CachedLogFolderPath
                // pointing at the folder in use at load time.
                if (m_FirstTimeSetLogFolderPath == true) {
                    m_FirstTimeSetLogFolderPath = false;
                    m_CachedLogFolderPath = value;
                }
            }
        }

        /// <summary>
        /// Not persisted, so each run starts from false and has to copy or derive it from
        /// MinimizeOnStartup.
        /// </summary>
        [XmlIgnore ()]
        public bool MinimizeOnStartupActual { get; set; }

        [XmlIgnore ()]
        public string CachedLogFolderPath {
            get { return m_CachedLogFolderPath; }
        }


        public AppConfig () {
            RegisterStartup = false;
            MinimizeOnStartup = false;
            MinimizeOnStartupActual = false;
            SaftyExit = true;

            ShowNotifyBalloonOnStartup = true;
            ShowNotifyBalloonOnEvent = true;
            ShowNotifyBalloonOnLowDisk = true;
            ShowNotifyBalloonOnAnnounce = true;
            LowDiskPercentage = 90;
            NotifyBalloonDurationShort = 10000;
            NotifyBalloonDurationLong = 15000;
            AnnounceBalloonInitialDelay = 23000;
            AnnounceBalloonInterval = 20000;
            UseDefaultLogFolder = true;
            m_LogFolderPath = ApplicationFolder.LogDirectory;
            m_CachedLogFolderPath = ApplicationFolder.LogDirectory;
            m_FirstTimeSetLogFolderPath = true;
        }


        /// <summary>
        /// Turns settings off in place when the licence lacks a feature; it never turns anything
        /// on.
        /// </summary>
        public void Restrict (License lic) {
            if (!Availability.Get (lic, BoolCaps.REGISTER_STARTUP)) {
                Logging.Log.Debug ("restrict REGISTER_STARTUP");
                RegisterStartup = false;
                // レジストリに登録がされているのなら削除を実行 (以後 OFF 扱い)
                if (App.IsRegisterStartup ()) {
                    App.UnRegisterStartup (true);
                }
            }

            if (!Availability.Get (lic, BoolCaps.MINIMIZE_NOTIFY_ICON)) {
                Logging.Log.Debug ("restrict MINIMIZE_NOTIFY_ICON");
                MinimizeOnStartup = false;
                MinimizeOnStartupActual = false;
                ShowNotifyBalloonOnStartup = false;
                ShowNotifyBalloonOnEvent = false;
            }
        }

    }

}
