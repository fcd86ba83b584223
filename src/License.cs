/*
 * Holds the licence's fields as plain properties for XML serialization. The constructor sets
 * defaults so that a fresh instance reads as the Free edition, with empty strings, an empty
 * product number and an empty licensee. Two read-only properties are left out of serialization:
 * one formats the product number for display and the other compares the expiry date with the
 * current time. ToString gives the edition's display name.
 */
using System;
using System.Xml.Serialization;

namespace Dorvoza
{
    /// <summary>
    /// The licence of this installation, read from the signed license.xml.
    /// </summary>
    public class License : Serializable
    {
        public string ProductName { get; set; }
        public string Version { get; set; }
        public Edition Edition { get; set; }
        public byte[] ProductID { get; set; }
        public DateTime RegistrationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public Licensee Licensee { get; set; }

        /// <summary>
        /// The product number for display, in groups of four hex digits.
        /// </summary>
        [XmlIgnore]
        public string FormattedProductID
        {
            get
            {
                // A null ProductID formats as an empty string. BitConverter writes bytes as
                // dash-joined pairs, so removing the dashes leaves two hex digits per byte.
                var hex = BitConverter.ToString(ProductID ?? new byte[0]).Replace("-", "");
                var groups = new System.Collections.Generic.List<string>();
                // The last group can be shorter, for example five bytes give ten digits, grouped
                // as 0A1B-2C3D-4E.
                for (int i = 0; i < hex.Length; i += 4)
                {
                    groups.Add(hex.Substring(i, Math.Min(4, hex.Length - i)));
                }
                return string.Join("-", groups);
            }
        }

        [XmlIgnore]
        public bool Expired
        {
            // Local time is used. A licence that expires exactly now already counts as expired,
            // and an ExpirationDate left at its default value is always expired.
            get { return ExpirationDate <= DateTime.Now; }
        }

        public License()
        {
            ProductName = "";
            Version = "";
            Edition = Edition.Free;
            ProductID = new byte[0];
            Licensee = new Licensee();
        }

        public override string ToString()
        {
            switch (Edition)
            {
                case Edition.Free: return "フリー版";
                case Edition.Lite: return "ライト版";
                case Edition.Pro: return "プロ版";
                case Edition.Upgrade: return "アップグレード版";
                default: return Edition.ToString() + " 版";
            }
        }
    }
}
