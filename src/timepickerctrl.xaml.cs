/*
 * Implements a 24-hour hour/minute picker whose text binds to its own Hour and Minute strings,
 * both read from one TimeSpan. Pressing an arrow highlights its field, records the pressed element
 * and starts a timer. After a 280 ms delay, each tick steps the value every 70 ms. Releasing the
 * button or leaving the arrow stops the timer, clears the record and applies one more step, so a
 * plain click changes the value by one. Steps wrap around, and each raises PropertyChanged for the
 * field it changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dorvoza
{
    /// <summary>
    /// Interaction logic for TimePickerCtrl.xaml
    /// </summary>
    public partial class TimePickerCtrl : UserControl, INotifyPropertyChanged
    {
        public TimePickerCtrl()
        {
            InitializeComponent();

            // FindResource throws if a key is missing, and the as cast leaves the field null if
            // the resource is not a Brush.
            _accentColor = FindResource("AccentColor") as Brush;
            _backgroundColor = FindResource("BackgroundColor") as Brush;

            DateTime dn = DateTime.Now;
            // Seconds are dropped, so the control holds only whole minutes from the start.
            _selectedTime = new TimeSpan(dn.Hour, dn.Minute, 0);

            _timer = new DispatcherTimer();
            _timer.Tick += Scroll;
            // Makes the control its own binding source, so bindings to Hour and Minute resolve to
            // the properties below.
            DataContext = this;
        }

        public string Hour
        {
            // D2 pads to two digits, so 7 is shown as 07.
            get { return string.Format("{0:D2}", _selectedTime.Hours); }
            set
            {
                int m = this._selectedTime.Minutes;
                // Keeps the current minutes and zeroes the seconds. int.Parse throws on
                // non-numeric text. An hour of 25 rolls into days: it gives one day and one hour,
                // whose Hours reads 1.
                this._selectedTime = new TimeSpan(int.Parse(value),m,0);
            }
        }
        public string Minute
        {
            get { return string.Format("{0:D2}", _selectedTime.Minutes); }
            set
            {
                int h = this._selectedTime.Hours;
                this._selectedTime = new TimeSpan(h,int.Parse(value),0);
            }
        }
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Properties
        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                _selectedTime = value;
                // Both strings are derived from the one TimeSpan, so both are announced for the
                // bound fields to refresh.
                OnPropertyChanged("Hour");
                OnPropertyChanged("Minute");
            }
        }

        #endregion

        #region EventHandles

        #region for hour
        private void HH_Up_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // As in MouseLeave, a release with no press begun on the arrow changes nothing.
            if (_scrollButton == null) return;
            _timer.Stop();
            _scrollButton = null;
            // Applies the step for the release itself, so a quick click that never reached a timer
            // tick still moves the hour by one.
            IncrHH();
            HH.Background = _backgroundColor;
        }

        private void HH_Up_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the arrow while it is pressed ends the repeat exactly like a release,
            // including the final step.
            if (_scrollButton != null)
            {
                _timer.Stop();
                _scrollButton = null;
                IncrHH();
                HH.Background = _backgroundColor;
            }
        }

        private void HH_Down_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_scrollButton == null) return;
            _timer.Stop();
            _scrollButton = null;
            DecrHH();
            HH.Background = _backgroundColor;
        }

        private void HH_Down_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_scrollButton != null)
            {
            _timer.Stop();
            _scrollButton = null;
            DecrHH();
            HH.Background = _backgroundColor;
            }
        }
        #endregion

        #region for minute
        private void MM_Up_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_scrollButton == null) return;
            _timer.Stop();
            _scrollButton = null;
            IncrMM();
            MM.Background = _backgroundColor;
        }

        private void MM_Up_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_scrollButton != null)
            {
            _timer.Stop();
            _scrollButton = null;
            IncrMM();
            MM.Background = _backgroundColor;
            }
        }

        private void MM_Down_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_scrollButton == null) return;
            _timer.Stop();
            _scrollButton = null;
            DecrMM();
            MM.Background = _backgroundColor;
        }

        private void MM_Down_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_scrollButton != null)
            {
            _timer.Stop();
            _scrollButton = null;
            DecrMM();
            MM.Background = _backgroundColor;
            }
        }

        #endregion

        private void IncrHH()
        {
            int h = _selectedTime.Hours; int m = _selectedTime.Minutes;
            h = (++h) % 24;
            _selectedTime = new TimeSpan(h, m, 0);

            OnPropertyChanged("Hour");
        }

        private void DecrHH()
        {
            int h = _selectedTime.Hours; int m = _selectedTime.Minutes;
            // In C# the remainder keeps the dividend's sign, so an hour of 0 becomes -1 here, and
            // the next line maps it to 23.
            h = (--h) % 24;
            if (h < 0)
                h = 24 + h;

            _selectedTime = new TimeSpan(h, m, 0);

            OnPropertyChanged("Hour");
        }

        private void IncrMM()
        {
            int h = _selectedTime.Hours; int m = _selectedTime.Minutes;
            // 59 steps to 0 without touching the hour, because minutes wrap on their own.
            m = (++m) % 60;
            _selectedTime = new TimeSpan(h, m, 0);

            OnPropertyChanged("Minute");
        }

        private void DecrMM()
        {
            int h = _selectedTime.Hours; int m = _selectedTime.Minutes;
            m = (--m) % 60;
            if (m < 0)
                m = 60 + m;

            _selectedTime = new TimeSpan(h, m, 0);

            OnPropertyChanged("Minute");
        }

        private void HH_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HH.Background = _accentColor;

            // This longer first interval is the delay before auto-repeat begins. Scroll shortens
            // it on the first tick.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 280);
            _timer.Start();
            // Scroll and the release and leave handlers read this to know which arrow is held.
            _scrollButton = sender;
        }

        private void MM_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MM.Background = _accentColor;

            _timer.Interval = new TimeSpan(0, 0, 0, 0, 280);
            _timer.Start();
            _scrollButton = sender;
        }

        private void Scroll(object sender, EventArgs e)
        {
            // From the first tick onward the repeat runs every 70 ms, about 14 steps a second.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 70);

            // The stored sender is matched by reference against the four arrow elements. Any other
            // sender makes the tick change nothing.
            if (_scrollButton == HH_Up)
            {
                IncrHH();
                return;
            }
            if (_scrollButton == HH_Down)
            {
                DecrHH();
                return;
            }
            if (_scrollButton == MM_Up)
            {
                IncrMM();
                return;
            }
            if (_scrollButton == MM_Down)
            {
                DecrMM();
                return;
            }
        }
        #endregion

        #region Fields
        private TimeSpan _selectedTime;
        private Brush _accentColor;
        private Brush _backgroundColor;
        private DispatcherTimer _timer;
        /// <summary>
        /// Stays null while no arrow press is in progress. The release and leave handlers use that
        /// to ignore events with no matching press.
        /// </summary>
        private object _scrollButton = null;
        #endregion
    }
}
