using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvoza
{
    /// <summary>
    /// Shows one event of a record (its image, with its video played over it) and steps through
    /// the record's events.
    /// </summary>
    public partial class EventPlayer : Window
    {
        private Camera m_Camera;
        private EventRecord m_Record;
        private int m_Index;

        public EventPlayer(Camera camera, EventRecord record, int index)
        {
            InitializeComponent();

            m_Camera = camera;
            m_Record = record;
            Title = $"イベント再生 - {System.Reflection.Assembly.GetEntryAssembly().GetName().Name}";
            CameraName.Text = m_Camera.Name;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = true;
            ShowEvent(index);
        }

        /// <summary>
        /// Shows the event at index of the record's list and plays its video, if the file exists.
        /// </summary>
        private void ShowEvent(int index)
        {
            m_Index = index;
            MotionEvent motion = m_Record.MotionEvents[index];
            Logging.Log.Debug("...show event {0} - {1}", index, motion.Occured);
            DataContext = motion;
            Player.Source = File.Exists(motion.Video) ? new Uri(Path.GetFullPath(motion.Video)) : null;
            Player.Play();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logging.Log.Info("イベント再生画面を表示しました - {0}", m_Camera.Name);
            Mouse.OverrideCursor = null;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Releases the video file, so the event list can delete it.
            Player.Close();
            Logging.Log.Info("イベント再生画面を閉じました - {0}", m_Camera.Name);
        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IconButtonEffect.Shine(sender as TextBlock, 200);
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Previous_Click(object sender, MouseButtonEventArgs e)
        {
            if (m_Index > 0)
            {
                ShowEvent(m_Index - 1);
            }
        }

        private void Next_Click(object sender, MouseButtonEventArgs e)
        {
            if (m_Index < m_Record.MotionEvents.Count - 1)
            {
                ShowEvent(m_Index + 1);
            }
        }
    }
}
