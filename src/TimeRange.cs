using System;
using System.Xml;
using System.Xml.Serialization;

namespace Dorvoza {
  /// <summary>
  /// A period of the day from Start to End; End may be 24:00. Stored as text because XmlSerializer
  /// writes a TimeSpan as an empty element.
  /// </summary>
  public class TimeRange {
    [XmlIgnore]
    public TimeSpan Start { get; set; }
    [XmlIgnore]
    public TimeSpan End { get; set; }

    [XmlAttribute("Start")]
    public string StartText {
      get { return XmlConvert.ToString(Start); }
      set { Start = XmlConvert.ToTimeSpan(value); }
    }
    [XmlAttribute("End")]
    public string EndText {
      get { return XmlConvert.ToString(End); }
      set { End = XmlConvert.ToTimeSpan(value); }
    }

    public TimeRange() : this(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)) {
    }
    public TimeRange(TimeSpan start, TimeSpan end) {
      Start = start;
      End = end;
    }
    public TimeRange(int startHour, int startMinute, int endHour, int endMinute)
      : this(new TimeSpan(startHour, startMinute, 0), new TimeSpan(endHour, endMinute, 0)) {
    }

    public TimeRange Clone() {
      return new TimeRange(Start, End);
    }

    /// <summary>
    /// Start is inside the range and End is not, so adjacent ranges never share a moment.
    /// </summary>
    public bool IsIn(TimeSpan timeOfDay) {
      return Start <= timeOfDay && timeOfDay < End;
    }

    public override string ToString() {
      return string.Format("{0:00}:{1:00} - {2:00}:{3:00}", (int)Start.TotalHours, Start.Minutes, (int)End.TotalHours, End.Minutes);
    }
  }
}
