namespace Dorvoza {
  /// <summary>
  /// What a press on a layer holds: the part (Status), the polygon vertex or edge (Index) and the
  /// display point the drag last moved from (Start).
  /// </summary>
  public class GrabPoint {
    public GrabStatus Status { get; set; }
    public int Index { get; set; }
    public System.Windows.Point Start { get; set; }

    public GrabPoint() {
    }
    public GrabPoint(GrabStatus status, System.Windows.Point start) {
      Status = status;
      Start = start;
    }
  }
}
