using System.Xml.Serialization;

namespace Dorvoza {
  /// <summary>
  /// A point of a layer in image pixels.
  /// </summary>
  public class Vertex {
    [XmlAttribute("X")]
    public int X { get; set; }
    [XmlAttribute("Y")]
    public int Y { get; set; }

    public Vertex() {
    }
    public Vertex(int x, int y) {
      X = x;
      Y = y;
    }

    [XmlIgnore]
    public System.Drawing.PointF PointF { get { return new System.Drawing.PointF(X, Y); } }
  }
}
