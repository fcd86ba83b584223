using System.Drawing;
using System.IO;
using System.Reflection;

namespace Dorvoza.Properties
{
    /// <summary>
    /// The resources built into the program (Properties/*.png, Properties/*.xml as embedded resources).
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
        /// The maker's RSA public key (RSAKeyValue XML) that licence files are signed for; it ships
        /// as a placeholder, so no licence file verifies with this build.
        /// </summary>
        internal static string license_public_key
        {
            get
            {
                using (var reader = new StreamReader(Open("license_public_key.txt")))
                {
                    return reader.ReadToEnd().Trim();
                }
            }
        }
    }
}
