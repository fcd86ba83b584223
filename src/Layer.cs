using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorvoza {
  /// <summary>
  /// A detection mask area of the image with its time range and threshold adjustment. Coordinates
  /// are unscaled image pixels; hit tests and drawing take the display ratio rr.
  /// </summary>
  public abstract class Layer {
    public delegate void MouseUpEventHandler(object sender, EventArgs e);
    public event MouseUpEventHandler MouseUp;

    /// <summary>
    /// Grab tolerance in display pixels, the size of the handles drawn on the corners.
    /// </summary>
    protected const double GRAB = 5;

    [XmlAttribute("Boundary")]
    public Boundary Boundary { get; set; }
    public TimeRange TimeRange { get; set; }
    /// <summary>
    /// 0 to 50, added to the detection threshold inside the area.
    /// </summary>
    [XmlAttribute("Adjust")]
    public int Adjust { get; set; }

    /// <summary>
    /// True for the Excludes* boundaries, whose area is masked out of detection.
    /// </summary>
    [XmlIgnore]
    public bool Reverse {
      get {
        return Boundary == Boundary.ExcludesRectangle || Boundary == Boundary.ExcludesEllipse || Boundary == Boundary.ExcludesPolygon;
      }
    }
    [XmlIgnore]
    public bool IsSelected { get; set; }
    [XmlIgnore]
    public bool IsGrabbed { get; set; }

    protected Envelope m_Envelope;
    public Envelope Envelope {
      get { return m_Envelope; }
      set { m_Envelope = value; }
    }
    public List<Vertex> Vertexes { get; set; }

    protected Layer() {
      TimeRange = new TimeRange();
      Vertexes  = new List<Vertex>();
    }

    public abstract Layer Clone();
    public abstract bool IsInside(System.Windows.Point point, double rr);
    public abstract GrabPoint GetGrab(System.Windows.Point point, double rr);
    public abstract bool IsGrabable(System.Windows.Point point, double rr);
    public abstract GrabPoint Grab(System.Windows.Point point, double rr);
    public abstract GrabPoint Reshape(GrabPoint grab, System.Windows.Point point_new, double rr);
    public abstract void Draw(System.Windows.Controls.Canvas canvas, double rr);

    public void Ungrab() {
      IsGrabbed = false;
    }

    /// <summary>
    /// Corners first, then edges within GRAB of the envelope, then the inside by IsInside.
    /// </summary>
    protected GrabPoint GetGrabOfEnvelope(System.Windows.Point point, double rr) {
      var ret = new GrabPoint(GrabStatus.None, point);
      double l = m_Envelope.X * rr;
      double t = m_Envelope.Y * rr;
      double r = (m_Envelope.X + m_Envelope.Width) * rr;
      double b = (m_Envelope.Y + m_Envelope.Height) * rr;
      bool inx = point.X > l - GRAB && point.X < r + GRAB;
      bool iny = point.Y > t - GRAB && point.Y < b + GRAB;
      bool left   = iny && Math.Abs(point.X - l) <= GRAB;
      bool right  = iny && !left && Math.Abs(point.X - r) <= GRAB;
      bool top    = inx && Math.Abs(point.Y - t) <= GRAB;
      bool bottom = inx && !top && Math.Abs(point.Y - b) <= GRAB;
      ret.Status = Compose(top, bottom, left, right);
      if (ret.Status == GrabStatus.None && IsInside(point, rr)) {
        ret.Status = GrabStatus.Inside;
      }
      return ret;
    }

    /// <summary>
    /// Moves the grabbed edges or, for Inside, the whole envelope. An edge dragged past the opposite
    /// one swaps with it, and the returned grab holds the handle now under the pointer.
    /// </summary>
    protected GrabPoint ReshapeEnvelope(GrabPoint grab, System.Windows.Point point_new, double rr) {
      var s = grab.Status;
      if (s == GrabStatus.Inside) {
        int dx = (int)Math.Round((point_new.X - grab.Start.X) / rr);
        int dy = (int)Math.Round((point_new.Y - grab.Start.Y) / rr);
        m_Envelope.X += dx;
        m_Envelope.Y += dy;
        // Only the moved whole pixels are taken off, so slow drags still add up.
        grab.Start = new System.Windows.Point(grab.Start.X + dx * rr, grab.Start.Y + dy * rr);
        return grab;
      }
      bool left   = s == GrabStatus.Left || s == GrabStatus.TopLeft || s == GrabStatus.BottomLeft;
      bool right  = s == GrabStatus.Right || s == GrabStatus.TopRight || s == GrabStatus.BottomRight;
      bool top    = s == GrabStatus.Top || s == GrabStatus.TopLeft || s == GrabStatus.TopRight;
      bool bottom = s == GrabStatus.Bottom || s == GrabStatus.BottomLeft || s == GrabStatus.BottomRight;
      int px = (int)Math.Round(point_new.X / rr);
      int py = (int)Math.Round(point_new.Y / rr);
      int l = m_Envelope.X, t = m_Envelope.Y;
      int r = l + m_Envelope.Width, b = t + m_Envelope.Height;
      if (left) l = px;
      if (right) r = px;
      if (top) t = py;
      if (bottom) b = py;
      if (l > r) { int w = l; l = r; r = w; bool f = left; left = right; right = f; }
      if (t > b) { int w = t; t = b; b = w; bool f = top; top = bottom; bottom = f; }
      m_Envelope.X = l;
      m_Envelope.Y = t;
      m_Envelope.Width  = r - l;
      m_Envelope.Height = b - t;
      grab.Status = Compose(top, bottom, left, right);
      grab.Start = point_new;
      return grab;
    }

    static GrabStatus Compose(bool top, bool bottom, bool left, bool right) {
      if (top) return left ? GrabStatus.TopLeft : right ? GrabStatus.TopRight : GrabStatus.Top;
      if (bottom) return left ? GrabStatus.BottomLeft : right ? GrabStatus.BottomRight : GrabStatus.Bottom;
      return left ? GrabStatus.Left : right ? GrabStatus.Right : GrabStatus.None;
    }

    /// <summary>
    /// 境界形状の表示テキスト
    /// </summary>
    public static string GetBoundaryDisplay(Boundary boundary) {
      switch (boundary) {
      case Boundary.ExcludesRectangle: return "矩形領域を除外";
      case Boundary.InsideOfRectangle: return "矩形領域内を検知";
      case Boundary.ExcludesEllipse:   return "楕円領域を除外";
      case Boundary.InsideOfEllipse:   return "楕円領域内を検知";
      case Boundary.ExcludesPolygon:   return "多角形領域を除外";
      case Boundary.InsideOfPolygon:   return "多角形領域内を検知";
      default: return boundary.ToString();
      }
    }

    /// <summary>
    /// 反応幅の表示テキスト: "0", "+1" ... "+50"
    /// </summary>
    public static string GetAdjustDisplay(int adjust) {
      return adjust.ToString("+0;-0;0");
    }
  }
}
