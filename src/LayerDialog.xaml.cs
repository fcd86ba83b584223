using System;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Logging;

namespace Dorvoza
{
	/// <summary>
	/// LayerDialog.xaml の相互作用ロジック
	/// </summary>
    public partial class LayerDialog : Window
    {
		/// <summary>
		/// ダイアログボタンの種別
		/// </summary>
		public enum Result : int
		{
			/// <summary>
			/// ＯＫボタン
			/// </summary>
			OK = 0,
			/// <summary>
			/// キャンセルボタン
			/// </summary>
			CANCEL = 1
		};

        // キャプションテキスト
        public string Caption { get; set; }

		/// <summary>
		/// 有効時間帯
		/// </summary>
		public TimeRange TimeRange
		{
			get
			{
                TimeSpan begin = BeginTimeCtrl.SelectedTime;
                TimeSpan end = EndTimeCtrl.SelectedTime;

                // A start later than the end is not treated as a range that wraps past midnight.
                // The two are swapped, so 22:00–06:00 becomes 06:00–22:00.
                if ( begin > end ) return new TimeRange( end , begin );
				// Equal times mean the whole day, 0:00 to 24:00.
				if ( begin == end ) return new TimeRange( 0 , 0 , 24 , 0 );
                return new TimeRange( begin , end );
			}
            set
            {
                BeginTimeCtrl.SelectedTime = value.Start;
                EndTimeCtrl.SelectedTime = value.End;
            }
		}

		/// <summary>
		/// 検知の境界形状
		/// </summary>
        public Boundary Boundary
        {
            // The items are the display texts of the shapes the licence allows, so a licence that
            // skips a pair of shapes moves the others up; the selected text is mapped back to its
            // shape, and with nothing selected the index (-1) is cast.
            get
            {
                foreach ( Boundary b in Enum.GetValues( typeof( Boundary ) ) )
                {
                    if ( Layer.GetBoundaryDisplay( b ).Equals( BoundaryBox.SelectedItem ) ) return b;
                }
                return ( Boundary )BoundaryBox.SelectedIndex;
            }
            set { this.BoundaryBox.SelectedItem = Layer.GetBoundaryDisplay( value ); }
        }

		/// <summary>
		/// 反応幅
		/// </summary>
		public int Adjust
		{
			// The index is the margin itself, because item i is the display for value i, from 0 to
			// 50.
			get { return AdjustBox.SelectedIndex; }
            set { this.AdjustBox.SelectedIndex = value; }
		}

        // ダイアログボタンの種別
        Result m_Result = Result.CANCEL;

		/// <summary>
		/// コンストラクタ
		/// </summary>
        public LayerDialog(bool add_mode)
		{
            this.InitializeComponent();

            // ウィンドウスタイル
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;

            // 検知に使用できる境界形状
            if ( Availability.Get( App.License , BoolCaps.SPOT_DETECT_RECT ) )
            {
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.ExcludesRectangle ) );
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.InsideOfRectangle ) );
            }
            if ( Availability.Get( App.License , BoolCaps.SPOT_DETECT_ELIPSE ) )
            {
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.ExcludesEllipse ) );
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.InsideOfEllipse ) );
            }
            if ( Availability.Get( App.License , BoolCaps.SPOT_DETECT_POLYGON ) )
            {
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.ExcludesPolygon ) );
                this.BoundaryBox.Items.Add( Layer.GetBoundaryDisplay( Boundary.InsideOfPolygon ) );
            }

            // 「検知の境界形状」の表示有無
            if ( add_mode )
            {
                // When adding, the shape is chosen in the combo box, so BoundaryText is hidden.
                // When editing, only the combo box is hidden, so the shape is shown read-only.
                this.BoundaryText.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.BoundaryBox.Visibility = Visibility.Collapsed;
            }

            // 0～50
            for ( int i = 0 ; i <= 50 ; i ++ ) this.AdjustBox.Items.Add( Layer.GetAdjustDisplay( i ) );

			this.DataContext = this;
        }

        // ロード時
        void Window_Loaded( object sender , RoutedEventArgs e )
        {
            // ログ出力
            Log.Debug( "open" );

            // Shapes that exclude an area have no margin, so the margin row is hidden for them.
            // This check runs again whenever the selection changes.
            if ( this.Boundary == Boundary.ExcludesRectangle 
              || this.Boundary == Boundary.ExcludesEllipse
              || this.Boundary == Boundary.ExcludesPolygon  )
            {
                this.AdjustPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AdjustPanel.Visibility = Visibility.Visible;
            }
        }

        // ダイアログボックスを開く
        public Result ShowDialog( string caption )
        {
            this.Title = string.Format( "{0} - {1}" , caption , Assembly.GetEntryAssembly().GetName().Name );
            
            // The label is filled from the current Boundary just before showing, so Boundary must
            // be set before ShowDialog is called.
            this.BoundaryText.Text = Layer.GetBoundaryDisplay( this.Boundary );
            this.Caption = caption;

            base.ShowDialog();

            // Closing the window any way other than OK leaves the default CANCEL.
            return m_Result;
        }

        // OKボタンクリック
        void OkButton_Click( object sender , RoutedEventArgs e )
        {
            m_Result = Result.OK;

            this.Close();

            // ログ出力
            Log.Debug( "close" );
        }

        // キャンセルボタンクリック
        void CancelButton_Click( object sender , RoutedEventArgs e )
        {
            m_Result = Result.CANCEL;

            this.Close();
        }

        // コンボボックス選択変更時
        void BoundaryBox_SelectionChanged( object sender , SelectionChangedEventArgs e )
        {
            if ( this.Boundary == Boundary.ExcludesRectangle
              || this.Boundary == Boundary.ExcludesEllipse
              || this.Boundary == Boundary.ExcludesPolygon )
            {
                this.AdjustPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AdjustPanel.Visibility = Visibility.Visible;
            }
        }
	}
}
