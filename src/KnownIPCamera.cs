/*
 * Builds and caches the list of known IP camera entries used for scanning, merging a user file
 * from the working folder with a system list. Load reads the user file only when the license
 * allows user extensions. Unless that file turns system defaults off, it then downloads the system
 * list and falls back to an embedded resource when the download yields no entries. User entries
 * come first, then system ones. The static counters record per-encoding totals for the settings
 * screen, and LoadByEncoding filters the cached result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Logging;
using System.Web.Configuration;
using Dorvoza.Properties;

namespace Dorvoza
{
    public class KnownIPCamera : Serializable
    {
        /// <summary>
        /// Holds the merged result after the first Load. Later calls return it without rereading
        /// the user file or the network, so edits to either take effect only in a new process.
        /// </summary>
        private static KnownIPCamera m_KnownIPCamera = null;
        private static readonly string SYS_KNOWN_IPCAMERA_URL = "https://cameras.example/known_ipcamera_v2.xml";
        /// <summary>
        /// Looked up in ApplicationFolder.WorkingDirectory under the documents folder, not in the
        /// settings folder.
        /// </summary>
        private static readonly string USER_EXTENDED_IPCAMERA_FILE = "ipcamera.xml";

        /// <summary>
        /// default-v2, system-provided かつ、H264を取れたときの数; setting画面の debug overwrite に使われる
        /// ただし、license に依存
        /// </summary>
        [XmlIgnore]
        public static int CountSystemH264 = 0;  // default-v2, system-provided かつ、H264を取れたとき、
        /// <summary>
        /// user-extension かつ、H264を取れたときの数; setting画面の debug overwrite に使われる
        /// </summary>
        [XmlIgnore]
        public static int CountExtendedH264 = 0;  // user-extension かつ、H264を取れたとき、
        /// <summary>
        /// default-v2, system-provided かつ、MJPEG を取れたときの数; setting画面の debug overwrite に使われる
        /// ただし、license に依存
        /// </summary>
        [XmlIgnore]
        public static int CountSystemMJPG = 0;  // default-v2, system-provided かつ、MJPEG を取れたとき、
        /// <summary>
        /// user-extension かつ、MJPEG を取れたときの数; setting画面の debug overwrite に使われる
        /// </summary>
        [XmlIgnore]
        public static int CountExtendedMJPG = 0;  // user-extension かつ、MJPEG を取れたとき、

        /// <summary>
        /// Product.version に基づく、known-camera の version 番号
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }
        /// <summary>
        /// システム定義、default の known_cameraを使うかどうか。
        /// フラグが trueならば false マークの付いたものは無視される。
        /// </summary>
        [XmlAttribute]
        public bool UseSystemDefault { get; set; }

        /// <summary>
        /// debug mode の flag (増設ファイルの中に debug="true" があったら、有効になる)
        /// set されると、setting 画面で、system, user extension の カメラ台数が表示される
        /// </summary>
        [XmlAttribute]
        public bool Debug { get; set; }

        /// <summary>
        /// Each IPCamera element under the root becomes one entry. The user file, the downloaded
        /// list and the embedded resource all share this shape.
        /// </summary>
        [XmlElement("IPCamera")]
        public List<IPCamera> Extends { get; set; }

        public KnownIPCamera()
        {
            Version = "0.0";
            UseSystemDefault = true;    // デフォルト知識を活用する -> debug parameter で false overwrite される
            Debug = false;
            Extends = new List<IPCamera>();
        }

        public static KnownIPCamera Load()
        {
            if (m_KnownIPCamera != null) return m_KnownIPCamera;
            // Both sources start as empty instances so the merge below still works when the user
            // file is absent, not permitted or unreadable. A fresh instance has UseSystemDefault
            // true, which lets the system list load in those cases.
            KnownIPCamera user_camera = new KnownIPCamera();
            KnownIPCamera default_camera = new KnownIPCamera();

            // Only Extends of the result is filled; its Version, UseSystemDefault and Debug keep
            // their constructor defaults.
            KnownIPCamera result = new KnownIPCamera();

            // 20130130 Added license privilege
            bool exUserCamera = Availability.Get(App.License, BoolCaps.IPCAMERA_USER_EXTENSION);
            if (exUserCamera)
            {
                // load user extened from file
                string path_file = System.IO.Path.Combine(ApplicationFolder.WorkingDirectory, USER_EXTENDED_IPCAMERA_FILE);
                if (File.Exists(path_file))
                {
                    Log.Debug("load user extended camera(s)...");
                    try
                    {
                        // A file that fails to parse is logged and leaves user_camera as the empty
                        // default, and the user counters keep their earlier values.
                        user_camera = Serializable.Load(path_file, typeof(KnownIPCamera)) as KnownIPCamera;
                        Log.Debug("...version {0}", user_camera.Version);
                        Log.Debug("...use system default: {0}", user_camera.UseSystemDefault);
                        int mjpgCount = 0;
                        int h264Count = 0;
                        // Entries with an encoding other than MJPG or H264 are counted in neither
                        // total, though they still end up in the merged list.
                        foreach (IPCamera camera in user_camera.Extends)
                        {
                            if (camera.Encoding == IPCameraEncoding.MJPG)
                            {
                                mjpgCount++;
                            }
                            else if (camera.Encoding == IPCameraEncoding.H264)
                            {
                                h264Count++;
                            }
                            // The file's own debug attribute only adds a log line per camera here.
                            if (user_camera.Debug)
                            {
                                Log.Debug("......{0}", camera.ToFullString());
                            }
                        }
                        CountExtendedH264 = h264Count;
                        CountExtendedMJPG = mjpgCount;

                        Log.Debug("...user extends {0} ({1}:{2} / {3}:{4}) camera(s)", user_camera.Extends.Count, IPCameraEncoding.H264, h264Count, IPCameraEncoding.MJPG, mjpgCount);
                    }
                    catch (Exception e)
                    {
                        Log.Error("...loading failed: {0}", e.ToString());
                    }
                }
                else
                {
                    Log.Debug("no user extended camera");
                }
            }
            else
            {
                Log.Debug("ip camera user extention is NOT availabe at your carrent {0} license",
                                    App.License.Edition);               
            }

            // 20130130 Modified license privilege
            if (!exUserCamera || user_camera.UseSystemDefault)  // exUserCamera == false or UseSystemDefault == true を許可する
            {
                // load system defined from web
                Log.Debug("load system defined cameras...");
                try
                {
                    // A failed download, including a timeout, is logged and leaves default_camera
                    // empty, which triggers the embedded fallback below.
                    default_camera = Serializable.Load(new Uri(SYS_KNOWN_IPCAMERA_URL), typeof(KnownIPCamera)) as KnownIPCamera;
                    int mjpgCount = 0;
                    int h264Count = 0;
                    foreach (IPCamera camera in default_camera.Extends)
                    {
                        if (camera.Encoding == IPCameraEncoding.MJPG)
                        {
                            mjpgCount++;
                        }
                        else if (camera.Encoding == IPCameraEncoding.H264)
                        {
                            h264Count++;
                        }
                    }
                    CountSystemH264 = h264Count;
                    CountSystemMJPG = mjpgCount;
                    Log.Debug("...version {0}", default_camera.Version);
                    Log.Debug("...{0} ({1}:{2} / {3}:{4}) cameras loaded", default_camera.Extends.Count, IPCameraEncoding.H264, h264Count, IPCameraEncoding.MJPG, mjpgCount);
                }
                catch (Exception e)
                {
                    Log.Error("...loading failed: {0}", e.ToString());
                }

                // An empty downloaded list is handled the same way as a failed download.
                if (default_camera.Extends.Count <= 0)
                {
                    // load system defined from internal
                    Log.Debug("load default cameras...");
                    try
                    {
                        // as serializable
                        byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(Resources.known_ipcamera_v2);
                        System.IO.MemoryStream stream = new System.IO.MemoryStream();
                        stream.Write(byteArray, 0, byteArray.Length);
                        stream.Flush();
                        // The stream is rewound after writing; otherwise deserialization would
                        // start at its end and fail.
                        stream.Position = 0;
                        default_camera = Serializable.Load(stream, typeof(KnownIPCamera)) as KnownIPCamera;

                        int mjpgCount = 0;
                        int h264Count = 0;
                        foreach (IPCamera camera in default_camera.Extends)
                        {
                            if (camera.Encoding == IPCameraEncoding.MJPG || camera.Encoding == IPCameraEncoding.MJPG)
                            {
                                mjpgCount++;
                            }
                            else if (camera.Encoding == IPCameraEncoding.H264)
                            {
                                h264Count++;
                            }
                        }
                        // The counters are overwritten here, so after a fallback they describe the
                        // embedded list rather than the download.
                        CountSystemH264 = h264Count;
                        CountSystemMJPG = mjpgCount;
                        Log.Debug("...version {0}", default_camera.Version);
                        Log.Debug("...{0} ({1}:{2} / {3}:{4}) cameras loaded", default_camera.Extends.Count, IPCameraEncoding.H264, h264Count, IPCameraEncoding.MJPG, mjpgCount);
                    }
                    catch (Exception e)
                    {
                        Log.Error("...loading failed: {0}", e.ToString());
                    }
                }

                // User entries are added before system entries, so they come first in iteration
                // order.
                result.Extends.AddRange(user_camera.Extends);
                result.Extends.AddRange(default_camera.Extends);
            }
            else
            {
                // User entries only; the system counters keep their earlier values.
                result.Extends.AddRange(user_camera.Extends);
            }
            m_KnownIPCamera = result;

            return m_KnownIPCamera;
        }

        /// <summary>
        /// Filters the cached list by exact encoding, so entries marked ANY match only when enc is
        /// ANY itself. The returned object is new on each call but holds the same IPCamera
        /// instances as the cache, so changing an entry also changes the cached list.
        /// </summary>
        public static KnownIPCamera LoadByEncoding(IPCameraEncoding enc)
        {
            KnownIPCamera result = Load();
            KnownIPCamera byEnc = new KnownIPCamera();

            Log.Debug("select {0} camera for scan...", enc.ToString());
            foreach (IPCamera each in result.Extends)
            {
                if (each.Encoding.Equals(enc))
                {
                    byEnc.Extends.Add(each);
                }
            }
            Log.Debug("...finally {0} {1} cameras used for scan", byEnc.Extends.Count, enc.ToString());
            return byEnc;
        }
    }
}
