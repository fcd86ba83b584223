using System;
using System.Xml.Serialization;
using System.Net;


namespace Dorvoza {
    /// <summary>
    /// IPカメラ設定
    /// </summary>
    public class Configuration {
        [XmlAttribute ("Host")]
        public string HostName { get; set; }

        public double Sensitivity { get; set; }

        public double AlarmLevel { get; set; }

        public double FlashRate { get; set; }

        public int StableCount { get; set; }

        public int EventListCapacity { get; set; }

        public double PlayerSpeed { get; set; }

        public double PlayerZoom { get; set; }

        public double EventGap { get; set; }

        public double PreTrigger { get; set; }

        public int PreTriggerSlot { get; set; }

        public int PreTriggerBufferSize { get; set; }

        public double EventTimeLimit { get; set; }

        public int NoMotionGap { get; set; }

        public int ThumbnailRefresh { get; set; }

        public bool TuningEventEnd { get; set; }

        public bool BeginMonitorOnStartup { get; set; }

        public bool ShowMotionFrame { get; set; }

        public int DimmerTimeout { get; set; }

        public WeeklySchedule WeeklySchedule { get; set; }

        public Record Record { get; set; }

        public Sounds Sounds { get; set; }

        public Mail Mail { get; set; }

        public Line Line { get; set; }

        public SpotDetection SpotDetection { get; set; }

        public Commands Commands { get; set; }

        public string LogFile { get; set; }

        public Experiment Experiment { get; set; }


        public Configuration () : this ("") {
        }


        /// <summary>
        /// dist_name names the record folder and should already be file-system safe.
        /// </summary>
        public Configuration (string dist_name) {
            Sensitivity = 0.85;
            AlarmLevel = 55.0;
            FlashRate = 0.5;
            StableCount = 20;
            EventListCapacity = 100;
            PlayerSpeed = 0.0;
            PlayerZoom = 1.0;
            EventGap = 10.0;
            PreTrigger = 3.0;
            PreTriggerSlot = 0;
            PreTriggerBufferSize = 0;
            EventTimeLimit = 300.0;
            NoMotionGap = 30;
            ThumbnailRefresh = 0;
            TuningEventEnd = false;
            BeginMonitorOnStartup = false;
            ShowMotionFrame = true;
            DimmerTimeout = 12;
            WeeklySchedule = new WeeklySchedule ();
            Record = new Record ();
            Record.DistributionName = dist_name;
            Sounds = new Sounds ();
            Mail = new Mail ();
            Line = new Line ();
            SpotDetection = new SpotDetection ();
            Commands = new Commands ();
            LogFile = "";
            Experiment = new Experiment ();

            HostName = "";
        }


        public void Restrict (License lic) {
            // 動体検知中のサムネイルリフレッシュは restrict
            ThumbnailRefresh = (Availability.Get (lic, BoolCaps.THUMBNAIL_REFRESH)) ? 10 : 0;
            // ON 状態で受け取った場合は OFF で上書き
            if (!Availability.Get (lic, BoolCaps.MONITOR_ON_STARTUP)) {
                BeginMonitorOnStartup = false;
            }
            
            // The results that the sub-restrictions return are discarded here; only their changes
            // to the settings take effect.
            Record.Restrict (lic);
            Mail.Restrict (lic);
            Line.Restrict (lic);
            SpotDetection.Restrict (lic);
            Commands.Restrict (lic);
        }


        public void SetCurrentHostName () {
            try {
                // If name resolution fails the local host name is used, and failing that the
                // literal "unknown".
                IPHostEntry myIP = Dns.GetHostByName (Dns.GetHostName ());
                HostName = myIP.HostName;
            } catch (Exception e) {
                try {
                    HostName = System.Net.Dns.GetHostName ();
                } catch (Exception ex) {
                    HostName = "unknown";
                }
            }
        }
    }
}
