using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using H.NotifyIcon;
using System.Windows.Media.Animation;

namespace Dorvoza
{
    /// <summary>
    /// Balloon tip shown from the taskbar icon.
    /// </summary>
    public partial class BalloonTipCtrl : UserControl
    {

        #region delegates

        /// <summary>
        /// delegate for the balloon tip left click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void BalloonTipClickHandler(object sender, EventArgs e);

        /// <summary>
        /// delegate for balloon tip closed recognition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void BalloonTipClosingHandler(object sender, EventArgs e);

        #endregion

        // The icon to be shown in the BalloonTip
        private BalloonTipIcon m_Icon;
        /// <summary>
        /// The object that raised the notification, given back through Source.
        /// </summary>
        private object m_Source;
        /// <summary>
        /// Set once on the first close, so the closing event fires only once and close or hover
        /// input after that is ignored.
        /// </summary>
        private bool m_Closing;

        public Style IconStyle
        { get; set;}

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public BalloonTipCtrl(object src)
        {
            // Must run before Icon is set, because the setter looks up the icon styles with
            // FindResource.
            InitializeComponent();

            // Set default values
            m_Source = src;
            Icon = BalloonTipIcon.System;
            Title = "";
            Message = "";
            Footer = "";
            ShowCloseButton = false;
            ShowReadButton = false;
            IsAlreadyRead = false;
            MessageId = "";
            ClickAction = BalloonClickAction.None;
            ClosingCallback = null;

            // Set a handler on baloontip closed to call the OnBalloonClosing method
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            // Set the control itself as data context.
            DataContext = this;
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public BalloonTipIcon Icon
        {
            get { return m_Icon; }
            set
            {
                m_Icon = value;
                // A value outside the four cases leaves IconStyle unchanged.
                switch (m_Icon)
                {
                    case BalloonTipIcon.Alert:
                        IconStyle = FindResource("IconAlert") as System.Windows.Style;
                        break;
                    case BalloonTipIcon.Hint:
                        IconStyle = FindResource("IconLightBulb") as System.Windows.Style;
                        break;
                    case BalloonTipIcon.Info:
                        IconStyle = FindResource("IconInfo") as System.Windows.Style;
                        break;
                    case BalloonTipIcon.System:
                        // The System icon shows the webcam style.
                        IconStyle = FindResource("IconWebcam2") as System.Windows.Style;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the message that is shown in the footer of the balloon.
        /// </summary>
        /// <value>The footer.</value>
        public string Footer { get; set; }

        /// <summary>
        /// Gets or sets whether a close button will be shown
        /// in the balloon.
        /// </summary>
        /// <value>true or false.</value>
        public bool ShowCloseButton { get; set; }

        /// <summary>
        /// Gets or sets the action that will be performed when 
        /// clicking the balloon.
        /// </summary>
        /// <value>The click action.</value>
        public BalloonClickAction ClickAction { get; set; }

        /// <summary>
        /// Gets or sets the callback that is called when the balloon
        /// is closed.
        /// </summary>
        /// <value>The closing callback.</value>
        public BalloonClosingCallback ClosingCallback { get; set; }


        /// <summary>
        /// tell the event source
        /// </summary>
        public object Source
        {
            get { return m_Source; }
        }

        #region "DetectionComplete"
        public bool ShowReadButton
        { get; set; }

        public bool IsAlreadyRead
        { get; set; }

        public string MessageId
        { get; set; }

        #endregion

        #region Balloon Events

        /// <summary>
        /// Occurs when the balloon is clicked.
        /// </summary>
        public event BalloonTipClickHandler BalloonTipClicked;

        #endregion

        #region Methods

        /// <summary>
        /// Closes the balloon.
        /// </summary>
        public void Close()
        {
            // call close method of parent (the TaskbarIcon)
            TaskbarIcon icon = TaskbarIcon.GetParentTaskbarIcon(this);
            // Throws if the control is not hosted in a TaskbarIcon.
            icon.CloseBalloon();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Method to handle Clicks on the balloon.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event params.</param>
        void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // With ClickAction None, a click does nothing and BalloonTipClicked is not raised.
            if (ClickAction == BalloonClickAction.None)
                return;

            // close balloon
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();

            // raise balloon tip clicked event
            if (BalloonTipClicked != null)
                Dispatcher.BeginInvoke((Action) (() => 
                    BalloonTipClicked(this, e)));
        }

        /// <summary>
        /// Occurs when the balloon is closing.
        /// </summary>
        public event BalloonTipClosingHandler BalloonTipClosing;

        /// <summary>
        /// Handles the BalloonClosing event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // The closing event can arrive more than once, for example from the close button and
            // the timer.
            if (m_Closing)
                return;

            m_Closing = true;

            // raise BalloonTipClosing event
            if (BalloonTipClosing != null)
                Dispatcher.BeginInvoke((Action) (() => 
                    BalloonTipClosing(this, e)));

            // allow the control (and its parent popup) to fade out.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the MouseDown event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnCloseMouseDown(object sender, MouseButtonEventArgs e)
        {
            // prevent duplicate handling of this method and OnBalloonClosing
            if (m_Closing)
                return;

            // this call leads to OnBalloonClosing being called for this instance.
            // only closing the popup manually lets the balloontip fade out.
            TaskbarIcon icon = TaskbarIcon.GetParentTaskbarIcon(this);
            icon.CloseBalloon();

            // prevent the TaskbarIcon from recognizing this click and showing the
            // context menu
            e.Handled = true;
        }

        /// <summary>
        /// Sets the balloon closing timer in the parent taskbar icon
        /// to a new interval once the mouse has entered the control.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (m_Closing)
                return;

            // get context control
            TaskbarIcon icon = TaskbarIcon.GetParentTaskbarIcon(this);
            // Restarts the auto-close countdown, so the balloon stays up while the pointer is over
            // it.
            icon.ResetBalloonCloseTimer();
        }

        /// <summary>
        /// Once the balloon fade completed, close the popup control.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // Assumes the parent is the Popup that the TaskbarIcon created.
            Popup popup = (Popup)Parent;
            popup.IsOpen = false;
        }

        #endregion
    }
}
