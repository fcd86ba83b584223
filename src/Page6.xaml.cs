/*
 * Weekly schedule settings page for a camera. Enter turns the schedule on or off, then gives each
 * of the seven day controls in Week the matching day's schedule as its data and marks the current
 * weekday. Leave writes back only the on/off state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorvoza
{
    public partial class Page6 : System.Windows.Controls.Page, IConfigPage
    {
        private Camera m_Camera;

        public Page6( ref Camera camera )
        {
            InitializeComponent();
            
            m_Camera = camera;

            Enter();
        }

        public void Enter()
        {
            // The check box and the Week panel's enabled state both start from the stored flag.
            CheckEnabled.IsChecked = m_Camera.Configuration.WeeklySchedule.IsEnabled;
            Week.IsEnabled = m_Camera.Configuration.WeeklySchedule.IsEnabled;

            // Read once, so all seven controls compare against the same weekday.
            var dt = DateTime.Now.DayOfWeek;

            (Week.Children[ 0] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Sunday;
            (Week.Children[ 0] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Sunday);

            (Week.Children[ 1] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Monday;
            (Week.Children[ 1] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Monday);

            (Week.Children[ 2] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Tuesday;
            (Week.Children[ 2] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Tuesday);

            (Week.Children[ 3] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Wednesday;
            (Week.Children[ 3] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Wednesday);

            (Week.Children[ 4] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Thursday;
            (Week.Children[ 4] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Thursday);

            (Week.Children[ 5] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Friday;
            (Week.Children[ 5] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Friday);

            (Week.Children[ 6] as TimeSpanCtrl).TimeSpanCanvas.DataContext = m_Camera.Configuration.WeeklySchedule.Saturday;
            (Week.Children[ 6] as TimeSpanCtrl).ShowCurrentTime = (dt == DayOfWeek.Saturday);
        }

        /// <summary>
        /// Only IsEnabled is copied back here.
        /// </summary>
        public void Leave()
        {
            m_Camera.Configuration.WeeklySchedule.IsEnabled = CheckEnabled.IsChecked.Value;
        }

        /// <summary>
        /// Turns editing of the whole week on or off right away; the stored flag changes only in
        /// Leave.
        /// </summary>
        private void Enabled_Click(object sender, RoutedEventArgs e)
        {
            Week.IsEnabled = CheckEnabled.IsChecked.Value;
        }
    }
}
