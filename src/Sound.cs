/*
 * Manages notification sounds. Sounds keeps the Sound chosen for events and the Sound chosen for
 * alarms. The list of choices is rebuilt from the .mp3 files under the application sound folder
 * each time it is read, and adding a sound copies its file into that folder.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Dorvoza {
  public class Sounds : IFunction {
    public Sound OnEvent { get; set; }
    public Sound OnAlarm { get; set; }

    [XmlIgnore]
    public ObservableCollection<Sound> SoundData {
      // Every read rescans the folder and its subfolders and builds new Sound objects. The two
      // selected-sound properties and Contains therefore each hit the disk, and an index outside
      // the fresh list throws.
      get {
        var coll = new ObservableCollection<Sound>();
        var items = System.IO.Directory.EnumerateFiles(ApplicationFolder.SoundDirectory, "*.mp3", SearchOption.AllDirectories);
        foreach (var f in items) {
          var snd = new Sound();
          snd.Source = f;
          coll.Add(snd);
        }
        return coll;
      }
    }
    [XmlIgnore]
    public int SelectedEventSoundIndex { get; set; }
    [XmlIgnore]
    public int SelectedAlarmSoundIndex { get; set; }
    [XmlIgnore]
    public Sound SelectedEventSound { get{ return SoundData[SelectedEventSoundIndex]; } }
    [XmlIgnore]
    public Sound SelectedAlarmSound { get { return SoundData[SelectedAlarmSoundIndex]; } }
   
    
    public Sounds() {
      OnEvent = new Sound();
      OnAlarm = new Sound();
    }

    /// <summary>
    /// SoundData is read from the sound folder, so a sound is added by copying its file there.
    /// </summary>
    public void Add(Sound sound) {
      // The copy overwrites an existing file of the same name in the top level of the sound
      // folder.
      File.Copy(sound.Source, Path.Combine(ApplicationFolder.SoundDirectory, Path.GetFileName(sound.Source)), true);
    }

    public bool Contains(string path) {
      bool ret = false;
      foreach(var d in SoundData) {
        // The match is an exact, case-sensitive string comparison, so path must be spelled as
        // EnumerateFiles reports it.
        if(d.Source.Equals(path)) {
          ret = true;
          break;
        }
      }
      return ret;
    }

    /// <summary>
    /// No sound setting depends on the license, so nothing is changed and the result is false.
    /// </summary>
    public bool Restrict(License lic) {
      bool ret = false;
      return ret;
    }
  }
  
  public class Sound {
    [XmlAttribute("IsEnabled")]
    public bool IsEnabled { get; set; }
    [XmlAttribute("Volume")]
    public int Volume { get; set; }
    [XmlAttribute("Repeat")]
    public bool Repeat { get; set; }
    [XmlText]
    public string Source { get; set; }

    [XmlIgnore]
    public string SoundValue { get { return Source; } set{ } }         // resource path
    [XmlIgnore]
    public string SoundDisplay { get { return System.IO.Path.GetFileNameWithoutExtension(Source); } set { } }

    public Sound() {
      IsEnabled = false;
      Volume    = 800;
      Repeat    = false;
      Source    = "";
    }
  }
}
