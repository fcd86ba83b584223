using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace Dorvoza {
    /// <summary>
    /// The file paths are stored relative to BaseDirectory so that the data folder can be moved.
    /// </summary>
    public class Index : Serializable {
        public string SearchCondition { get; set; }

        public string License { get; set; }

        public string AppConfig { get; set; }

        public string Trash { get; set; }

        [XmlArray ("Cameras")]
        [XmlArrayItem ("Camera")]
        public List<CameraIndex> Cameras { get; set; }


        /// <summary>
        /// Index オブジェクトの作成を行う
        /// </summary>
        public Index () {
            // 相対パスに直しての登録を行う
            SearchCondition = FileUtil.MakeRelative (ApplicationFolder.SearchConditionsFile, ApplicationFolder.BaseDirectory);
            License = FileUtil.MakeRelative (ApplicationFolder.LicenseFile, ApplicationFolder.BaseDirectory);
            AppConfig = FileUtil.MakeRelative (ApplicationFolder.AppConfigFile, ApplicationFolder.BaseDirectory);
            Trash = FileUtil.MakeRelative (ApplicationFolder.TrashFile, ApplicationFolder.BaseDirectory);

            Cameras = new List<CameraIndex> ();
        }


        /// <summary>
        /// Rebuilds the list from scratch, keeping the collection's order; duplicates are not
        /// filtered out.
        /// </summary>
        public void SetCamera (ObservableCollection<Camera> cameras) {
            Cameras.Clear ();
            foreach (Camera camera in cameras) {
                // 相対パスに直しての登録を行う
                CameraIndex index = new CameraIndex ();
                index.Path = FileUtil.MakeRelative (camera.Path, ApplicationFolder.BaseDirectory);
                index.Name = camera.Name;
                Cameras.Add (index);
            }
        }
    }

    /// <summary>
    /// Serialized as &lt;Camera Name="..."&gt;relative path&lt;/Camera&gt;.
    /// </summary>
    public class CameraIndex {
        [XmlAttribute ("Name")]
        public string Name { get; set; }

        [XmlText ()]
        public string Path { get; set; }
    }
}
