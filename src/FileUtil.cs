/*
 * Small file helpers: a relative day label for dates, an emptiness test for folders that tolerates
 * a leftover Thumbs.db, and a builder for relative paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using Logging;

namespace Dorvoza
{
    public static class FileUtil
    {
		#region day_formatter
		public static string ToDateString(DateTime dt)
		{
            // Only calendar dates are compared, so the time of day is ignored, and ts.Days is
            // positive for past dates. A date 5 days ago gives "5日前", while one 40 days ago falls
            // outside the ±31-day window and gets its full year-month-day.
            TimeSpan ts = (DateTime.Now.Date) - (dt.Date);
            string result = "";
            if (ts.Days == 0)
                result = "本日";
            else if (ts.Days == 1)
                result = "昨日";
            else if (ts.Days == -1)
                result = "明日";
            else if (ts.Days < 32 && ts.Days > 1)
                result = string.Format("{0}日前", ts.Days);
            else if (ts.Days > -32 && ts.Days < -1)
                result = string.Format("{0}日後", ts.Days * -1);
            else
                result = string.Format("{0}年{1}月{2}日", dt.Year, dt.Month, dt.Day);
            return result;
		}
		#endregion day_formatter

        /// <summary>
        /// A folder counts as empty when it has no subfolders and no files, except that a lone
        /// Thumbs.db is deleted first. If that delete fails, the failure is only logged and the
        /// recheck below returns false. A folder that does not exist throws from
        /// Directory.GetDirectories.
        /// </summary>
        public static bool IsDirectoryEmpty(string dir)
        {
            if (Directory.GetDirectories(dir).Length > 0) return false;
            if (1 == Directory.GetFiles(dir).Length)
            {
                string f = Directory.GetFiles(dir)[0];
                if (Path.GetFileName(f).Equals("Thumbs.db"))
                {
                    try
                    {
                        Log.Debug("...delete {0}", f);
                        File.Delete(f);
                    }
                    catch (Exception e)
                    {
                        Log.Debug("DeleteFile failed: {0}", e.Message);
                    }
                }
            }
            // The files are listed again because the delete above may have changed the count.
            if (Directory.GetFiles(dir).Length > 0) return false;
            return true;
        }

        /// <summary>
        /// Builds a path from fromDirectory to toPath. It matches leading segments
        /// case-insensitively, adds ".." for each remaining segment of fromDirectory, then appends
        /// the remaining segments of toPath. For example, "C:\a\b\c.txt" seen from "C:\a\d" shares
        /// "C:" and "a", giving "..\b\c.txt".
        /// </summary>
        public static string MakeRelative(string toPath, string fromDirectory)
        {
            if (fromDirectory == null)
                throw new ArgumentNullException("fromDirectory");

            if (toPath == null)
                throw new ArgumentNullException("toPath");

            bool isRooted = (Path.IsPathRooted(fromDirectory) && Path.IsPathRooted(toPath));

            if (isRooted)
            {
                // Paths on different drives or shares have no relative form, so the absolute
                // toPath is returned unchanged.
                bool isDifferentRoot = (string.Compare(Path.GetPathRoot(fromDirectory), Path.GetPathRoot(toPath), true) != 0);

                if (isDifferentRoot)
                    return toPath;
            }

            List<string> relativePath = new List<string>();
            // Only the platform separator splits segments. A trailing separator on fromDirectory
            // yields an empty last segment, which the ".." loop skips, so it adds no extra level.
            string[] fromDirectories = fromDirectory.Split(Path.DirectorySeparatorChar);

            string[] toDirectories = toPath.Split(Path.DirectorySeparatorChar);

            int length = Math.Min(fromDirectories.Length, toDirectories.Length);

            int lastCommonRoot = -1;

            // find common root
            for (int x = 0; x < length; x++)
            {
                if (string.Compare(fromDirectories[x], toDirectories[x], true) != 0)
                    break;

                lastCommonRoot = x;
            }

            // When even the first segments differ there is no common base, so toPath is returned
            // as given.
            if (lastCommonRoot == -1)
                return toPath;

            // add relative folders in from path
            for (int x = lastCommonRoot + 1; x < fromDirectories.Length; x++)
                if (fromDirectories[x].Length > 0)
                    relativePath.Add("..");

            // add to folders to path
            for (int x = lastCommonRoot + 1; x < toDirectories.Length; x++)
                relativePath.Add(toDirectories[x]);

            // create relative path
            string[] relativeParts = new string[relativePath.Count];
            relativePath.CopyTo(relativeParts, 0);

            string newPath = string.Join(Path.DirectorySeparatorChar.ToString(), relativeParts);

            return newPath;
        }
    }
}
