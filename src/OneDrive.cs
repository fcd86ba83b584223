/*
 * Finds the local OneDrive folder by trying three sources in turn. First it uses the shell known
 * folder, but only when %USERPROFILE%\OneDrive is a reparse point. Next it tries the UserFolder
 * value under the OneDrive registry key, then the same value under the SkyDrive key. Each step
 * runs only while no path has been found. Failures are logged and passed over, so null means all
 * three came up empty.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Dorvoza
{
    public class OneDrive:Storage
    {
        public static bool IsAvailable
        { get { return (LocalFolder != null); } }

        public static string LocalFolder
        {
            get
            {
                string sageFolder = null;

                // sageFolder is still null here, so the first lookup always runs.
                if (sageFolder == null)
                {
                    try
                    {
                        string home = Environment.GetEnvironmentVariable("USERPROFILE");
                        if(home == null)
                            throw new Exception("USERPROFILE not defined");

                        DirectoryInfo di = new DirectoryInfo(Path.Combine(home, @"OneDrive"));
                        if (di.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        {
                            Guid id = new Guid("A52BBA46-E9E1-435f-B3D9-28DAA648C0F6");
                            sageFolder = GetKnownFolderPath(id);
                        }
                        else
                            throw new Exception("not a ReparsePoint");
                    }
                    catch (Exception ex)
                    {
                        Logging.Log.Debug(ex.Message);
                    }
                }

                if (sageFolder == null)
                {
                    try
                    {
                        // Registry.GetValue returns null when the key or value is missing, which
                        // lets the next fallback run; a non-string value makes the cast throw and
                        // is logged.
                        sageFolder = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\OneDrive", "UserFolder", null);
                    }
                    catch (Exception ex)
                    {
                        Logging.Log.Debug(ex.Message);
                    }
                }

                if (sageFolder == null)
                {
                    try
                    {
                        sageFolder = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\SkyDrive", 
                            "UserFolder", null);
                    }
                    catch (Exception ex)
                    {
                        Logging.Log.Debug(ex.Message);
                    }
                }

                return sageFolder;
            }
        }

        private static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath = IntPtr.Zero;
            try
            {
                // A negative HRESULT means failure and is turned into an exception.
                int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath);
                if (hr >= 0)
                    return Marshal.PtrToStringAuto(pszPath);
                throw Marshal.GetExceptionForHR(hr);
            }
            finally
            {
                // The shell allocates the string with the COM task allocator, so it is freed here
                // after being copied, whether or not the call succeeded.
                if (pszPath != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pszPath);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out IntPtr pszPath);

    }
}
