/*
 * Finds the local Google Drive sync root by opening sync_config.db under local application data
 * with SQLite and reading the value stored under local_sync_root_path; null means it could not be
 * found.
 */
using System;
using System.IO;

namespace Dorvoza
{
    public class GoogleDrive:Storage
    {
        /// <summary>
        /// Each check opens the database again through LocalFolder.
        /// </summary>
        public static bool IsAvailable
        { get { return (LocalFolder != null); } }

        public static string LocalFolder
        {
            get
            {
                string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Drive\user_default\sync_config.db");
                if (!File.Exists(db))
                {
                    Logging.Log.Debug("db not found");
                    return null;
                }
                string connectionString = "Data Source=" + db + ";Version=3;New=False;Compress=True;";
                string sageFolder = null;
                try
                {
                    using (System.Data.SQLite.SQLiteConnection sqliteConnection = new System.Data.SQLite.SQLiteConnection(connectionString))
                    {
                        sqliteConnection.Open();
                        using (System.Data.SQLite.SQLiteCommand sqliteCommand = new System.Data.SQLite.SQLiteCommand(sqliteConnection))
                        {
                            sqliteCommand.CommandText = "select * from data where entry_key='local_sync_root_path'";
                            using (System.Data.SQLite.SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                            {
                                // Read's result is not checked, so if no row matches, the column
                                // read below fails and the catch returns null.
                                sqliteDataReader.Read();
                                // The stored value has its first four characters dropped before it
                                // is returned; a shorter value throws and ends in the catch.
                                sageFolder = sqliteDataReader["data_value"].ToString().Substring(4);
                                return sageFolder;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging.Log.Debug(ex.Message);
                    return null;
                }
            }
        }
    }
}
