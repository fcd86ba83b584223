using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;

namespace Dorvoza
{
    /// <summary>
    /// Reads a licence file whose XML signature must verify with the maker's public key
    /// (Properties.Resources.license_public_key); anything else throws with a message for the user.
    /// </summary>
    public class LicenseValidator
    {
        /// <summary>
        /// verbose writes the steps to the log (App's start-up check); a missing file throws.
        /// </summary>
        public License Validate(string path, bool verbose)
        {
            if (verbose) Logging.Log.Debug("...license file {0}", path);
            var doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(path);

            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
            {
                throw new Exception(Properties.Messages.Default.MSG_FAIL_LICENSE_SIGNATURE);
            }

            var key = new RSACryptoServiceProvider();
            try
            {
                key.FromXmlString(Properties.Resources.license_public_key);
            }
            catch (Exception x)
            {
                throw new Exception(Properties.Messages.Default.MSG_FAIL_LICENSE_KEY, x);
            }

            var valid = false;
            try
            {
                var signed = new SignedXml(doc);
                signed.LoadXml((XmlElement)signatures[0]);
                // Only one signature over the whole document counts.
                valid = signed.SignedInfo.References.Count == 1
                    && ((Reference)signed.SignedInfo.References[0]).Uri == ""
                    && signed.CheckSignature(key);
            }
            catch (CryptographicException x)
            {
                Logging.Log.Debug("...signature unreadable: {0}", x.Message);
            }
            if (!valid)
            {
                throw new Exception(Properties.Messages.Default.MSG_FAIL_LICENSE_SIGNATURE);
            }
            if (verbose) Logging.Log.Debug("...signature verified");

            var license = new XmlSerializer(typeof(License)).Deserialize(new XmlNodeReader(doc)) as License;
            license.Path = path;
            return license;
        }
    }
}
