using System.Xml.Serialization;

namespace Dorvoza
{
    /// <summary>
    /// One licence's state in the published list (LicenseControl): an obsolete one is run as Free.
    /// </summary>
    public class LicenseStatus
    {
        public byte[] ProductID { get; set; }

        [XmlAttribute]
        public bool Obsolete { get; set; }

        public LicenseStatus()
        {
            ProductID = new byte[0];
        }
    }
}
