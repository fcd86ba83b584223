/*
 * Sound settings page for a camera, with separate event and alarm cues, each with an on/off check
 * box, volume, repeat and a file picked from a shared list. Enter copies the camera's sound
 * configuration into the controls, and Leave writes the control values back. Preview playback goes
 * through the Windows MCI string interface, using one fixed alias per cue so that a stop or a new
 * play always targets the same open device. Most user actions, and leaving the page, first close
 * the affected alias so that no preview keeps playing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Dorvoza
{
    public partial class Page4 : System.Windows.Controls.Page, IConfigPage
    {
        /// <summary>
        /// Camera whose Configuration.Sounds this page reads in Enter and writes in Leave and
        /// AddSound_Click.
        /// </summary>
        private Camera m_Camera;

        /// <summary>
        /// MCI command entry point; a return value of zero means success, and only the open step in
        /// PlaySound checks it.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mciSendString")]
        private static extern int mciSendString(string command, StringBuilder buffer, int bufferSize, IntPtr hwndCallback);

        /// <summary>
        /// MCI alias names, one per cue, so that event and alarm previews can play and be stopped
        /// on their own.
        /// </summary>
        private string EventAlias = "EventSound";
        private string AlarmAlias = "AlarmSound";
        
        public Page4( ref Camera camera )
        {
            InitializeComponent();
            
            m_Camera = camera;

            // Enter runs here so the controls show the stored settings as soon as the page is
            // built.
            Enter();
        }

        public void Enter()
        {
            EventSound.DataContext = m_Camera.Configuration.Sounds.SoundData;
            AlarmSound.DataContext = m_Camera.Configuration.Sounds.SoundData;

            Sound soundevent = m_Camera.Configuration.Sounds.OnEvent;
            Sound soundalarm = m_Camera.Configuration.Sounds.OnAlarm;

            OnEvent.IsEnabled = soundevent.IsEnabled;
            OnAlarm.IsEnabled = soundalarm.IsEnabled;

            CheckEvent.IsChecked = soundevent.IsEnabled;
            CheckAlarm.IsChecked = soundalarm.IsEnabled;
            SliderEvent.Value = soundevent.Volume;
            SliderAlarm.Value = soundalarm.Volume;
            RepeatEvent.IsChecked = soundevent.Repeat;
            RepeatAlarm.IsChecked = soundalarm.Repeat;
            // Adding sounds is only offered while at least one cue is switched on.
            AddSound.IsEnabled = CheckEvent.IsChecked.Value || CheckAlarm.IsChecked.Value;

            int index = 0;

            // Index 0 is the fallback when no list entry matches the stored Source.
            EventSound.SelectedIndex = index;
            AlarmSound.SelectedIndex = index;

            // Each match overwrites the selection, so if two entries share a Source the later one
            // wins.
            foreach (Sound item in m_Camera.Configuration.Sounds.SoundData)
            {
                if (item.Source.Equals(m_Camera.Configuration.Sounds.OnEvent.Source))
                {
                    EventSound.SelectedIndex = index;
                }
                if (item.Source.Equals(m_Camera.Configuration.Sounds.OnAlarm.Source))
                {
                    AlarmSound.SelectedIndex = index;
                }
                index++;
            }
        }

        public void Leave()
        {
            // Previews are closed first so that nothing keeps sounding after the page is left.
            StopSound(EventAlias);
            StopSound(AlarmAlias);

            m_Camera.Configuration.Sounds.OnEvent.IsEnabled = CheckEvent.IsChecked.Value;
            m_Camera.Configuration.Sounds.OnAlarm.IsEnabled = CheckAlarm.IsChecked.Value;
            m_Camera.Configuration.Sounds.OnEvent.Volume    = (int)SliderEvent.Value;
            m_Camera.Configuration.Sounds.OnAlarm.Volume    = (int)SliderAlarm.Value;
            m_Camera.Configuration.Sounds.OnEvent.Repeat    = RepeatEvent.IsChecked.Value;
            m_Camera.Configuration.Sounds.OnAlarm.Repeat    = RepeatAlarm.IsChecked.Value;

            // A negative index means nothing is selected, and the stored Source is left unchanged.
            if (EventSound.SelectedIndex >= 0)
            {
                m_Camera.Configuration.Sounds.OnEvent.Source = m_Camera.Configuration.Sounds.SoundData[EventSound.SelectedIndex].Source;
            }
            if (AlarmSound.SelectedIndex >= 0)
            {
                m_Camera.Configuration.Sounds.OnAlarm.Source = m_Camera.Configuration.Sounds.SoundData[AlarmSound.SelectedIndex].Source;
            }
        }

        private void OnEvent_Click(object sender, RoutedEventArgs e)
        {
            // The check box drives whether the event settings panel can be edited; unchecking also
            // ends its preview.
            OnEvent.IsEnabled = CheckEvent.IsChecked.Value;

            if (OnEvent.IsEnabled == false) { StopSound(EventAlias); }

            AddSound.IsEnabled = CheckEvent.IsChecked.Value || CheckAlarm.IsChecked.Value;
        }

        private void OnAlarm_Click(object sender, RoutedEventArgs e)
        {
            OnAlarm.IsEnabled = CheckAlarm.IsChecked.Value;

            if (OnAlarm.IsEnabled == false) { StopSound(AlarmAlias); }

            AddSound.IsEnabled = CheckEvent.IsChecked.Value || CheckAlarm.IsChecked.Value;
        }
        
        private void EventPlay_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list SelectedIndex is -1, and there is nothing to play.
            if (EventSound.SelectedIndex < 0) return;
            // List entries hold file names relative to the application sound folder.
            String path = System.IO.Path.Combine(ApplicationFolder.SoundDirectory,m_Camera.Configuration.Sounds.SoundData[EventSound.SelectedIndex].Source);
            PlaySound(path, EventAlias, (int)SliderEvent.Value, RepeatEvent.IsChecked.Value);
        }

        private void EventStop_Click(object sender, RoutedEventArgs e)
        {
            StopSound(EventAlias, true);
        }

        private void AlarmPlay_Click(object sender, RoutedEventArgs e)
        {
            if (AlarmSound.SelectedIndex < 0) return;
            String path = System.IO.Path.Combine(ApplicationFolder.SoundDirectory,m_Camera.Configuration.Sounds.SoundData[AlarmSound.SelectedIndex].Source);
            PlaySound(path, AlarmAlias, (int)SliderAlarm.Value, RepeatAlarm.IsChecked.Value);
        }

        private void AlarmStop_Click(object sender, RoutedEventArgs e)
        {
            StopSound(AlarmAlias, true);
        }

        /// <summary>
        /// Changing the file, or the repeat option below, stops the running preview so that the
        /// next Play uses the new setting.
        /// </summary>
        private void EventSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopSound(EventAlias);
        }

        private void AlarmSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopSound(AlarmAlias);
        }

        private void EventRepeat_Click(object sender, RoutedEventArgs e)
        {
            StopSound(EventAlias);
        }

        private void AlarmRepeat_Click(object sender, RoutedEventArgs e)
        {
            StopSound(AlarmAlias);
        }

        /// <summary>
        /// Opens the file under the given alias, sets its volume and starts it, optionally looping.
        /// </summary>
        private static void PlaySound(string path, string alias, int volume, bool repeat)
        {
            // The log shows volume divided by ten as a percentage, so a volume of 750 is logged as
            // 75%.
            Logging.Log.Debug("play sound {0} as {1} volume {2}% repeat {3}",Path.GetFileName(path),alias,(int)(volume/10.0),repeat);

            // Closing any earlier preview on this alias frees the name before it is opened again.
            StopSound(alias);

            string cmd;

            // The path is quoted so spaces in it are kept; .mp3 files get the "type mpegvideo"
            // device, and for other files the device type is left for MCI to choose.
            cmd = string.Format("open \"{0}\" {1} alias {2}", path,  System.IO.Path.GetExtension(path).ToLower().Equals(".mp3")?"type mpegvideo":"", alias);
            // If the open fails, setaudio and play are skipped.
            if (0!=mciSendString(cmd, null, 0, IntPtr.Zero))
            {
                return;
            }

            cmd = String.Format("setaudio {0} volume to {1}", alias, volume.ToString());
            mciSendString(cmd, null, 0, IntPtr.Zero);

            cmd = String.Format("play {0} {1}", alias, repeat ? "repeat" : "");
            mciSendString(cmd, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Stops and closes the alias; both result codes are ignored, so calling this when nothing
        /// is open does no harm.
        /// </summary>
        private static void StopSound(string alias, bool verbose = false)
        {
            // Only the Stop buttons pass verbose, which keeps the frequent internal stops out of
            // the log.
            if (verbose)
            {
                Logging.Log.Debug("stop sound {0}", alias);
            }

            string cmd = String.Format("stop {0}", alias);
            mciSendString(cmd, null, 0, IntPtr.Zero);

            cmd = String.Format("close {0}", alias);
            mciSendString(cmd, null, 0, IntPtr.Zero);
        }

        private void AddSound_Click(object sender, RoutedEventArgs e)
        {
            StopSound(EventAlias);
            StopSound(AlarmAlias);

            // The user's Music folder is created if missing, so the dialog has a valid start
            // directory.
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic, System.Environment.SpecialFolderOption.Create);

            var d = new OpenFileDialog();
            
            d.Dialog.InitialDirectory = dir;
            d.Dialog.DefaultExt = ".mp3";
            d.Dialog.FilterIndex = 0;
            d.Dialog.Filter = "サウンド ファイル (*.mp3)|*.mp3|すべてのファイル (*.*)|*.*";
            d.Dialog.Title = "サウンドの追加";
            d.Dialog.Multiselect = true;
            d.Dialog.ReadOnlyChecked = true;
            d.Dialog.ShowReadOnly = false;
       
            d.ShowDialog();

            if (d.Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The current choices are saved by Source, not by index, because the list may change
            // when the bindings are reset. With no selection (empty list) the stored Source stays.
            string eventsoundsource = (EventSound.SelectedIndex >= 0) ? m_Camera.Configuration.Sounds.SoundData[EventSound.SelectedIndex].Source : m_Camera.Configuration.Sounds.OnEvent.Source;
            string alarmsoundsource = (AlarmSound.SelectedIndex >= 0) ? m_Camera.Configuration.Sounds.SoundData[AlarmSound.SelectedIndex].Source : m_Camera.Configuration.Sounds.OnAlarm.Source;

            foreach (string source in d.Dialog.FileNames)
            {
                // Files are copied by name into the sound folder, and an existing file with the
                // same name is overwritten.
                string dest = Path.Combine(ApplicationFolder.SoundDirectory, Path.GetFileName(source));

                try
                {
                    System.IO.File.Copy(source, dest, true);
                    Logging.Log.Info("サウンドファイルを追加しました - {0}",Path.GetFileName(dest));
                }
                catch (System.Exception ex)
                {
                    Logging.Log.Error(ex.Message);
                }
            }

            try
            {
                Logging.Log.Debug("sound combo box clear binding...");
                // ItemsSource is cleared and then assigned the same SoundData collection so that
                // both lists rebuild their items.
                System.Windows.Data.BindingOperations.ClearBinding(EventSound, ComboBox.ItemsSourceProperty);
                System.Windows.Data.BindingOperations.ClearBinding(AlarmSound, ComboBox.ItemsSourceProperty);

                Logging.Log.Debug("sound combo box re-binding...");
                EventSound.ItemsSource = m_Camera.Configuration.Sounds.SoundData;
                AlarmSound.ItemsSource = m_Camera.Configuration.Sounds.SoundData;
                Logging.Log.Debug("...done");
            }
            catch (System.Exception ex)
            {
                Logging.Log.Error(ex.Message);
                // If rebinding fails, the saved choices are not restored.
                return;
            }
            
            // The saved selections are found again by Source, with index 0 as the fallback, as in
            // Enter.
            int index = 0;

            EventSound.SelectedIndex = index;
            AlarmSound.SelectedIndex = index;

            foreach (Sound item in m_Camera.Configuration.Sounds.SoundData)
            {
                if (item.Source.Equals(eventsoundsource))
                {
                    EventSound.SelectedIndex = index;
                }
                if (item.Source.Equals(alarmsoundsource))
                {
                    AlarmSound.SelectedIndex = index;
                }
                index++;
            }
        }
    }
}
