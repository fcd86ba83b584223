/*
 * Finds the local Dropbox folder by reading host.db under the user's local application data and
 * decoding its second line from Base64 as UTF-8; null means the file is missing or could not be
 * read.
 */
using System;
using System.IO;
using System.Text;

namespace Dorvoza
{
    public class Dropbox:Storage
    {
        /// <summary>
        /// Calls LocalFolder, so each check reads and decodes host.db again.
        /// </summary>
        public static bool IsAvailable
        { get { return (LocalFolder != null); } }

        public static string LocalFolder
        {
            get {
                string path = null;
                string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Dropbox\host.db");
                if (!File.Exists(db))
                {
                    Logging.Log.Debug("db not found");
                    return null;
                }

                try
                {
                    string[] lines = File.ReadAllLines(db);
                    // A file with fewer than two lines ends in the catch below, so the result
                    // stays null.
                    if (lines.Length < 2)
                        throw new Exception("invalid db");
                    byte[] b = Convert.FromBase64String(lines[1]);
                    path = Encoding.UTF8.GetString(b);
                }
                catch (Exception ex)
                {
                    Logging.Log.Debug(ex.Message);
                }
                return path;
            }
        }
    }
}
