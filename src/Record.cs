/*
 * Holds the video-recording settings that XmlSerializer persists: whether recording is on, where
 * videos go, the base folder, the subfolder switch and the series-photo switch. DistributionName
 * is not serialized and is set at run time. VideoFolder combines the base folder with that name.
 * Restrict lowers the saved settings to what a License allows and reports whether it changed
 * anything.
 */
using System;

using System.Windows;
using System.Xml.Serialization;
using WPF = System.Windows.Controls;

namespace Dorvoza {
  public class Record : Serializable, IFunction {
    [XmlAttribute("IsEnabled")]
    public bool IsEnabled { get; set; }

    // ビデオを保存する場所
    public enum Storage {
      Local, Dropbox, GoogleDrive, OneDrive
    }; // ローカルに保存するかクラウドに保存するか
    public Storage VideoStorage { get; set; }
    public bool VideoSubFolder { get; set; }
    public string VideoBaseFolder { get; set; }              // ビデオフォルダ
    /// <summary>
    /// Combines VideoBaseFolder with DistributionName and creates the directory if it is missing.
    /// Any exception is logged and turns into an empty string; a null part, such as an unset
    /// DistributionName, makes Path.Combine throw. The setter ignores its value, so a folder read
    /// back from XML is discarded and the path is always rebuilt.
    /// </summary>
    public string VideoFolder {
      get {
        try {
          var videoFolder = System.IO.Path.Combine(VideoBaseFolder, DistributionName);
          if (System.IO.Directory.Exists(videoFolder) == false) {
            System.IO.Directory.CreateDirectory(videoFolder);
          }
          return videoFolder;
        }
        catch (Exception e) {
          Logging.Log.Error(e.Message);
          return "";
        }
      }
      set {
      }
    }

    public bool SeriesPhoto { get; set; }

    [XmlIgnore]
    public string DistributionName { get; set; }
    [XmlIgnore]
    public static string DefaultVideoBaseFolder {
      get {
        string path = ApplicationFolder.VideoDirectory;
        return path;
      }
    }
    
    public Record() {
      IsEnabled      = true;
      VideoStorage   = Storage.Local;
      VideoBaseFolder = DefaultVideoBaseFolder;
      VideoSubFolder = true;
      
      SeriesPhoto = false;
    }
    
    /// <summary>
    /// Each missing capability forces its settings off and sets the result to true. Without
    /// SAVE_VIDEO_FILE, storage and folder also go back to their defaults. Example: a license
    /// lacking only SERIES_PHOTO changes SeriesPhoto alone and still returns true.
    /// </summary>
    public bool Restrict(License lic) {
      var ret = false;
      if (!Availability.Get(lic, BoolCaps.SAVE_VIDEO_FILE)) {
        IsEnabled   = false;
        VideoStorage = Storage.Local;
        VideoBaseFolder  = DefaultVideoBaseFolder;
        VideoSubFolder = false;
        ret = true;
      }
      if (!Availability.Get(lic, BoolCaps.VIDEO_SUB_FOLDER)) {
        VideoSubFolder = false;
        ret = true;
      }
     
      if (!Availability.Get(lic, BoolCaps.SERIES_PHOTO)) {
        SeriesPhoto = false;
        ret = true;
      }

      if (ret) Logging.Log.Debug("...record function restricted");
      return ret;
    }
  }
}
