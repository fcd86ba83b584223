/*
 * Ellipse layer that reuses the rectangle layer's envelope handling, and hit-tests and draws the
 * ellipse inscribed in the envelope at the display scale rr; a reversed layer gets the excluding
 * boundary.
 */
namespace Dorvoza {
  /// <summary>
  /// Elliptic area inscribed in the envelope; grabbed and reshaped through the envelope like a
  /// rectangle, whose frame and handles are drawn while selected.
  /// </summary>
  public class EllipseLayer : RectangleLayer {
    public EllipseLayer() : this(new Envelope(), false) {
    }
    public EllipseLayer(Envelope envelope, bool reverse = false) : base(envelope, reverse) {
      Boundary = (reverse) ? Boundary.ExcludesEllipse : Boundary.InsideOfEllipse;
    }

    public override Layer Clone() {
      var ret = new EllipseLayer(m_Envelope.Clone(), false);
      // Boundary is copied after construction, so a clone keeps ExcludesEllipse even though it is
      // built with reverse false.
      ret.Boundary  = this.Boundary;
      ret.TimeRange = this.TimeRange.Clone();
      ret.Adjust    = this.Adjust;

      return ret;
    }

    /// <summary>
    /// Normalizes the point against the scaled centre and radii and tests strictly below 1;
    /// envelope (10, 20, 100, 50) at rr 2 gives centre (120, 90) and radii 100 and 50, so a point
    /// on the edge counts as outside.
    /// </summary>
    public override bool IsInside(System.Windows.Point point, double rr) {
      double rx = Envelope.Width * rr / 2;
      double ry = Envelope.Height * rr / 2;
      double dx = (point.X - Envelope.X * rr - rx) / rx;
      double dy = (point.Y - Envelope.Y * rr - ry) / ry;
      return dx * dx + dy * dy < 1;
    }

    public override void Draw(System.Windows.Controls.Canvas canvas, double rr) {
      var ellipse = new System.Windows.Shapes.Ellipse();
      ellipse.Stroke          = IsSelected ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
      ellipse.StrokeThickness = 1;
      ellipse.Width           = Envelope.Width * rr;
      ellipse.Height          = Envelope.Height * rr;
      System.Windows.Controls.Canvas.SetLeft(ellipse, Envelope.X * rr);
      System.Windows.Controls.Canvas.SetTop(ellipse, Envelope.Y * rr);
      canvas.Children.Add(ellipse);

      // 選択時のみ、外接矩形とグラブ用オブジェクトを描画
      if (IsSelected) base.Draw(canvas, rr);
    }
  }
}
