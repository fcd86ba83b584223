// SKELETON: to be completed (issue 2, EventRecord)
using System.Collections.ObjectModel;
namespace Dorvoza {
  public class EventRecord {
    public ObservableCollection<MotionEvent> MotionEvents { get; private set; }
    public EventRecord(string videoFolder, int capacity, bool watch) { MotionEvents = new ObservableCollection<MotionEvent>(); }
  }
  public class MotionEvent { }
}
