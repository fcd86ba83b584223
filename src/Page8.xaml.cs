/*
 * A settings page that binds its controls to itself and passes each property straight through to
 * the camera's configuration, clamping numbers to fixed ranges and raising PropertyChanged. Enter
 * refreshes every binding and turns off controls for features the license does not allow. The
 * keystroke handlers filter text typed into numeric boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Dorvoza {
	/// <summary>
	/// Page8.xaml の相互作用ロジック
	/// </summary>
	public partial class Page8 : Page, IConfigPage, INotifyPropertyChanged {
		Camera m_Camera;

		public double EventGap {
			get { return m_Camera.Configuration.EventGap; }
			set {
				// Clamped to 3..30, so an entry of 45 is stored as 30 and an entry of 1 as 3.
				m_Camera.Configuration.EventGap = Math.Max(3, Math.Min(30, value));
				OnPropertyChanged("EventGap");
			}
		}

		public double PreTrigger {
			get { return m_Camera.Configuration.PreTrigger; }
			set {
				// Clamped to 0..3.
				m_Camera.Configuration.PreTrigger = Math.Max(0, Math.Min(3, value));
				OnPropertyChanged("PreTrigger");
			}
		}

		public double EventTimeLimit {
			get { return m_Camera.Configuration.EventTimeLimit; }
			set {
				// Clamped to 10..1200.
				m_Camera.Configuration.EventTimeLimit = Math.Max(10, Math.Min(1200, value));
				OnPropertyChanged("EventTimeLimit");
			}
		}

		public int NoMotionGap {
			get { return m_Camera.Configuration.NoMotionGap; }
			set {
				// Clamped to 5..32767. Enter stores the upper bound when no-motion detection is
				// not licensed.
				m_Camera.Configuration.NoMotionGap = Math.Max(5, Math.Min(32767, value));
				OnPropertyChanged("NoMotionGap");
			}
		}

		public int DimmerTimeout {
			get { return m_Camera.Configuration.DimmerTimeout; }
			set {
				m_Camera.Configuration.DimmerTimeout = Math.Max(10, Math.Min(32767, value));
				OnPropertyChanged("DimmerTimeout");
			}
		}

		public int EventListCapacity {
			get { return m_Camera.Configuration.EventListCapacity; }
			set {
				// Clamped to 10..1000.
				m_Camera.Configuration.EventListCapacity = Math.Max(10, Math.Min(1000, value));
				OnPropertyChanged("EventListCapacity");
}
		}

		public bool TuningEventEnd
		{
			get { return m_Camera.Configuration.TuningEventEnd; }
			set
			{
				m_Camera.Configuration.TuningEventEnd = (bool)value;
				OnPropertyChanged("TuningEventEnd");
			}
		}

		public bool BeginMonitorOnStartup {
			get {
				// Without this license capability the page reads false, even if the stored
				// configuration holds true.
				if (!Availability.Get(App.License, BoolCaps.MONITOR_ON_STARTUP)) {
					return false; 
				}

				return m_Camera.Configuration.BeginMonitorOnStartup;
			}

			set { 
				m_Camera.Configuration.BeginMonitorOnStartup = value;
				OnPropertyChanged("BeginMonitorOnStartup");
			}			
		}

		public bool ShowMotionFrame {
			get { return m_Camera.Configuration.ShowMotionFrame; }
			set {
				m_Camera.Configuration.ShowMotionFrame = value;
				OnPropertyChanged("ShowMotionFrame");
			}
		}

		public Page8(ref Camera camera) {
			InitializeComponent();
			// Enter runs after InitializeComponent because it reads the named controls
			// NoMotionGapBox and CheckMonitorOnStartup.
			m_Camera = camera; Enter();
		}

		public void Enter() {
			this.DataContext = this;
			OnPropertyChanged("EventGap");
			OnPropertyChanged("PreTrigger");
			OnPropertyChanged("EventTimeLimit");
			OnPropertyChanged("DimmerTimeout");
			OnPropertyChanged("ShowMotionFrame");

			NoMotionGapBox.IsEnabled = Availability.Get(App.License, BoolCaps.NOMOTION_DETECT);
			// Set through the property, so the value is clamped and written to the configuration,
			// and a change is raised.
			if (NoMotionGapBox.IsEnabled == false) { NoMotionGap = 32767; }

			OnPropertyChanged("NoMotionGap");
			OnPropertyChanged("EventListCapacity");
			OnPropertyChanged("TuningEventEnd");

			CheckMonitorOnStartup.IsEnabled = Availability.Get(App.License, BoolCaps.MONITOR_ON_STARTUP);
			// Clears the stored flag as well, so the configuration matches the disabled checkbox.
			if (CheckMonitorOnStartup.IsEnabled == false) { BeginMonitorOnStartup = false; }

			OnPropertyChanged("BeginMonitorOnStartup");
		}

		public void Leave() {
		
		}

		void ValidateNumber(object sender, TextCompositionEventArgs e) {
			Regex reg = new Regex(@"[0-9]+");
			// IsMatch succeeds if a digit appears anywhere in the typed text. Setting Handled to
			// true discards that keystroke.
			e.Handled = !reg.IsMatch(e.Text);
		}

		void ValidateRealNumber(object sender, TextCompositionEventArgs e) {
			// Same as ValidateNumber, but a dot is also accepted.
			Regex reg = new Regex(@"[0-9\.]+");
			e.Handled = !reg.IsMatch(e.Text);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		void OnPropertyChanged(string name) {
			// PropertyChanged is null until a binding subscribes, so raising the event is skipped
			// in that case.
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

	}
}
