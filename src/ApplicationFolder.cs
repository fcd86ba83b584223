/*
 * Resolves where the application keeps its data and makes sure those places exist when their
 * properties are read. Base data lives under the per-user local application data folder, while the
 * video, log and working folders sit under the user's documents folder. Most folder properties
 * create the folder if it is missing, and most XML file properties also write a default-valued
 * file. Properties build on one another, so reading TrashFile also creates BaseDirectory and
 * RegistryDirectory on the way. Nothing is cached: each read recomputes the path and checks the
 * disk again. Two helpers clean names for file use and probe a folder for write access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logging;

namespace Dorvoza
{
    public static class ApplicationFolder
    {
        public static string BaseDirectory
        {
            get
            {
                // The Create option makes GetFolderPath create the special folder if it is
                // missing, so the Combine below always has an existing parent.
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                string path = Path.Combine(root, "Dorvoza");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        public static string VideoDirectory
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                // The literal backslash nests the folder two levels deep, e.g.
                // Documents\Dorvoza\video, and the CreateDirectory call below builds both levels
                // at once.
                string path = Path.Combine(root, @"Dorvoza\video");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        public static string LogDirectory
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                // The log and app folders follow the same two-level pattern under the documents
                // folder, sharing its Dorvoza parent with the video folder.
                string path = Path.Combine(root, @"Dorvoza\log");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string WorkingDirectory
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                string path = Path.Combine(root, @"Dorvoza\app");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        public static string IndexFile
        {
            get
            {
                string file = Path.Combine(BaseDirectory, "index.xml");
                // The file is seeded with a serialized empty Index the first time, so callers can
                // always deserialize it without handling a missing file; an existing file is never
                // overwritten.
                if (!File.Exists(file))
                {
                    Serializable.StoreAs(file, typeof(Index), new Index());
                }
                return file;
            }
        }
        public static string SoundDirectory
        {
            get
            {
                // Sound, registry, settings and license folders live under BaseDirectory in local
                // application data, not under the documents folder.
                string path = Path.Combine(BaseDirectory, "sounds");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string RegistryDirectory
        {
            get
            {
                string path = Path.Combine(BaseDirectory, "registry");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }


        public static string TrashFile
        {
            get
            {
                // Reading this property creates BaseDirectory and the registry folder if needed
                // and, if the file is missing, a trash.xml holding an empty Trash.
                string file = Path.Combine(RegistryDirectory, "trash.xml");
                if (!File.Exists(file))
                {
                    Serializable.StoreAs(file, typeof(Trash), new Trash());
                }
                return file;
            }
        }
        public static string SettingsDirectory
        {
            get
            {
                string path = Path.Combine(BaseDirectory, "settings");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        public static string SearchConditionsFile
        {
            get
            {
                // Both settings files are seeded with a default-constructed object of their own
                // type, so the first load after install returns default settings instead of
                // failing.
                string file = Path.Combine(SettingsDirectory, "conditions.xml");
                if (!File.Exists(file))
                {
                    Serializable.StoreAs(file, typeof(SearchCondition), new SearchCondition());
                }
                return file;
            }
        }
        public static string AppConfigFile
        {
            get
            {
                string file = Path.Combine(SettingsDirectory, "appconfig.xml");
                if (!File.Exists(file))
                {
                    Serializable.StoreAs(file, typeof(AppConfig), new AppConfig());
                }
                return file;
            }
        }

        public static string LicenseDirectory
        {
            get{
                string path = Path.Combine(BaseDirectory, "license");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }                
                return path;            
            }
        }

        public static string LicenseFile
        {
            get{
                // Unlike the other file properties this creates the license folder but never the
                // file, so callers must handle license.xml being absent.
                string file = Path.Combine(LicenseDirectory, "license.xml");                
                return file;
            }
        }

        public static IEnumerable<FileInfo> ConfigFiles
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(SettingsDirectory);
                // Enumerates lazily through SettingsDirectory and all subfolders; because braces
                // are not wildcards, the pattern matches only names that begin with '{' and end
                // with '}.xml'.
                return  dir.EnumerateFiles("{*}.xml", SearchOption.AllDirectories);
            }
        }

        public static string GetFileSystemSafeString(string org_name)
        {
            // Replaces each of the nine characters Windows forbids in file names with an
            // underscore, one pass per character; e.g. "cam:1/front" becomes "cam_1_front". Other
            // input, such as control characters or trailing dots, passes through unchanged, and a
            // null argument throws on the first Replace.
            string result = org_name;
            result = result.Replace("\\", "_");
            result = result.Replace("/", "_");
            result = result.Replace(":", "_");
            result = result.Replace("*", "_");
            result = result.Replace("?", "_");
            result = result.Replace("\"", "_");
            result = result.Replace("<", "_");
            result = result.Replace(">", "_");
            result = result.Replace("|", "_");
            return result;
        }

        /// <summary>
        /// フォルダに書き込み権限があるかどうかを返す。
        /// </summary>
        /// <param name="folderPath">チェックするフォルダのパス</param>
        /// <returns>書き込み権がある時はTrue</returns>
        public static bool HasWriteAccessToFolder(string folderPath)
        {
            // The probe file has a random name, a one-byte buffer and DeleteOnClose, so disposing
            // it at once removes it again. A missing folder raises DirectoryNotFoundException,
            // which is an IOException, so it also yields false; other exceptions, such as
            // ArgumentException for a malformed path, reach the caller.
            try
            {
                //一時ファイルを作って消してみる
                using (File.Create(Path.Combine(folderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException)
            {
                //作れない時は書き込み権がない
                return false;
            }
        }

    }
    
}
