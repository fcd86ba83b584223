/*
 * Edits the spot-detection settings of a camera: a list of rectangle, ellipse and polygon layers
 * that mark areas to include or exclude, plus default-mask and show-mask options. Enter copies the
 * camera's configuration into the check boxes and the m_Layers collection shown by ListLayer, and
 * Leave writes them back; the layer objects are shared, so edits to one layer reach the
 * configuration at once. DrawBackground paints a mask overlay onto a copy of the camera snapshot
 * and sets it as MaskCanvas's background, while Redraw sizes MaskCanvas to the video's aspect
 * ratio and lets each layer draw itself on it. Mouse handlers pick a layer by hit test, reshape it
 * while dragging and end the grab on release or leave, keeping list selection and each layer's
 * IsSelected flag in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Dorvoza {
    /// <summary>
    /// Page2 の相互作用ロジック
    /// </summary>
    public partial class Page2 : Page, IConfigPage {
        /// <summary>
        /// Camera whose Configuration.SpotDetection is edited; its Snapshot is read under
        /// m_Camera.Lock.
        /// </summary>
        Camera m_Camera;

        /// <summary>
        /// Working list shown in ListLayer; it holds the same Layer objects as the configuration,
        /// and its order and membership are written back in Leave.
        /// </summary>
        ObservableCollection<Layer> m_Layers = new ObservableCollection<Layer>();
        
        /// <summary>
        /// Current drag state; Status None means no layer is being moved or resized.
        /// </summary>
        GrabPoint m_Grab;

        public Page2(ref Camera camera) {
            InitializeComponent();
            m_Camera = camera;
            m_Grab = new GrabPoint();
            m_Grab.Status = GrabStatus.None;
            Enter();
        }

        public void Enter() {
            // 機能のチェック
            var License = App.License;
            // The spot check box is usable when the license allows at least one of the three
            // shapes.
            bool rect = Availability.Get(License, BoolCaps.SPOT_DETECT_RECT);
            bool ellipse = Availability.Get(License, BoolCaps.SPOT_DETECT_ELIPSE);
            bool polygon = Availability.Get(License, BoolCaps.SPOT_DETECT_POLYGON);
            EnableSpot.IsEnabled = rect || ellipse || polygon;

            // カメラ設置、レイヤーを表示
            EnableSpot.IsChecked = m_Camera.Configuration.SpotDetection.IsEnabled;
            // Default true checks DefaultNoMask, which leaves the area outside layers unmasked in
            // DrawBackground; DefaultMask is always its opposite.
            DefaultNoMask.IsChecked = m_Camera.Configuration.SpotDetection.Default;
            DefaultMask.IsChecked = !m_Camera.Configuration.SpotDetection.Default;
            ShowMask.IsChecked = m_Camera.Configuration.SpotDetection.ShowMask;

            // Clearing first keeps a repeated Enter from listing layers twice.
            m_Layers.Clear();
            foreach (var item in m_Camera.Configuration.SpotDetection.Layers) {
                m_Layers.Add(item);
            }
            ListLayer.DataContext = m_Layers;

            // レイヤー描画
            DrawBackground();
            // ボタン状態設定
            EnableButtons();
            // 有効無効
            EnableSpot_Click(this, null);
        }

        public void Leave() {
            m_Camera.Configuration.SpotDetection.IsEnabled = EnableSpot.IsChecked.Value;
            m_Camera.Configuration.SpotDetection.Default = DefaultNoMask.IsChecked.Value;
            m_Camera.Configuration.SpotDetection.ShowMask = ShowMask.IsChecked.Value;

            // Only order, additions and removals need copying here, since property edits were made
            // on the shared layer objects themselves.
            m_Camera.Configuration.SpotDetection.Layers.Clear();
            foreach (var layer in m_Layers) {
                m_Camera.Configuration.SpotDetection.Layers.Add(layer);
            }
        }
        //========================================================================================
        // 背景描画
        //
        //　二値化の閾値をバーに対応させ、加比重を閾値調整用に操作できるようにする。
        //----------------------------------------------------------------------------------------
        private double GetOpacity(Layer layer) {
            // 除外設定では閾値を調整しない
            if (layer.Reverse) {
                // Exclusion layers get no partial alpha; DrawBackground paints them opaque black
                // instead.
                return 0;
            }
            double sensitivity = 100.0*m_Camera.Configuration.Sensitivity;  // 1 ~ 99
            double baropacity = 100.0 - sensitivity;  // １～99 (等倍は50)

            double globalopacity = baropacity + layer.Adjust;
            globalopacity = Math.Max(0, Math.Min(100, globalopacity));

            // 0~100の抑え込んだ値からopacityを0.001(真っ黒)~1.0(真っ白)に変換する。
            if (globalopacity == 100) return 1.0d;

            // Example: Sensitivity 0.5 gives baropacity 50; Adjust 25 gives 75 and opacity 1 -
            // 50/75 ≈ 0.33, which DrawBackground turns into alpha 85; Adjust -10 gives 40 and a
            // negative result, clamped to 0. A clamped total of 0 also ends at 0, as the division
            // yields infinity or NaN and neither passes the test.
            double opacity = 1.0d - baropacity / globalopacity;
            return opacity > 0 ? opacity : 0;
        }

        /// <summary>
        /// Builds a transparent overlay the size of the snapshot, fills it by the default mask and
        /// each layer, blends it onto a copy of the snapshot and hands the result to WPF.
        /// </summary>
        private void DrawBackground() {
            // Mask is opaque black; show is fully transparent.
            System.Drawing.Color maskcolor = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            System.Drawing.Color showcolor = System.Drawing.Color.FromArgb(0, 0, 0, 0);

            Bitmap snap;
            // Only the size is read under the lock; the overlay is drawn without holding it.
            lock (m_Camera.Lock) {
                snap = new Bitmap(m_Camera.Snapshot.Width, m_Camera.Snapshot.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            Graphics graphics = Graphics.FromImage(snap);
            // SourceCopy makes fills replace pixels rather than blend, so a later layer overwrites
            // an earlier one where they overlap, and a transparent fill clears.
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.Clear(System.Drawing.Color.Transparent);

            // デフォルトで領域全体を塗りつぶす
            if (ShowMask.IsChecked.Value) {
                // With DefaultMask checked the whole frame starts opaque black and layers work
                // inside it; otherwise it starts transparent.
                System.Drawing.Color color = DefaultMask.IsChecked.Value ? maskcolor : showcolor;
                System.Drawing.Brush brush = new SolidBrush(color);
                graphics.FillRectangle(brush, 0, 0, snap.Width, snap.Height);
                brush.Dispose();

                DateTime now = DateTime.Now;
                // Only the time of day is compared with each layer's TimeRange; the date is
                // dropped.
                TimeSpan span = new TimeSpan(now.Hour, now.Minute, now.Second);

                // 不透明度を求める

                foreach (var layer in m_Layers) {
                    System.Drawing.Color c = maskcolor;
                    if (layer.Reverse) {
                        // A selected layer is drawn even outside its time range, so the one being
                        // edited stays visible.
                        if (layer.IsSelected) {
                            c = maskcolor;  // 色指定したレイヤー
                        }
                        else {
                            if (!layer.TimeRange.IsIn(span)) {
                                continue;   // 時間指定の外
                            }
                            c = maskcolor;
                        }
                    }
                    else {
                        // Because of SourceCopy, an include layer with alpha 0 clears its shape
                        // out of a default mask, and a higher alpha leaves it partly dark.
                        int alpha = (int)(255 * GetOpacity(layer));
                        if (layer.IsSelected) {
                            c = System.Drawing.Color.FromArgb(alpha, 0, 0, 0);  // 色指定したレイヤー
                        }
                        else {
                            if (!layer.TimeRange.IsIn(span)) {
                                continue;   // 時間指定の外
                            }
                            c = System.Drawing.Color.FromArgb(alpha, 0, 0, 0);
                        }
                    }

                    // レイヤー色で塗りつぶす
                    System.Drawing.Brush b = new SolidBrush(c);

                    // クラスで場合分けして描く

                    Type t = layer.GetType();

                    // Exact type comparison: a layer whose runtime type is none of the three gets
                    // no fill.
                    if (t == typeof(RectangleLayer)) {

                        Envelope env = layer.Envelope;
                        Rectangle rect = new Rectangle(env.X, env.Y, env.Width, env.Height);
                        graphics.FillRectangle(b, rect);

                    }
                    else if (t == typeof(EllipseLayer)) {

                        Envelope env = layer.Envelope;
                        Rectangle rect = new Rectangle(env.X, env.Y, env.Width, env.Height);
                        graphics.FillEllipse(b, rect);
                    }
                    else if (t == typeof(PolygonLayer)) {
                        PointF[] points = new PointF[layer.Vertexes.Count];
                        int index = 0;
                        foreach (Vertex v in layer.Vertexes) {
                            points[index] = v.PointF;
                            index++;
                        }

                        // Winding fills by nonzero winding rather than even-odd alternation.
                        graphics.FillPolygon(b, points, FillMode.Winding);
                    }
                    b.Dispose();
                }
            }
            graphics.Dispose();

            Bitmap back;
            lock (m_Camera.Lock) {
                // Drawing happens on this copy, so the camera's own snapshot is left untouched.
                back = (Bitmap)m_Camera.Snapshot.Clone();
            }

            // 背景上にマスクを描き込む
            Graphics g = Graphics.FromImage(back);
            // SourceOver blends the overlay's alpha over the snapshot instead of replacing it.
            g.CompositingMode = CompositingMode.SourceOver;
            g.DrawImage(snap, 0, 0);
            g.Dispose();

            ImageBrush ib = new ImageBrush();
            using (MemoryStream ms = new MemoryStream()) {
                // The System.Drawing bitmap becomes a WPF image by encoding it as BMP in memory;
                // OnLoad decodes at once, so the stream can be disposed when the using block ends.
                back.Save(ms, ImageFormat.Bmp);
                ms.Seek(0, SeekOrigin.Begin);
                ib.ImageSource = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            snap.Dispose();
            back.Dispose();
            MaskCanvas.Background = ib;
        }

        private void DefaultMask_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Only the overlay depends on this choice, so only the background is repainted.
            DrawBackground();
        }

        private void ShowMask_Click(object sender, System.Windows.RoutedEventArgs e) {
            DrawBackground();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // 640*360を320*180にして右側にレイヤーを設置するようにした
            double remain = ActualHeight - Splitter.ActualHeight - EnableSpot.ActualHeight - 320;
            // If the page is shorter than these parts together, the row gets no height, since
            // GridLength rejects a negative one.
            PagePanel.RowDefinitions[2].Height = new System.Windows.GridLength(Math.Max(0, remain), System.Windows.GridUnitType.Pixel); 
        }

        private void ListLayer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            GridView view = ListLayer.View as GridView;
            if (view == null) {
                return;
            }

            double width = ListLayer.ActualWidth;
            int index;
            foreach (GridViewColumn column in view.Columns) {
                index = view.Columns.IndexOf(column);
                switch (index) {
                // Columns 0 to 3 take 30, 20, 20 and 20 percent of the list width; any further
                // column keeps its width. Example: 500 wide gives 150, 100, 100 and 100.
                case 0: column.Width = width * 0.3; break;
                case 1: column.Width = width * 0.2; break;
                case 2: column.Width = width * 0.2; break;
                case 3: column.Width = width * 0.2; break;
                }
            }
        }

        private void EnableSpot_Click(object sender, System.Windows.RoutedEventArgs e) {
            bool enable = EnableSpot.IsChecked.Value;
            // The flag goes to the configuration at once, not only in Leave.
            m_Camera.Configuration.SpotDetection.IsEnabled = enable;

            ControlPanel.IsEnabled = enable;
            CanvasPanel.IsEnabled = enable;
            MaskCanvas.Opacity = enable ? 1 : 0.4;

            if (!enable) {
                // レイヤー未選択および状態に戻す
                ListLayer.Background = FindResource("ControlBgColor") as SolidColorBrush;
                // With editing off, nothing stays selected or highlighted.
                ListLayer.SelectedIndex = -1;
                foreach (var item in m_Layers) {
                    item.IsSelected = false;
                }
                Redraw();
            }

            EnableButtons();
        }

        private void EnableButtons() {
            Layer selected = ListLayer.SelectedItem as Layer;
            bool active = selected != null;

            LayerAdd.IsEnabled = true;
            LayerModify.IsEnabled = active;
            LayerCopy.IsEnabled = active;
            LayerDelete.IsEnabled = active;
            // Up is off for the first row and Down for the last, which keeps the swap handlers'
            // index - 1 and index + 1 inside the list.
            LayerUp.IsEnabled = active && (ListLayer.SelectedIndex > 0);
            LayerDown.IsEnabled = active && (ListLayer.SelectedIndex < (ListLayer.Items.Count - 1));
        }

        private void LayerAdd_Click(object sender, System.Windows.RoutedEventArgs e) {
            int width = m_Camera.VideoWidth;
            int height = m_Camera.VideoHeight;

            // デフォルトサイズ
            int defaultwidth  = width / 5;
            int defaultheight = height / 5;

            // Example: a 640×360 video gives a 128×72 rectangle at x 256 + [-32, 31] and y 144 +
            // [-18, 17], as Random.Next's upper bound is exclusive.
            Random rand = new Random(DateTime.Now.Millisecond);

            // 画面中心に配置する
            int px = (width - defaultwidth) / 2 + rand.Next(-(width / 20), (width / 20));
            int py = (height - defaultheight) / 2 + rand.Next(-(height / 20), (height/20));

            Envelope env = new Envelope(px, py, defaultwidth, defaultheight);

            // デフォルトレイヤー
            Layer layer = new RectangleLayer(env, true);

            // The rectangle only supplies the dialog's starting values; after OK it is replaced by
            // a layer of the chosen boundary over the same envelope, and it stays only if the
            // boundary matches none of the six cases.
            LayerDialog dlg = new LayerDialog(true);
            dlg.Boundary = layer.Boundary;
            dlg.TimeRange = layer.TimeRange;
            dlg.Adjust = layer.Adjust;
            if (dlg.ShowDialog("領域追加") == LayerDialog.Result.OK) {
                switch (dlg.Boundary) {
                case Boundary.InsideOfRectangle: layer = new RectangleLayer(env, false); break;
                case Boundary.ExcludesRectangle: layer = new RectangleLayer(env, true); break;
                case Boundary.InsideOfEllipse:   layer = new EllipseLayer(env, false); break;
                case Boundary.ExcludesEllipse:   layer = new EllipseLayer(env, true); break;
                case Boundary.InsideOfPolygon:   layer = new PolygonLayer(env, false); break;
                case Boundary.ExcludesPolygon:   layer = new PolygonLayer(env, true); break;
                }

                layer.TimeRange = dlg.TimeRange;
                layer.Adjust = dlg.Adjust;

                // 新規レイヤー状態に更新する
                layer.IsSelected = true;
                // A new layer goes right after the selected one, or at the end when nothing is
                // selected.
                if (ListLayer.SelectedItem == null) {
                    m_Layers.Add(layer);
                }
                else {
                    m_Layers.Insert(ListLayer.SelectedIndex + 1, layer);
                }
                ListLayer.SelectedItem = layer;
                Redraw();
                DrawBackground();
            }
        }

        private void LayerModify_Click(object sender, System.Windows.RoutedEventArgs e) {
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer == null) {
                return;
            }

            LayerDialog dlg = new LayerDialog(false);
            dlg.Boundary = layer.Boundary;
            dlg.TimeRange = layer.TimeRange;
            dlg.Adjust = layer.Adjust;
            if (dlg.ShowDialog("領域変更") == LayerDialog.Result.OK) {
                // Only TimeRange and Adjust are taken back; the layer's shape type is not changed
                // here.
                layer.TimeRange = dlg.TimeRange;
                layer.Adjust = dlg.Adjust;
                // Refresh makes the list re-read the edited layer's values.
                ListLayer.Items.Refresh();
                DrawBackground();
            }
        }

        private void LayerCopy_Click(object sender, System.Windows.RoutedEventArgs e) {
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer == null) {
                return;
            }
            // The clone is a separate layer, placed right after the original and selected.
            Layer copy = layer.Clone();
            m_Layers.Insert(ListLayer.SelectedIndex + 1, copy);
            ListLayer.SelectedItem = copy;
        }

        private void LayerDelete_Click(object sender, System.Windows.RoutedEventArgs e) {
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer == null) {
                return;
            }

            int index = ListLayer.SelectedIndex;
            m_Layers.Remove(layer);

            if (m_Layers.Count > 0) {
                // Example: deleting index 2 of 4 selects index 1; deleting index 0 selects the new
                // index 0; an emptied list selects nothing.
                if (index > 0) {
                    index--;
                }
                ListLayer.SelectedIndex = index;
                m_Layers[index].IsSelected = true;
            }

            EnableButtons();
        }

        private void LayerDown_Click(object sender, System.Windows.RoutedEventArgs e) {
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer == null) {
                return;
            }

            // 下げるほど順序はあるようでなさそうなので、ただ入れ替えるだけでOK

            int index = ListLayer.SelectedIndex;
            // Swaps with the next row and moves the selection along; EnableButtons keeps this off
            // for the last row.
            Layer temp = m_Layers[index];
            m_Layers[index] = m_Layers[index + 1];
            m_Layers[index + 1] = temp;

            ListLayer.SelectedIndex = index + 1;
        }

        private void LayerUp_Click(object sender, System.Windows.RoutedEventArgs e) {
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer == null) {
                return;
            }

            int index = ListLayer.SelectedIndex;
            Layer temp = m_Layers[index];
            m_Layers[index] = m_Layers[index - 1];
            m_Layers[index - 1] = temp;

            ListLayer.SelectedIndex = index - 1;
        }

        private void ListLayer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // 選択状態を更新
            foreach (var item in m_Layers) {
                item.IsSelected = false;
            }
            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer != null) {
                layer.IsSelected = true;
            }

            Redraw();
            DrawBackground();
            EnableButtons();
        }
        
        private void CanvasPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            Redraw();
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e) {
            System.Windows.Point logical = e.GetPosition(MaskCanvas);
            double scale = GetLogicalToPhysicalRatio();

            foreach (var layer in m_Layers) {
                layer.IsSelected = false;
            }

            bool grab = false;

            Layer selected = ListLayer.SelectedItem as Layer;
            // The search starts at the selected layer, or the last one when none is selected, and
            // walks backwards with wraparound, testing each layer once. Example: 4 layers with
            // index 1 selected are tested in order 1, 0, 3, 2. With no layers the loop never runs
            // and nothing is grabbed.
            int index = selected != null ? ListLayer.SelectedIndex : m_Layers.Count - 1;
            for (int i = 0; i < m_Layers.Count; i++) {
                if (m_Layers[index].IsGrabable(logical, scale)) {
                    grab = true;
                    break;
                }
                index--;
                if (index < 0) {
                    index = m_Layers.Count - 1;
                }
            }

            if (grab) {
                m_Layers[index].IsSelected = true;
                ListLayer.SelectedIndex = index;
                // The returned grab point records which handle was hit and drives the cursor and
                // later Reshape calls.
                m_Grab = m_Layers[index].Grab(logical, scale);
                MaskCanvas.Cursor = SelectCursor(m_Grab);
                // Capture keeps move and up events coming to MaskCanvas while the drag passes its
                // edge.
                Mouse.Capture(MaskCanvas);
            }
            else {
                ListLayer.SelectedIndex = -1;
                m_Grab.Status = GrabStatus.None;
                MaskCanvas.Cursor = SelectCursor(m_Grab);
            }

            Redraw();

            e.Handled = true;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e) {
            System.Windows.Point logical = e.GetPosition(MaskCanvas);
            double scale = GetLogicalToPhysicalRatio();

            Layer layer = ListLayer.SelectedItem as Layer;
            if (layer != null) {
                // While a grab is active the layer is reshaped; otherwise the cursor only shows
                // which handle is under the pointer.
                if (m_Grab.Status != GrabStatus.None) {
                    // Reshape returns the updated grab point, kept for the next move.
                    m_Grab = layer.Reshape(m_Grab, logical, scale);
                    MaskCanvas.Cursor = SelectCursor(m_Grab);
                    Redraw();
                }
                else {

                    GrabPoint grabpoint = layer.GetGrab(logical, scale);
                    MaskCanvas.Cursor = SelectCursor(grabpoint);
                }
            }

            e.Handled = true;
        }

        private void Canvas_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the canvas ends any drag, like releasing the button.
            m_Grab.Status = GrabStatus.None;

            // グラブリストを初期化
            foreach (var layer in m_Layers) {
                layer.Ungrab();
            }
            e.Handled = true;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e) {
            // Releases the capture taken in Canvas_MouseDown.
            Mouse.Capture(null);

            m_Grab.Status = GrabStatus.None;
            // グラブリストを初期化
            foreach (var layer in m_Layers) {
                layer.Ungrab();
            }

            e.Handled = true;
        }

        //===================================================================================================================
        // レイヤー系
        //-------------------------------------------------------------------------------------------------------------------

        private void Redraw() {
            Bitmap video;
            lock (m_Camera.Lock) {
                video = m_Camera.Snapshot;
            }

            double canvasw = CanvasPanel.ActualWidth;
            double canvash = CanvasPanel.ActualHeight;
            double canvasratio = canvasw / canvash;

            double vw = video.Width;
	        double vh = video.Height;
            double videoratio = vw / vh;

            double w = canvasw;
            double h = canvash;
            // Fits the video into the panel at its own aspect ratio. Example: a 400×300 panel and
            // 640×360 video keep w 400 and give h 225 and scale 0.625; an 800×300 panel gives w ≈
            // 533 and scale ≈ 0.83.
            if (canvasratio > videoratio) {
                w = h * videoratio;
            }
            else {
                h = w / videoratio;
            }
            double scale = w / vw;

            MaskCanvas.Width = w;
            MaskCanvas.Height = h;

            // Layers add their shapes fresh on each redraw, so old ones are removed first.
            MaskCanvas.Children.Clear();
            DrawBackground();

            if (m_Layers.Count == 0) {
				// The index arithmetic below would read an empty list.
				return;		// エラー防止
			}

            // Ｗｉｎｄｏｗのコントロールは逆順に並ぶので、Zorderの逆順に描画する

            // 下移動した場合にSelectd＋１が最初、その次がSelectedは同じなのでSelected-1となる
            int index = ListLayer.SelectedIndex;
            // The first layer drawn is the one before the selection, walking backwards with
            // wraparound, so the selected layer is drawn last. Example: 4 layers with index 1
            // selected draw 0, 3, 2, 1; with none selected the last layer comes last.
            if (index == -1) {
                index = m_Layers.Count - 1;
            }
            index--;
            if (index == -1) {
                index = m_Layers.Count - 1;
            }

            for (int i = 0; i < m_Layers.Count; i++) {
                Layer layer = m_Layers[index];
                // Redraws come often, so the handler is taken off before it is added again and
                // each layer keeps one.
                layer.MouseUp -= Layer_MouseUp;
                layer.MouseUp += Layer_MouseUp;
                layer.Draw(MaskCanvas, scale);
                index--;
                if (index == -1) {
                    index = m_Layers.Count - 1;
                }
            }

            MaskCanvas.ClipToBounds = true;
        }

        /// <summary>
        /// A layer's MouseUp ignores the event args and ends the drag.
        /// </summary>
        private void Layer_MouseUp(object o, EventArgs e) {
            Canvas_MouseUp(o, null);
        }

        /// <summary>
        /// Repeats Redraw's fit computation, so hit tests use the same scale the layers were drawn
        /// with; both must change together.
        /// </summary>
        private double GetLogicalToPhysicalRatio() {
            Bitmap video;
            lock (m_Camera.Lock) {
                video = m_Camera.Snapshot;
            }

            double canvasw = CanvasPanel.ActualWidth;
            double canvash = CanvasPanel.ActualHeight;
            double canvasratio = canvasw / canvash;

            double vw = video.Width;
            double vh = video.Height;
            double videoratio = vw / vh;

            double w = canvasw;
            double h = canvash;
            if (canvasratio > videoratio) {
                w = h * videoratio;
            }
            else {
                h = w / videoratio;
            }

            return w / vw;
        }

        private Cursor SelectCursor(GrabPoint grab) {
            // Corners get diagonal cursors, sides straight ones, and the inside a move cursor.
            switch (grab.Status) {
                case GrabStatus.TopLeft: return Cursors.SizeNWSE;
                case GrabStatus.TopRight: return Cursors.SizeNESW;
                case GrabStatus.BottomRight: return Cursors.SizeNWSE;
                case GrabStatus.BottomLeft: return Cursors.SizeNESW;
                case GrabStatus.Top: return Cursors.SizeNS;
                case GrabStatus.Right: return Cursors.SizeWE;
                case GrabStatus.Bottom: return Cursors.SizeNS;
                case GrabStatus.Left: return Cursors.SizeWE;
                case GrabStatus.Vertex: {
                        // A resource that is not a TextBlock falls back to Arrow; FindResource
                        // throws if the key is missing.
                        TextBlock t = FindResource("CursorPinch") as TextBlock;
                        if (t != null) {
                            return t.Cursor;
                        }
                    }
                    return Cursors.Arrow;
                case GrabStatus.Edge: {
                        TextBlock t = FindResource("CursorMagicwand") as TextBlock;
                        if (t != null) {
                            return t.Cursor;
                        }
                    }
                    return Cursors.Arrow;
                case GrabStatus.Inside: return Cursors.SizeAll;
                default: return Cursors.Arrow;
            }
        }
    }
}
