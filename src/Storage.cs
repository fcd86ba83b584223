/*
 * Builds a per-camera folder under a base folder, creating it when missing.
 */
using System;
using System.IO;

namespace Dorvoza
{
    public abstract class Storage
    {
        public static string GetDistributedFolder(string base_folder, Camera camera)
        {
            // The camera name is made file-system safe first; if creating the folder fails, the
            // error is logged and the path is still returned.
            string folder = Path.Combine(base_folder, ApplicationFolder.GetFileSystemSafeString(camera.Name));
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    Logging.Log.Debug("folder created {0}", folder);
                }
                catch (Exception ex)
                {
                    Logging.Log.Error(ex.Message);
                }
            }
            return folder;
        }

    }
}
