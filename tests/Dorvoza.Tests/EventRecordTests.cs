/*
 * Writes Event XML files with Serializable.StoreAs into a temp folder, one of them in a subfolder,
 * and checks how EventRecord reads them. Events come newest first, capped to a count, with media
 * paths resolved beside their XML file. Checked is stored only when the record is opened with its
 * third argument true. Each test gets its own folder, made by the constructor and deleted in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Dorvoza.Tests
{
    public class EventRecordTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "evrec-" + Guid.NewGuid().ToString("N"));
        private readonly DateTime m_Base = new DateTime(2024, 5, 1, 12, 0, 0);

        public EventRecordTests() { Directory.CreateDirectory(Path.Combine(m_Dir, "sub")); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        /// <summary>
        /// The minutes value drives every field. For example, "c" with 3 gives a timestamp 3
        /// minutes after m_Base, a 3-second duration, Caution true (odd) and magnitude 30.
        /// </summary>
        private string Write(string name, int minutes)
        {
            var file = Path.GetFileName(name);
            // Poster and Video hold bare file names; the assertions below expect EventRecord to
            // resolve them against the XML file's own folder.
            var ev = new Event { Poster = file + ".jpg", Video = file + ".mp4", Timestamp = m_Base.AddMinutes(minutes),
                Duration = TimeSpan.FromSeconds(minutes), Caution = minutes % 2 == 1, Magnutude = minutes * 10 };
            var path = Path.Combine(m_Dir, name + ".xml");
            Serializable.StoreAs(path, typeof(Event), ev);
            return path;
        }

        [Fact]
        public void ReadsNewestFirstCappedAndStoresChecked()
        {
            Write("a", 1);
            Write(Path.Combine("sub", "c"), 3);
            Write("b", 2);
            // This XML is not an Event and is not counted: the record with a cap of 5 still lists
            // only three events.
            File.WriteAllText(Path.Combine(m_Dir, "index.xml"), "<Index />");

            // A cap of 2 keeps the two newest events, 3 and 2, and the event in the subfolder is
            // included.
            var record = new EventRecord(m_Dir, 2, true);
            Assert.Equal(new[] { 3, 2 }, record.MotionEvents.Select(e => (int)(e.Occured - m_Base).TotalMinutes));
            var c = record.MotionEvents[0];
            Assert.Equal(Path.Combine(m_Dir, "sub", "c.jpg"), c.Image);
            Assert.Equal(Path.Combine(m_Dir, "sub", "c.mp4"), c.Video);
            Assert.Equal(Path.Combine(m_Dir, "sub", "c.xml"), c.Info);
            Assert.Equal(TimeSpan.FromSeconds(3), c.Duration);
            Assert.True(c.CautionValue);
            Assert.Equal(30, c.MagnitudeValue);

            string changed = null;
            c.PropertyChanged += (s, e) => changed = e.PropertyName;
            c.Checked = true;
            Assert.Equal("Checked", changed);
            // A fresh record still sees Checked true, so setting it was written back because the
            // record was opened with true.
            Assert.True(new EventRecord(m_Dir, 2, false).MotionEvents[0].Checked);

            var readOnly = new EventRecord(m_Dir, 5, false);
            Assert.Equal(3, readOnly.MotionEvents.Count);
            readOnly.MotionEvents[2].Checked = true;
            // Opened with false, a change to Checked is not kept.
            Assert.False(new EventRecord(m_Dir, 5, false).MotionEvents[2].Checked);
        }

        [Fact]
        public void UpdatePicksUpNewAndGoneEventsKeepingTheRest()
        {
            Write("a", 1);
            var b = Write("b", 2);
            var record = new EventRecord(m_Dir, 2, false);
            var kept = record.MotionEvents[0];
            kept.Checked = true;
            // Nothing changed on disk, so Update returns false; setting Checked alone does not
            // count as a change.
            Assert.False(record.Update(2));

            Write("c", 3);
            Assert.True(record.Update(2));
            Assert.Equal(new[] { "c", "b" }, record.MotionEvents.Select(e => Path.GetFileNameWithoutExtension(e.Info)));
            // Update keeps existing entries as the same objects and only adds or removes the ones
            // that changed.
            Assert.Same(kept, record.MotionEvents[1]);
            Assert.Equal(1, record.IndexOf(kept));

            File.Delete(b);
            // With b gone, the older a moves back inside the cap of 2, and the removed entry is no
            // longer found (IndexOf returns -1).
            Assert.True(record.Update(2));
            Assert.Equal(new[] { "c", "a" }, record.MotionEvents.Select(e => Path.GetFileNameWithoutExtension(e.Info)));
            Assert.Equal(-1, record.IndexOf(kept));
        }
    }
}
