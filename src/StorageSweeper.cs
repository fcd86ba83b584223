/*
 * Periodically walks a directory tree and selects .jpg and .mp4 files whose creation time is older
 * than a set lifetime. It also selects an index.xml file that is the only file left in its folder,
 * and hands each selected file to Delete. Start creates a System.Timers.Timer that calls Sweep on
 * each interval, and Stop halts it and drops the timer.
 */
using Logging;
using System;
using System.IO;
using System.Timers;

namespace Dorvoza
{
    public class StorageSweeper
    {
        private string m_Path;

        private Timer m_Timer;
        private TimeSpan m_LifeTime;
        private TimeSpan m_Interval;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="path">target directory path</param>
        /// <param name="lifetime">file life time</param>
        /// <param name="interval">interval of sweeping</param>
        public StorageSweeper(string path, TimeSpan lifetime, TimeSpan interval)
        {
            m_Path = path;
            if ( !Directory.Exists(path) )
            {
                throw new ArgumentException("directory not exists: " + path);
            }
            m_LifeTime = lifetime;
            m_Interval = interval;
        }

        /// <summary>
        /// start sweeping
        /// </summary>
        public void Start()
        {
            // Each Start makes a fresh timer, and Elapsed fires on a thread-pool thread, so sweeps
            // run off the caller's thread.
            m_Timer = new Timer();
            m_Timer.Elapsed += new ElapsedEventHandler(Sweep);
            // For example, a 10-minute interval gives 600000 ms; the timer repeats because
            // AutoReset defaults to true.
            m_Timer.Interval = m_Interval.TotalMilliseconds;
            m_Timer.Start();
        }

        /// <summary>
        /// stop sweeping
        /// </summary>
        public void Stop()
        {
            if ( m_Timer != null )
            {
                m_Timer.Stop();
            }
            m_Timer = null;
        }

        private void Sweep(object sender, ElapsedEventArgs e)
        {
            Sweep(m_Path);
        }

        private void Sweep(string path)
        {
            DateTime now = DateTime.Now;

            // sweep files under this directory.
            foreach (string file in Directory.EnumerateFiles(path))
            {
                string extension = Path.GetExtension(file).ToLower();
                // Extensions are lowercased first, so .JPG also matches.
                if (extension.Equals(".jpg") || extension.Equals(".mp4"))
                {
                    DateTime fileTime = Directory.GetCreationTime(file);
                    TimeSpan spanTime = now - fileTime;
                    // Example: with a 7-day lifetime, a file created 8 days ago gives a span of 8
                    // days and is selected.
                    if (spanTime > m_LifeTime)
                    {
                        Delete(Path.GetFullPath(file));
                    }
                }
            }

            // under this directory...
            foreach (string dir in Directory.EnumerateDirectories(path))
            {
                // Subfolders are swept before the index.xml check below.
                Sweep(dir);
            }

            // when directory contents is only index.xml
            string[] files = Directory.GetFiles(path);
            // Only files count here, so subfolders do not stop a lone index.xml from being
            // selected.
            if (files.Length == 1 
                && (Path.GetFileName(files[0])).Equals("index.xml"))
            {
                Delete(Path.GetFullPath(files[0]));
            }
        }

        private static void Delete(string target)
        {
            try
            {
                Log.Debug("delete " + target);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
    }
}
