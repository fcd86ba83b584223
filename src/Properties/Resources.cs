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

        private static string ReadText(string name)
        {
            using (var reader = new StreamReader(Open(name)))
            {
                return reader.ReadToEnd();
            }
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
                return ReadText("known_ipcamera_v2.xml");
            }
        }

        /// <summary>
        /// The licence terms text shown on the licence window.
        /// </summary>
        internal static string EULA
        {
            get
            {
                return ReadText("EULA.txt");
            }
        }

        /// <summary>
        /// The maker's RSA public key (RSAKeyValue XML) that licence files are signed for; it ships
        /// as a placeholder, so no licence file verifies with this build.
        /// </summary>
        internal static string license_public_key
        {
            get
            {
                return ReadText("license_public_key.txt").Trim();
            }
        }
    }
}
