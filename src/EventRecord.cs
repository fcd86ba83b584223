using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dorvoza {
    /// <summary>
    /// The events recorded in a video folder, read through EventDirectory, newest first and capped
    /// at the capacity. With store set, a change of Checked is written back to the event's .xml.
    /// </summary>
    public class EventRecord {
        private string m_VideoFolder;
        private bool m_Store;

        public ObservableCollection<MotionEvent> MotionEvents { get; private set; }

        public EventRecord (string videoFolder, int capacity, bool store) {
            m_VideoFolder = videoFolder;
            m_Store = store;
            MotionEvents = new ObservableCollection<MotionEvent> (Load (capacity));
        }

        public int IndexOf (MotionEvent motionEvent) {
            return MotionEvents.IndexOf (motionEvent);
        }

        /// <summary>
        /// Reads the folder again; items still on disk are kept as they are (with their Checked),
        /// gone ones removed and new ones inserted in place. Returns true if the list changed.
        /// </summary>
        public bool Update (int capacity) {
            List<MotionEvent> latest = Load (capacity);
            bool changed = false;
            foreach (MotionEvent item in MotionEvents.ToList ()) {
                if (!latest.Exists (x => x.Info == item.Info)) {
                    MotionEvents.Remove (item);
                    changed = true;
                }
            }
            for (int i = 0; i < latest.Count; i++) {
                if (!MotionEvents.Any (x => x.Info == latest[i].Info)) {
                    MotionEvents.Insert (i, latest[i]);
                    changed = true;
                }
            }
            return changed;
        }

        private List<MotionEvent> Load (int capacity) {
            // EventDirectory sorts oldest first.
            List<Event> events = new EventDirectory (m_VideoFolder).EventList;
            events.Reverse ();
            return events.Take (capacity).Select (ev => new MotionEvent (ev, m_Store)).ToList ();
        }
    }
}
