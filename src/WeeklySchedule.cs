/*
 * Holds a serializable weekly schedule: an enable switch and, for each day of the week, a list of
 * TimeRange entries under that day's XML element.
 */
using System.IO.IsolatedStorage;

using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Dorvoza {
  public class WeeklySchedule {
    [XmlAttribute("IsEnabled")]
    public bool IsEnabled { get; set; }
    [XmlArray("Sunday")]
    public List<TimeRange> Sunday { get; set; }
    [XmlArray("Monday")]
    public List<TimeRange> Monday { get; set; }
    [XmlArray("Tuesday")]
    public List<TimeRange> Tuesday { get; set; }
    [XmlArray("Wednesday")]
    public List<TimeRange> Wednesday { get; set; }
    [XmlArray("Thursday")]
    public List<TimeRange> Thursday { get; set; }
    [XmlArray("Friday")]
    public List<TimeRange> Friday { get; set; }
    [XmlArray("Saturday")]
    public List<TimeRange> Saturday { get; set; }

    /// <summary>
    /// Every day starts with an empty list, so a day with no ranges serializes as an empty element
    /// rather than a missing one, and readers never see null.
    /// </summary>
    public WeeklySchedule() {
      IsEnabled = false;
      Sunday = new List<TimeRange>();
      Monday = new List<TimeRange>();
      Tuesday = new List<TimeRange>();
      Wednesday = new List<TimeRange>();
      Thursday = new List<TimeRange>();
      Friday = new List<TimeRange>();
      Saturday = new List<TimeRange>();
    }
  }
}
