using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Dorvoza {
    public class Event : Serializable {
        public string Poster { get; set; }

        public string Video { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The value is stored as text. Parse throws on an empty or malformed string, unlike
        /// Highlight, which falls back to zero.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration {
            get {
                return TimeSpan.Parse (Duration_string);
            }
            set {
                // The "hh" part holds hours 0-23 only, so the days of a span of one day or more
                // are lost.
                Duration_string = value.ToString (@"hh\:mm\:ss\.fffffff");
            }
        }

        [System.ComponentModel.Browsable (false)]
        [XmlElement ("Duration")]
        public string Duration_string { get; set; }

        [XmlIgnore]
        public TimeSpan Highlight {
            get {
                try {
                    return TimeSpan.Parse (Highlight_string);
                } catch (Exception e) {
                    Logging.Log.Error ("{0}", e.Message);
                    return new TimeSpan (0);
                }
            }
            set {
                Highlight_string = value.ToString (@"hh\:mm\:ss\.fffffff");
            }
        }

        [System.ComponentModel.Browsable (false)]
        [XmlElement ("Highlight")]
        public string Highlight_string { get; set; }

        public int Magnutude { get; set; }

        public bool Caution { get; set; }

        public bool Checked { get; set; }


        public Event () {
            Poster = "";
            Video = "";
            Timestamp = DateTime.Now;
            Duration = new TimeSpan ();
            Highlight = new TimeSpan ();
            Magnutude = 0;
            Caution = false;
            Checked = false;
        }
    }

    public class EventComparer : IComparer<Event> {
        private bool m_Asc = true;

        public EventComparer (bool asc) {
            m_Asc = asc;
        }

        /// <summary>
        /// Orders events by timestamp ticks only; asc=false reverses the sign, so the newest come
        /// first.
        /// </summary>
        public int Compare (Event x, Event y) {
            long x_tick = x.Timestamp.Ticks;
            long y_tick = y.Timestamp.Ticks;

            int yes = (m_Asc == true) ? 1 : -1;
            int no = -yes;

            if (x_tick == y_tick) { return 0; }
            else if (x_tick > y_tick) { return yes; }
            return no;
        }
    }
}
