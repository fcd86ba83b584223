// SKELETON: to be completed (issue 2, layers)
using System;
namespace Dorvoza {
  public abstract class Layer {
    public delegate void MouseUpEventHandler(object sender, EventArgs e);
    public event MouseUpEventHandler MouseUp;
    public Boundary Boundary { get; set; }
    public TimeRange TimeRange { get; set; }
    public int Adjust { get; set; }
    public bool Reverse { get { return false; } }
    public bool IsSelected { get; set; }
    public bool IsGrabbed { get; set; }
    protected Envelope m_Envelope;
    public Envelope Envelope { get { return m_Envelope; } set { m_Envelope = value; } }
    public System.Collections.Generic.List<Vertex> Vertexes { get; set; }
    public abstract Layer Clone();
    public abstract bool IsInside(System.Windows.Point point, double rr);
    public abstract GrabPoint GetGrab(System.Windows.Point point, double rr);
    public abstract bool IsGrabable(System.Windows.Point point, double rr);
    public abstract GrabPoint Grab(System.Windows.Point point, double rr);
    public abstract GrabPoint Reshape(GrabPoint grab, System.Windows.Point point_new, double rr);
    public abstract void Draw(System.Windows.Controls.Canvas canvas, double rr);
    public void Ungrab() { IsGrabbed = false; if (MouseUp != null) MouseUp(this, EventArgs.Empty); }
    protected GrabPoint GetGrabOfEnvelope(System.Windows.Point point, double rr) { throw new NotImplementedException(); }
    protected GrabPoint ReshapeEnvelope(GrabPoint grab, System.Windows.Point point_new, double rr) { throw new NotImplementedException(); }
    public static string GetBoundaryDisplay(Boundary b) { return b.ToString(); }
    public static string GetAdjustDisplay(int a) { return a.ToString(); }
  }
  public class Envelope {
    public int X { get; set; } public int Y { get; set; } public int Width { get; set; } public int Height { get; set; }
    public Envelope() { } public Envelope(int x, int y, int w, int h) { X = x; Y = y; Width = w; Height = h; }
    public Envelope Clone() { return new Envelope(X, Y, Width, Height); }
    public Vertex TopLeft { get { return new Vertex(); } } public Vertex TopRight { get { return new Vertex(); } }
    public Vertex BottomRight { get { return new Vertex(); } } public Vertex BottomLeft { get { return new Vertex(); } }
  }
  public class Vertex { public int X { get; set; } public int Y { get; set; } public System.Drawing.PointF PointF { get { return new System.Drawing.PointF(X, Y); } } }
  public class GrabPoint { public GrabStatus Status { get; set; } }
  public class EllipseLayer : RectangleLayer { public EllipseLayer() { } public EllipseLayer(Envelope e, bool r) : base(e, r) { } }
  public class PolygonLayer : RectangleLayer { public PolygonLayer() { } public PolygonLayer(Envelope e, bool r) : base(e, r) { } }
}
