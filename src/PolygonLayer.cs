using System;
using System.Collections.Generic;

namespace Dorvoza {
  /// <summary>
  /// Polygonal area given by Vertexes; the envelope is kept as their bounding box. A vertex is
  /// dragged alone, a press on an edge adds a vertex there, and the inside moves the whole shape.
  /// </summary>
  public class PolygonLayer : Layer {
    /// <summary>
    /// For XML: the vertices come from the file, so none are made here.
    /// </summary>
    public PolygonLayer() {
      Boundary = Boundary.InsideOfPolygon;
      Envelope = new Envelope();
    }
    public PolygonLayer(Envelope envelope, bool reverse = false) {
      Boundary = (reverse) ? Boundary.ExcludesPolygon : Boundary.InsideOfPolygon;
      Envelope = envelope;
      Vertexes = new List<Vertex> { envelope.TopLeft, envelope.TopRight, envelope.BottomRight, envelope.BottomLeft };
    }

    public override Layer Clone() {
      var ret = new PolygonLayer(m_Envelope.Clone(), false);
      ret.Vertexes  = Vertexes.ConvertAll(v => new Vertex(v.X, v.Y));
      ret.Boundary  = this.Boundary;
      ret.TimeRange = this.TimeRange.Clone();
      ret.Adjust    = this.Adjust;

      return ret;
    }

    /// <summary>
    /// Non-zero winding, the rule the mask is filled with in Page2, so the loops of a crossed
    /// polygon count as inside.
    /// </summary>
    public override bool IsInside(System.Windows.Point point, double rr) {
      int winding = 0;
      for (int i = 0; i < Vertexes.Count; i++) {
        Vertex a = Vertexes[i];
        Vertex b = Vertexes[(i + 1) % Vertexes.Count];
        double ax = a.X * rr, ay = a.Y * rr, bx = b.X * rr, by = b.Y * rr;
        double cross = (bx - ax) * (point.Y - ay) - (point.X - ax) * (by - ay);
        if (ay <= point.Y) {
          if (by > point.Y && cross > 0) winding++;
        }
        else if (by <= point.Y && cross < 0) {
          winding--;
        }
      }
      return winding != 0;
    }

    /// <summary>
    /// A vertex within GRAB, then an edge within GRAB (Index is its first vertex), then the inside.
    /// </summary>
    public override GrabPoint GetGrab(System.Windows.Point point, double rr) {
      var ret = new GrabPoint(GrabStatus.None, point);
      for (int i = 0; i < Vertexes.Count; i++) {
        if (Math.Abs(Vertexes[i].X * rr - point.X) <= GRAB && Math.Abs(Vertexes[i].Y * rr - point.Y) <= GRAB) {
          ret.Status = GrabStatus.Vertex;
          ret.Index = i;
          return ret;
        }
      }
      for (int i = 0; i < Vertexes.Count; i++) {
        var a = new System.Windows.Point(Vertexes[i].X * rr, Vertexes[i].Y * rr);
        Vertex v = Vertexes[(i + 1) % Vertexes.Count];
        System.Windows.Vector ab = new System.Windows.Point(v.X * rr, v.Y * rr) - a;
        System.Windows.Vector ap = point - a;
        double u = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, (ap * ab) / ab.LengthSquared)) : 0;
        if ((ap - u * ab).Length <= GRAB) {
          ret.Status = GrabStatus.Edge;
          ret.Index = i;
          return ret;
        }
      }
      if (IsInside(point, rr)) ret.Status = GrabStatus.Inside;
      return ret;
    }

    public override bool IsGrabable(System.Windows.Point point, double rr) {
      return GetGrab(point, rr).Status != GrabStatus.None;
    }

    /// <summary>
    /// A press on an edge inserts a vertex at the pointer and grabs it.
    /// </summary>
    public override GrabPoint Grab(System.Windows.Point point, double rr) {
      var ret = GetGrab(point, rr);
      if (ret.Status == GrabStatus.Edge) {
        ret.Index++;
        Vertexes.Insert(ret.Index, new Vertex((int)Math.Round(point.X / rr), (int)Math.Round(point.Y / rr)));
        ret.Status = GrabStatus.Vertex;
      }
      IsGrabbed = ret.Status != GrabStatus.None;

      return ret;
    }

    public override GrabPoint Reshape(GrabPoint grab, System.Windows.Point point_new, double rr) {
      if (grab.Status == GrabStatus.Vertex) {
        Vertexes[grab.Index] = new Vertex((int)Math.Round(point_new.X / rr), (int)Math.Round(point_new.Y / rr));
        grab.Start = point_new;
      }
      else if (grab.Status == GrabStatus.Inside) {
        int dx = (int)Math.Round((point_new.X - grab.Start.X) / rr);
        int dy = (int)Math.Round((point_new.Y - grab.Start.Y) / rr);
        foreach (var v in Vertexes) {
          v.X += dx;
          v.Y += dy;
        }
        grab.Start = new System.Windows.Point(grab.Start.X + dx * rr, grab.Start.Y + dy * rr);
      }
      else {
        return grab;
      }
      int l = int.MaxValue, t = int.MaxValue, r = int.MinValue, b = int.MinValue;
      foreach (var v in Vertexes) {
        l = Math.Min(l, v.X);
        t = Math.Min(t, v.Y);
        r = Math.Max(r, v.X);
        b = Math.Max(b, v.Y);
      }
      Envelope = new Envelope(l, t, r - l, b - t);

      return grab;
    }

    public override void Draw(System.Windows.Controls.Canvas canvas, double rr) {
      // 選択された時は、赤色で表示
      var brush = IsSelected ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;

      var polygon = new System.Windows.Shapes.Polygon();
      polygon.Stroke          = brush;
      polygon.StrokeThickness = 1;
      foreach (var v in Vertexes) {
        polygon.Points.Add(new System.Windows.Point(v.X * rr, v.Y * rr));
      }
      canvas.Children.Add(polygon);

      // 選択時のみ、頂点にグラブ用オブジェクトの描画
      if (!IsSelected) return;
      foreach (var v in Vertexes) {
        var red = new System.Windows.Shapes.Rectangle();
        red.StrokeThickness = 3;
        red.Stroke          = brush;
        red.Width           = 5;
        red.Height          = 5;
        canvas.Children.Add(red);
        System.Windows.Controls.Canvas.SetLeft(red, v.X * rr - 2.5);
        System.Windows.Controls.Canvas.SetTop(red, v.Y * rr - 2.5);
      }
    }
  }
}
