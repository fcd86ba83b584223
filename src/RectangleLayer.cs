/*
 * Implements a rectangular Layer. Its Envelope is stored in image units, and every method takes rr
 * to scale it to canvas units. The boundary is either the inside or the outside of the rectangle.
 * Grab and Reshape pass to the base envelope helpers, and Draw renders the outline plus four
 * corner handles when the layer is selected.
 */
namespace Dorvoza {
  public class RectangleLayer : Layer {
    public RectangleLayer() : this(new Envelope(), false) {
    }
    public RectangleLayer(int x, int y, int w, int h, bool reverse = false) : this(new Envelope(x, y, w, h), reverse) {
    }
    public RectangleLayer(Envelope envelope, bool reverse = false) {
      // reverse selects ExcludesRectangle, meaning the area outside the rectangle is the active region.
      Boundary = (reverse) ? Boundary.ExcludesRectangle : Boundary.InsideOfRectangle;
      Envelope = envelope;
    }

    public override Layer Clone() {
      // Boundary is passed as false here and then overwritten from this layer, so the clone keeps
      // an ExcludesRectangle boundary too.
      var ret = new RectangleLayer(m_Envelope.Clone(), false);
      ret.Boundary  = this.Boundary;
      ret.TimeRange = this.TimeRange.Clone();
      ret.Adjust    = this.Adjust;

      return ret;
    }

    /// <summary>
    /// The left and top edges count as inside; the right and bottom edges do not. Example: X=10,
    /// Width=20, rr=2 gives canvas x from 20 up to but not including 60, so a point at 60 is
    /// outside. Boundary is not consulted here.
    /// </summary>
    public override bool IsInside(System.Windows.Point point, double rr) {
      double x = Envelope.X * rr;
      double y = Envelope.Y * rr;
      double ex = (Envelope.X + Envelope.Width) * rr;
      double ey = (Envelope.Y + Envelope.Height) * rr;
      return point.X >= x && point.X < ex && point.Y >= y && point.Y < ey;
    }

    public override GrabPoint GetGrab(System.Windows.Point point, double rr) {
      return GetGrabOfEnvelope(point, rr);
    }
    
    public override bool IsGrabable(System.Windows.Point point, double rr) {
      var status = GetGrab(point, rr).Status;
      // A hit on any edge, corner or the interior counts as grabbable; any other status from
      // GetGrab does not.
      return status == GrabStatus.Top ||
             status == GrabStatus.Right ||
             status == GrabStatus.Bottom ||
             status == GrabStatus.Left ||
             status == GrabStatus.TopLeft ||
             status == GrabStatus.TopRight ||
             status == GrabStatus.BottomRight ||
             status == GrabStatus.BottomLeft ||
             status == GrabStatus.Inside;
    }

    public override GrabPoint Grab(System.Windows.Point point, double rr) {
      var ret = GetGrab(point, rr);
      // A press that misses the shape clears IsGrabbed, so a new press never carries a stale grab
      // forward.
      IsGrabbed = ret.Status != GrabStatus.None;
      
      return ret;
    }
    
    public override GrabPoint Reshape(GrabPoint grab, System.Windows.Point point_new, double rr) {
      return ReshapeEnvelope(grab, point_new, rr);
    }

    /// <summary>
    /// Each call appends new shapes to canvas.Children and removes none, so repeated calls on the
    /// same canvas stack copies.
    /// </summary>
    public override void Draw(System.Windows.Controls.Canvas canvas, double rr) {
      // 選択された時は、赤色で表示
      var brush = IsSelected ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;

      // オブジェクトの描画
      var gray = new System.Windows.Shapes.Rectangle();
      gray.Stroke          = brush;
      gray.StrokeThickness = 1;
      gray.Width           = Envelope.Width * rr;
      gray.Height          = Envelope.Height * rr;
      System.Windows.Controls.Canvas.SetLeft(gray, Envelope.X * rr);
      System.Windows.Controls.Canvas.SetTop(gray, Envelope.Y * rr);
      canvas.Children.Add(gray);      

      // 選択時のみ、頂点にグラブ用オブジェクトの描画
      if (!IsSelected) return;
      var vs = new Vertex[] { Envelope.TopLeft, Envelope.TopRight, Envelope.BottomRight, Envelope.BottomLeft};
      // These offsets shift each 5-pixel handle one pixel toward the rectangle's interior.
      // Example: TopLeft at (10,10) with rr=1 gives left 10-3+1=8, so the handle spans 8 to 13.
      // BottomRight at (30,30) gives 27, so it spans 27 to 32.
      var dd = new System.Windows.Point[] { new System.Windows.Point(1, 1), new System.Windows.Point(0, 1), new System.Windows.Point(0, 0), new System.Windows.Point(1, 0) };
      int n = 0;
      foreach (var v in vs) {
        var red = new System.Windows.Shapes.Rectangle();
        red.StrokeThickness = 3;
        red.Stroke          = brush;
        red.Width           = 5;
        red.Height          = 5;
        canvas.Children.Add(red);
        System.Windows.Controls.Canvas.SetLeft(red, v.X * rr - 3 + dd[n].X);
        System.Windows.Controls.Canvas.SetTop(red, v.Y * rr - 3 + dd[n].Y);
        n++;
      }
    }
  }
}
