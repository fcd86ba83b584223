/*
 * Holds a layer's position and size as whole image pixels and serializes them as XML attributes;
 * Clone gives an independent copy, and the corner properties derive points from these four values.
 */
using System.Xml.Serialization;

namespace Dorvoza {
  /// <summary>
  /// Bounding rectangle of a layer in image pixels.
  /// </summary>
  public class Envelope {
    [XmlAttribute("X")]
    public int X { get; set; }
    [XmlAttribute("Y")]
    public int Y { get; set; }
    [XmlAttribute("Width")]
    public int Width { get; set; }
    [XmlAttribute("Height")]
    public int Height { get; set; }

    public Envelope() {
    }
    public Envelope(int x, int y, int w, int h) {
      X = x;
      Y = y;
      Width = w;
      Height = h;
    }

    public Envelope Clone() {
      return new Envelope(X, Y, Width, Height);
    }

    /// <summary>
    /// Corners are computed on each read and not serialized; Envelope(10, 20, 30, 40) has TopRight
    /// (40, 20) and BottomRight (40, 60).
    /// </summary>
    [XmlIgnore]
    public Vertex TopLeft { get { return new Vertex(X, Y); } }
    [XmlIgnore]
    public Vertex TopRight { get { return new Vertex(X + Width, Y); } }
    [XmlIgnore]
    public Vertex BottomRight { get { return new Vertex(X + Width, Y + Height); } }
    [XmlIgnore]
    public Vertex BottomLeft { get { return new Vertex(X, Y + Height); } }
  }
}
