using System.Drawing;
using System.IO;
using System.Reflection;

namespace Dorvoza.Properties
{
    /// <summary>
    /// The resources built into the program (Properties/*.png, *.xml, *.txt as embedded resources).
    /// </summary>
    internal static class Resources
    {
        private static Stream Open(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Dorvoza.Properties." + name);
        }

        /// <summary>
        /// The camera picture shown until a snapshot arrives.
        /// </summary>
        internal static Bitmap GeneralCameraIcon
        {
            get
            {
                using (var stream = Open("GeneralCameraIcon.png"))
                using (var image = new Bitmap(stream))
                {
                    return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// The built-in list of known IP camera models.
        /// </summary>
        internal static string known_ipcamera_v2
        {
            get
            {
                using (var reader = new StreamReader(Open("known_ipcamera_v2.xml")))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The licence terms text shown on the licence window.
        /// </summary>
        internal static string EULA
        {
            get
            {
                using (var reader = new StreamReader(Open("EULA.txt")))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
