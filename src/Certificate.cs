using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Dorvoza
{
    /// <summary>
    /// This machine's hardware values read through WMI, and the product ID made from them that a
    /// licence must carry.
    /// </summary>
    public static class Certificate
    {
        /// <summary>
        /// The values the ID is made from, in this order: those App logs at start.
        /// </summary>
        private static readonly string[,] HARDWARE = {
            { "ComputerSystem", "Manufacturer" },
            { "ComputerSystem", "Model" },
            { "ComputerSystem", "NumberOfLogicalProcessors" },
            { "ComputerSystem", "NumberOfProcessors" },
            { "ComputerSystemProduct", "IdentifyingNumber" },
            { "ComputerSystemProduct", "UUID" },
            { "BaseBoard", "Manufacturer" },
            { "BaseBoard", "Product" },
            { "BaseBoard", "Version" },
            { "BaseBoard", "SerialNumber" },
            { "BIOS", "Manufacturer" },
            { "BIOS", "SMBIOSBIOSVersion" },
            { "BIOS", "SerialNumber" },
        };

        /// <summary>
        /// "class.property: value" of Win32_class, or "class.property: " and the error text.
        /// </summary>
        public static string Dump(string wmiClass, string property)
        {
            try
            {
                return string.Format("{0}.{1}: {2}", wmiClass, property, Read(wmiClass, property));
            }
            catch (Exception x)
            {
                return string.Format("{0}.{1}: {2}", wmiClass, property, x.Message);
            }
        }

        /// <summary>
        /// True only when the licence was issued for this machine; false when WMI can't be read.
        /// </summary>
        public static bool Certfy(License lic)
        {
            try
            {
                return lic.ProductID.SequenceEqual(GetProductID());
            }
            catch (Exception x)
            {
                Logging.Log.Debug("...product id unavailable: {0}", x.Message);
                return false;
            }
        }

        /// <summary>
        /// SHA-256 of the hardware values, one per line.
        /// </summary>
        private static byte[] GetProductID()
        {
            var text = new StringBuilder();
            for (int i = 0; i < HARDWARE.GetLength(0); i++)
            {
                text.Append(Read(HARDWARE[i, 0], HARDWARE[i, 1])).Append('\n');
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
            }
        }

        /// <summary>
        /// The property of the class's first instance ("" when there is none or it is empty).
        /// </summary>
        private static string Read(string wmiClass, string property)
        {
            var query = string.Format("SELECT {0} FROM Win32_{1}", property, wmiClass);
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                foreach (ManagementBaseObject item in results)
                {
                    var value = item[property];
                    return (value == null) ? "" : value.ToString().Trim();
                }
            }
            return "";
        }
    }
}
