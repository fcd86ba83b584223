/*
 * Checks how the Dropbox and GoogleDrive classes find their local folders from files under
 * LocalApplicationData. Each test gets its own temporary root, set as XDG_DATA_HOME. The
 * constructor sets it, and Dispose restores the saved value and deletes the root. Dropbox takes a
 * base64 UTF-8 path from the second line of host.db. GoogleDrive takes local_sync_root_path from
 * the data table of sync_config.db and drops the \\?\ prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SQLite;
using Xunit;

namespace Dorvoza.Tests
{
    /// <summary>
    /// Page5's cloud folders: the clients' databases are written under a temporary
    /// LocalApplicationData (XDG_DATA_HOME under Mono).
    /// </summary>
    public class StorageTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "dorvoza-storage-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initialisers run before the constructor body, so the previous value is saved
        /// before it is overwritten. If it was unset, Dispose passes null, which removes the
        /// variable again.
        /// </summary>
        private readonly string m_Saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public StorageTests()
        {
            Directory.CreateDirectory(m_Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Saved);
            Directory.Delete(m_Root, true);
        }

        [Fact]
        public void DropboxFolderComesFromHostDb()
        {
            Assert.False(Dropbox.IsAvailable);

            string db = Path.Combine(m_Root, "Dropbox", "host.db");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            // A host.db with only its first line gives no folder.
            File.WriteAllText(db, "0123abcd\n");
            Assert.Null(Dropbox.LocalFolder);

            string folder = "/home/user/Dropbox 写真";
            // The second line is the base64 of the UTF-8 folder path, and the non-ASCII name
            // checks the decoding.
            File.WriteAllText(db, "0123abcd\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(folder)) + "\n");
            Assert.True(Dropbox.IsAvailable);
            Assert.Equal(folder, Dropbox.LocalFolder);
        }

        [Fact]
        public void GoogleDriveFolderComesFromSyncConfig()
        {
            Assert.False(GoogleDrive.IsAvailable);

            string db = Path.Combine(m_Root, "Google", "Drive", "user_default", "sync_config.db");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            using (var con = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                con.Open();
                using (var cmd = new SQLiteCommand("create table data (entry_key text, data_key text, data_value text)", con))
                    cmd.ExecuteNonQuery();
                // The table exists but has no row yet, so no folder is found.
                Assert.Null(GoogleDrive.LocalFolder);

                using (var cmd = new SQLiteCommand("insert into data values (@key, 'value', @value)", con))
                {
                    cmd.Parameters.AddWithValue("@key", "local_sync_root_path");
                    // The stored path carries the \\?\ prefix, and LocalFolder is expected without
                    // it.
                    cmd.Parameters.AddWithValue("@value", @"\\?\C:\Users\user\Google Drive");
                    cmd.ExecuteNonQuery();
                }
            }
            Assert.True(GoogleDrive.IsAvailable);
            Assert.Equal(@"C:\Users\user\Google Drive", GoogleDrive.LocalFolder);
        }
    }
}
