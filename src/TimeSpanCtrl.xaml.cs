/*
 * A WPF user control that shows one day as 48 half-hour slots across a canvas and lets the user
 * fill or clear slots by pressing and dragging. The schedule is a List<TimeRange> taken from the
 * canvas DataContext on load and resize. Each edit turns that list into a 48-entry bool array,
 * flips the dragged range, and rebuilds the list in place from runs of true slots, so the object
 * held by the DataContext is changed directly. DrawView rebuilds every canvas child from the list
 * after each change. A press stores the anchor slot and a snapshot; each move and the release
 * apply to fresh copies of that snapshot; release or leaving the canvas ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace Dorvoza
{
    /// <summary>
    /// Interaction logic for TimeSpanCtrl.xaml
    /// </summary>
    public partial class TimeSpanCtrl : UserControl
    {

        private const int SHORT_TICK_LENGTH = 5;
        private const int LONG_TICK_LENGTH = 3;
        private Brush m_ControlFgColor = null;
        private Brush m_AccentColor = null;
        private Brush m_SeathrouColor = null;
        private Brush m_DarkAccentColor = null;
        private Brush m_DarkControlColor = null;
        private Brush m_ControlBgColor = null;
        
        /// <summary>
        /// The day's ranges; replaced from the canvas DataContext on load and resize, and null when
        /// that DataContext is not a List&lt;TimeRange&gt;, in which case no ranges are drawn and
        /// edits do nothing.
        /// </summary>
        List<TimeRange> m_DaylySched = new List<TimeRange>();

        /// <summary>
        /// Whether the anchor slot was covered at press time; the drag writes the opposite value to
        /// every slot in range, so starting on a filled slot clears and starting on an empty one
        /// fills.
        /// </summary>
        bool selected = false;
        /// <summary>
        /// Anchor slot index (0 to 47) while a drag is active, -1 when none is.
        /// </summary>
        int islot = -1;
        // The slots as they were when the press began; each move applies the dragged range to a
        // copy of them.
        bool[] baseslot = null;

        /// <summary>
        /// Read only inside DrawView, so a change shows at the next redraw; the marker is also
        /// suppressed while the control is disabled.
        /// </summary>
        public bool ShowCurrentTime { get; set; }

        public TimeSpanCtrl()
        {
            InitializeComponent();

            // Brushes are looked up by resource key once; a key that is missing or not a Brush
            // leaves the field null.
            m_ControlFgColor = this.FindResource("ControlFgColor") as Brush;
            m_AccentColor = this.FindResource("AccentColor") as Brush;
            m_SeathrouColor = this.FindResource("SeethrouAccentColor") as Brush;
            m_DarkAccentColor = this.FindResource("DarkAccentColor") as SolidColorBrush;
            m_DarkControlColor = this.FindResource("DarkControlColor") as Brush;
            m_ControlBgColor = this.FindResource("ControlBgColor") as Brush;
            ShowCurrentTime = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is re-read here and on resize so drawing and editing work on whatever list
            // the canvas DataContext holds at that moment.
            m_DaylySched = TimeSpanCanvas.DataContext as List<TimeRange>;
            DrawView();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_DaylySched = TimeSpanCanvas.DataContext as List<TimeRange>;
            DrawView();
        }

        /// <summary>
        /// Clears the canvas and recreates all shapes from m_DaylySched; children are added in
        /// paint order, so ranges sit under the frame, ticks, labels and the time marker.
        /// </summary>
        private void DrawView()
        {
            TimeSpanCanvas.Children.Clear();

            Style fs = this.FindResource("FrameStyle") as Style;
            Style rs = this.FindResource("RangeStyle") as Style;
            Style ls = this.FindResource("LineStyle") as Style;
            Style ts = this.FindResource("LabelStyle") as Style;
            Style ms = this.FindResource("MarkerStyle") as Style;

            if (m_DaylySched != null)
            {
                foreach (TimeRange tr in m_DaylySched)
                {
                    int sh = tr.Start.Hours;
                    int sm = tr.Start.Minutes;

                    int eh = tr.End.Hours;
                    int em = tr.End.Minutes;

                    TimeSpan tsb = tr.End - tr.Start;

                    // Minutes are mapped linearly onto the canvas width: on a 480 px canvas,
                    // 08:00–10:30 gives width 150*480/1440 = 50 px and left 480*480/1440 = 160 px.
                    double width = (tsb.TotalMinutes * TimeSpanCanvas.ActualWidth /
                        (24 * 60));
                    double left = (tr.Start.TotalMinutes * TimeSpanCanvas.ActualWidth /
                       (24 * 60));

                    // Each range is drawn as a full-height fill plus two bars a fifth of the
                    // height at top and bottom; all three carry the drag handlers so a press on a
                    // range behaves like a press on the canvas.
                    Rectangle find = new Rectangle()
                    {
                        Width = width,
                        Height = TimeSpanCanvas.ActualHeight,
                        Style = rs,
                    };
                    // Enabled and disabled states use different brush pairs;
                    // TimeSpanCanvas_IsEnabledChanged redraws so the change shows.
                    find.Fill = this.IsEnabled ? m_SeathrouColor : m_DarkAccentColor;
                    find.MouseDown += Canvas_MouseDown;
                    find.MouseUp += Canvas_MouseUp;
                    find.MouseMove += Canvas_MouseMove;
                    find.MouseLeave += Canvas_MouseLeave;
                    TimeSpanCanvas.Children.Add(find);

                    Canvas.SetLeft(find, left);
                    Canvas.SetTop(find, 0);

                    Rectangle rthr = new Rectangle()
                    {
                        Width = width,
                        Height = TimeSpanCanvas.ActualHeight / 5,
                    };
                    rthr.Fill = this.IsEnabled ? m_AccentColor : m_SeathrouColor;
                    rthr.MouseDown += Canvas_MouseDown;
                    rthr.MouseUp += Canvas_MouseUp;
                    rthr.MouseMove += Canvas_MouseMove;
                    rthr.MouseLeave += Canvas_MouseLeave;
                    TimeSpanCanvas.Children.Add(rthr);

                    Canvas.SetLeft(rthr, left);
                    Canvas.SetTop(rthr, 0);

                    Rectangle rend = new Rectangle()
                    {
                        Width = width,
                        Height = TimeSpanCanvas.ActualHeight / 5,
                    };
                    rend.Fill = this.IsEnabled ? m_AccentColor : m_SeathrouColor;
                    rend.MouseDown += Canvas_MouseDown;
                    rend.MouseUp += Canvas_MouseUp;
                    rend.MouseMove += Canvas_MouseMove;
                    rend.MouseLeave += Canvas_MouseLeave;
                    TimeSpanCanvas.Children.Add(rend);

                    // The bottom bar uses the top bar's height (both are ActualHeight / 5) so it
                    // ends flush with the canvas bottom.
                    double rectTop = TimeSpanCanvas.ActualHeight - rthr.Height;
                    Canvas.SetLeft(rend, left);
                    Canvas.SetTop(rend, rectTop);

                }
            }
            

            //
            // draw frame
            //
            {
                Rectangle rect = new Rectangle()
                {
                    Width = TimeSpanCanvas.ActualWidth,
                    Height = TimeSpanCanvas.ActualHeight,
                    Style = fs,
                };
               
                TimeSpanCanvas.Children.Add(rect);

                Canvas.SetLeft(rect, 0);
                Canvas.SetTop(rect, 0); 
            }
           
            //
            // Draw sec tick and show text
            //
            {
                // Ticks mark the 47 inner half-hour boundaries; the outer edges are covered by the
                // frame. With 480 px, spacing is 10 px.
                double secSpacing = TimeSpanCanvas.ActualWidth / 48;
                


                for (int i = 1; i < 48; i++)
                {
                    // Even indices are whole hours and get the longer tick (height / 3) and a
                    // label; odd ones are half hours with height / 5.
                    bool full = (i % 2 == 0);
                    double left = secSpacing * i;
                   
                    int divisor = full ? 3 : 5;
                    double height = TimeSpanCanvas.ActualHeight / divisor;

                    double Top = TimeSpanCanvas.ActualHeight - height;

                    // Each tick is drawn twice, down from the top and up from the bottom, leaving
                    // the middle free for the hour label.
                    System.Windows.Shapes.Line l1 = new System.Windows.Shapes.Line()
                    {
                        X1 = left,
                        Y1 = 0,
                        X2 = left,
                        Y2 = height,

                        Style = ls,                        
                    };

                    TimeSpanCanvas.Children.Add(l1);


                    System.Windows.Shapes.Line ln2 = new System.Windows.Shapes.Line()
                    {
                        X1 = left,
                        Y1 = Top,
                        X2 = left,
                        Y2 = TimeSpanCanvas.ActualHeight,

                        Style = ls,

                    };

                    TimeSpanCanvas.Children.Add(ln2);

                    if (full)
                    {
                        Label Tick = new Label()
                        {
                            Content = String.Format("{0}", i / 2),
                            Style = ts,

                        };
                        // Labels sit over the ranges, so they forward press, move and release to
                        // the drag handlers as well.
                        Tick.MouseDown += Canvas_MouseDown;
                        Tick.MouseUp += Canvas_MouseUp;
                        Tick.MouseMove += Canvas_MouseMove;
                     

                        TimeSpanCanvas.Children.Add(Tick);
                        // Measuring first fills DesiredSize so the label can be centred on the
                        // tick and vertically in the canvas; index 16 gives label "8" at 160 px on
                        // a 480 px canvas.
                        Tick.Measure(new Size(Double.MaxValue, Double.MaxValue));
                        double xTick = left - Tick.DesiredSize.Width / (2.0);
                        double yTick = (TimeSpanCanvas.ActualHeight - Tick.DesiredSize.Height) / (2.0);
                        Canvas.SetLeft(Tick, xTick);
                        Canvas.SetTop(Tick, yTick);
                    }
                }
            }

            
    
            //
            // Draw current time marker
            //
            {
                if ((ShowCurrentTime) && (this.IsEnabled))
                {
                    DateTime now = DateTime.Now;

                    // Seconds are ignored and the position is fixed at draw time: at 18:00 on a
                    // 480 px canvas, 1080*480/1440 = 360 px.
                    double actualPos = TimeSpanCanvas.ActualWidth *(now.Hour * 60 + now.Minute)/(24 * 60);
                    double actualHeight = TimeSpanCanvas.ActualHeight;
                    double bottomPos = TimeSpanCanvas.ActualHeight / 3.0;
                    double topPos = TimeSpanCanvas.ActualHeight -bottomPos;

                    Polygon nowArrowHead = new Polygon();
                    {
                        // A down-pointing head 12 px wide at the top with a line to one third of
                        // the height, mirrored at the bottom, leaving the middle clear for labels.
                        nowArrowHead.Points = new PointCollection()
                        {
                            new Point(actualPos,1),
                            new Point(actualPos- 6,10),
                            new Point(actualPos+ 6,10)
                        };
                        nowArrowHead.Style = ms; 
                        TimeSpanCanvas.Children.Add(nowArrowHead);
                    }
                    System.Windows.Shapes.Line nowLine = new System.Windows.Shapes.Line()
                    {
                        X1 = actualPos,
                        Y1 = 1,
                        X2 = actualPos,
                        Y2 = bottomPos,

                        Style = ms,
                    };

                    TimeSpanCanvas.Children.Add(nowLine);

                    Polygon nowArrowHeadEnd = new Polygon();
                    {
                        nowArrowHeadEnd.Points = new PointCollection()
                        {
                            new Point(actualPos,actualHeight-2),
                            new Point(actualPos- 6,actualHeight-10),
                            new Point(actualPos+ 6,actualHeight-10)
                        };

                        nowArrowHeadEnd.Style = ms; 
                        TimeSpanCanvas.Children.Add(nowArrowHeadEnd);
                    }

                    System.Windows.Shapes.Line nowLineEnd= new System.Windows.Shapes.Line()
                    {
                        X1 = actualPos,
                        Y1 = topPos,
                        X2 = actualPos,
                        Y2 = actualHeight-2,

                        Style = ms,
                    };
                    TimeSpanCanvas.Children.Add(nowLineEnd);
                }
            }

        }

        /// <summary>
        /// Starts a drag: records the anchor slot, whether it is covered, and a snapshot of all
        /// slots that every later move and the release start from.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            islot = GetTimeSpanSlotIndex(e.GetPosition(TimeSpanCanvas).X);
            selected = isSelected(islot);
            baseslot = GetTimeSpanSlot();
            DrawView();
        }

        

        /// <summary>
        /// Finishes a drag by applying the range between the anchor and the release slot,
        /// inclusive; a release with no active drag only redraws.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (islot >= 0)
            {
                int xslot = GetTimeSpanSlotIndex(e.GetPosition(TimeSpanCanvas).X);
                
                // Swapping islot is harmless here because it is reset to -1 right after.
                if (islot > xslot)
                {
                    int temp = xslot;
                    xslot = islot;
                    islot = temp;
                }

                // Working on a clone keeps the snapshot intact; pressing empty slot 10 and
                // releasing at slot 6 sets slots 6 through 10 to true.
                bool[] slot = (bool[])baseslot.Clone();
                for (int i = islot; i <= xslot; i++)
                {
                    slot[i] = !selected;
                }
                SetTimeSpanSlot(slot);
            }
            islot = -1;
            selected = false;

            DrawView();
        }

        /// <summary>
        /// Gives a live preview by writing the schedule on every move; because each move starts
        /// again from the snapshot, shrinking the drag restores slots it had covered before.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (islot >= 0)
            {
                int xslot = GetTimeSpanSlotIndex(e.GetPosition(TimeSpanCanvas).X);

                // The anchor islot stays for the whole drag, so the range is ordered in a copy.
                int bslot = islot;
                if (bslot > xslot)
                {
                    int temp = xslot;
                    xslot = bslot;
                    bslot = temp;
                }

                bool[] slot = (bool[])baseslot.Clone();
                for (int i = bslot; i <= xslot; i++)
                {
                    slot[i] = !selected;
                }
                SetTimeSpanSlot(slot);
                DrawView();
            }
        }

        /// <summary>
        /// Rectangles and labels also raise leave events when the pointer moves between them, so
        /// the drag is cancelled only once the pointer is outside the canvas bounds. Edits already
        /// written by earlier moves stay in the list.
        /// </summary>
        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            double x = e.GetPosition(TimeSpanCanvas).X;
            double y = e.GetPosition(TimeSpanCanvas).Y;

            if (x > TimeSpanCanvas.ActualWidth || x < 0 ||
                y > TimeSpanCanvas.ActualHeight || y < 0)
            {
                if (islot >= 0)
                {
                    islot = -1;
                    selected = false;
                    DrawView();
                }
            }
        }

        /// <summary>
        /// Maps an x position to a slot by floor(x / (width / 48)), clamped to 0..47: at 480 px, x
        /// = 125 gives 12 (06:00–06:30), x &lt; 0 gives 0 and x = width gives 47.
        /// </summary>
        private int GetTimeSpanSlotIndex(double x)
        {
            double slSpacing = TimeSpanCanvas.ActualWidth / 48;
            int xslot = (int)Math.Floor(x / (double)slSpacing);

            return Math.Min(47, Math.Max(0,xslot));
        }


        /// <summary>
        /// A range counts as covering every slot it touches even partly: 08:10–09:00 spans
        /// floor(490/30) = 16 to ceil(540/30) - 1 = 17.
        /// </summary>
        private bool isSelected(int xslot)
        {
            if (m_DaylySched == null)
            {
                return false;
            }

            foreach (TimeRange tr in m_DaylySched)
            {
                int si = (int)Math.Floor(tr.Start.TotalMinutes / 30);
                int ei = (int)Math.Ceiling(tr.End.TotalMinutes / 30) - 1;

                if (xslot >= si && xslot <= ei)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the 48-slot view of the schedule with the same outward rounding as isSelected; a
        /// range ending at 24:00 yields end 48, the array length.
        /// </summary>
        private bool[] GetTimeSpanSlot()
        {
            bool[] slot = new bool[48];
            for (int i = 0; i < 48; i++)
            {
                slot[i] = false;
            }
            if (m_DaylySched == null)
            {
                return slot;
            }

            foreach (TimeRange tr in m_DaylySched)
            {
                int beg = (int)Math.Floor(tr.Start.TotalMinutes / 30);
                int end = (int)Math.Ceiling(tr.End.TotalMinutes / 30);

                for (int i = beg; i < end; i++)
                {
                    slot[i] = true;
                }
            }

            return slot;
        }

        /// <summary>
        /// Replaces the list contents with one TimeRange per run of consecutive true slots, from
        /// the run's first slot start to its last slot end; slots 16 to 18 become 08:00–09:30.
        /// Times off the half-hour grid are lost after one round trip through GetTimeSpanSlot.
        /// </summary>
        private void SetTimeSpanSlot(bool[] slot)
        {
            if (m_DaylySched == null)
            {
                return;
            }

            m_DaylySched.RemoveRange(0, m_DaylySched.Count);
            TimeSpan tssh;
            tssh = new TimeSpan();
            bool first = false;
            for (int i = 0; i < slot.Length; i++)
            {
                if (slot[i] && first == false)
                {
                   // Slot i starts at i/2 hours plus 30 minutes when i is odd: slot 17 is 08:30.
                   tssh = new TimeSpan(i / 2,(i % 2) * 30, 0);
                    first = true;
                }
                else if (slot[i] == false)
                {
                    if (first)
                    {
                        // The run ended at the previous slot, whose end is its start plus 30
                        // minutes.
                        int j = i - 1;
                        TimeSpan tseh = new TimeSpan(j / 2, (j % 2) * 30, 0);
                        tseh = tseh + new TimeSpan(0, 30, 0);
                    
                        TimeRange timeRange = new TimeRange(tssh, tseh);

                        m_DaylySched.Add(timeRange);

                        first = false;
                    }
                }
            }

            // A run still open after slot 47 is closed at 24:00.
            if (first)
            {
                TimeSpan tse = new TimeSpan(24, 0, 0);

                TimeRange timeRange = new TimeRange(tssh, tse);

                m_DaylySched.Add(timeRange);
                
            }

        }


        /// <summary>
        /// The title text; each change is copied into TimeSpanLabel by OnTitleChanged, and the
        /// default is the string "Title".
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
               DependencyProperty.Register("Title", typeof(string), typeof(TimeSpanCtrl), 
                new FrameworkPropertyMetadata("Title",OnTitleChanged));

        private static void OnTitleChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            TimeSpanCtrl label = obj as TimeSpanCtrl;
            if (label != null)
            {
                label.TimeSpanLabel.Text = label.Title;
            }
        }

        /// <summary>
        /// Press feedback on the title: accent fill with a blur, undone on release.
        /// </summary>
        private void TimeSpanLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TimeSpanLabelBg.Fill = m_AccentColor;
            System.Windows.Media.Effects.BlurEffect shadowEffect = new System.Windows.Media.Effects.BlurEffect();
            shadowEffect.Radius = 10;
            TimeSpanLabelBg.Effect = shadowEffect;
        }

        /// <summary>
        /// Releasing on the title toggles the whole day: if fewer than 24 of the 48 slots are
        /// filled, the list becomes the single range 00:00–24:00; otherwise it is left empty. With
        /// 10 filled it fills, and with 24 or 30 it clears.
        /// </summary>
        private void TimeSpanLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpanLabelBg.Fill = m_DarkControlColor;
            TimeSpanLabelBg.Effect = null;

            if (m_DaylySched == null)
            {
                return;
            }

            bool[] slot = GetTimeSpanSlot();
            int stot = 0;
            for (int i = 0; i < slot.Length; i++)
            {
                if (slot[i])
                {
                    stot++;
                }
            }

            m_DaylySched.RemoveAll(x => true);

            if (stot < slot.Length /2 )
            {
                m_DaylySched.Add(new TimeRange(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
            }

            DrawView();
        }

        /// <summary>
        /// Hover styling for the title background; MouseEnter sets the darker fill and leaving
        /// restores the normal background.
        /// </summary>
        private void TimeSpanLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            TimeSpanLabelBg.Fill = m_ControlBgColor;
        }

        private void TimeSpanLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            TimeSpanLabelBg.Fill = m_DarkControlColor;
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Greys out the title text while the control is disabled.
            TimeSpanLabel.Foreground = this.IsEnabled ? m_ControlFgColor : m_DarkControlColor;
        }

        private void TimeSpanCanvas_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Range fills and the time marker depend on IsEnabled, so the canvas is redrawn when
            // it changes.
            DrawView();
        }
    }
}
