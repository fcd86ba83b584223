/*
 * Stores the spot-detection settings, including the list of mask layers, which can be rectangles,
 * ellipses or polygons and are serialized under a Layers element. Restrict removes each layer
 * whose shape the License does not permit, and turns the feature off when no shape is permitted at
 * all.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorvoza {
  public class SpotDetection : IFunction {
    [XmlAttribute("IsEnabled")]
    public bool IsEnabled { get; set; }
    [XmlAttribute("Default")]
    public bool               Default { get; set; }
    [XmlAttribute("ShowMask")]
    public bool               ShowMask { get; set; }
    [XmlArray("Layers")]
    [XmlArrayItem(typeof(RectangleLayer))]
    [XmlArrayItem(typeof(PolygonLayer))]
    [XmlArrayItem(typeof(Layer))]
    [XmlArrayItem(typeof(EllipseLayer))]
    public List<Layer>        Layers { get; set; }

    public SpotDetection() {
      IsEnabled = false;
      Default   = true;
      ShowMask  = false;
      Layers    = new List<Layer>();
    }

    public bool Restrict(License lic) {
      bool ret = false;
      var r = Availability.Get(lic, BoolCaps.SPOT_DETECT_RECT);
      var e = Availability.Get(lic, BoolCaps.SPOT_DETECT_ELIPSE);
      var p = Availability.Get(lic, BoolCaps.SPOT_DETECT_POLYGON);
      if (!r && !e && !p) IsEnabled = false;
      bool again = false;
      // The scan restarts after each removal, because removing from a List during foreach would
      // invalidate the enumerator. The match is on the exact type, so plain Layer objects and
      // subclasses of these three types are never removed.
      do {
        again = false;
        foreach (var data in Layers) {
          if ( !p&&  data.GetType().Equals(typeof(PolygonLayer))
            || !e&&  data.GetType().Equals(typeof(EllipseLayer))
            || !r&&  data.GetType().Equals(typeof(RectangleLayer))) {
            ret = true;
            Layers.Remove(data);
            again = true;
            break;
          }
        }
      } while (again);
      if (ret) Logging.Log.Debug("...spot detection function restricted");

      return ret;
    }
  }
}
