using System;
using System.ComponentModel;
using System.IO;

namespace Dorvoza {
    /// <summary>
    /// One event of an EventRecord as the event list shows it: an Event read from its .xml, with
    /// its Poster and Video taken relative to the .xml's folder.
    /// </summary>
    public class MotionEvent : INotifyPropertyChanged {
        private Event m_Event;
        private bool m_Store;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Image { get { return Path.Combine (Path.GetDirectoryName (Info), m_Event.Poster); } }

        public string Video { get { return Path.Combine (Path.GetDirectoryName (Info), m_Event.Video); } }

        /// <summary>
        /// The event's .xml.
        /// </summary>
        public string Info { get { return m_Event.Path; } }

        public DateTime Occured { get { return m_Event.Timestamp; } }

        public TimeSpan Duration { get { return m_Event.Duration; } }

        public bool CautionValue { get { return m_Event.Caution; } }

        public int MagnitudeValue { get { return m_Event.Magnutude; } }

        public bool Checked {
            get {
                return m_Event.Checked;
            }
            set {
                if (m_Event.Checked == value) { return; }
                m_Event.Checked = value;
                if (m_Store) {
                    try {
                        Serializable.Store (typeof (Event), m_Event);
                    } catch (Exception e) {
                        Logging.Log.Error ("ファイルに書き込めません {0} {1}", Info, e.Message);
                    }
                }
                if (PropertyChanged != null) {
                    PropertyChanged (this, new PropertyChangedEventArgs ("Checked"));
                }
            }
        }

        public MotionEvent (Event ev, bool store) {
            m_Event = ev;
            m_Store = store;
        }
    }
}
