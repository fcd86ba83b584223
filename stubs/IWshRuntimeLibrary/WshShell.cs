// Stand-in for WshShell of Windows Script Host's COM library (IWshRuntimeLibrary): only CreateShortcut.
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object that hands out shortcuts.
    /// </summary>
    public class WshShell
    {
        /// <summary>
        /// A new shortcut (a WshShortcut) to be saved at the given .lnk path.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }
}
