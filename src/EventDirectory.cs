/*
 * Loads every XML file found under a directory tree, including subfolders, as an Event, logs and
 * skips any file that fails to load, and sorts the list with EventComparer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dorvoza {
	class EventDirectory {
		public List<Event> EventList = new List<Event>();

		public EventDirectory(string path) {
			LoadEvents(path);
			EventComparer c = new EventComparer(true);
			EventList.Sort(c);
		}

		void LoadEvents(string base_dir) {
			IEnumerable<string> list = Directory.EnumerateFiles(base_dir, "*.xml", SearchOption.AllDirectories);
			foreach (string f in list) {
				try {
					// The result is cast with as, so EventList may receive a null entry if the
					// file loads as some other type.
					Event ev = Serializable.Load(f, typeof(Event)) as Event;
					EventList.Add(ev);
				} catch (Exception e) {
					Logging.Log.Error("ファイルが読み込めません {0} {1}", f, e.Message);
				}
			}
		}
	}
}
