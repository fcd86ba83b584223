/*
 * Checks licence handling. LicenseValidator must reject a licence file with no signature, one with
 * a signature that does not verify, and a path that does not exist. Certificate.Certfy must reject
 * a licence whose ProductID does not belong to this machine. Availability must grant capabilities
 * by edition and expiry. Write formats the licence template into a temporary file, and each caller
 * deletes its files in a finally block.
 */
using System;
using System.IO;
using Xunit;

namespace Dorvoza.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// In the template, {0} takes the edition name, and {1} takes an optional signature element
        /// placed just before the closing tag.
        /// </summary>
        private const string LICENSE = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<License><ProductName>Dorvoza</ProductName><Edition>{0}</Edition>"
            + "<ProductID>AAECAw==</ProductID><RegistrationDate>2020-01-01T00:00:00</RegistrationDate>"
            + "<ExpirationDate>2099-01-01T00:00:00</ExpirationDate>{1}</License>";

        // A signature of the licence's form whose values no key of the maker made.
        private const string SIGNATURE = "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>"
            + "<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />"
            + "<SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256\" />"
            + "<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>"
            + "<DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\" /><DigestValue>AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=</DigestValue>"
            + "</Reference></SignedInfo><SignatureValue>AAEC</SignatureValue></Signature>";

        private static string Write(string edition, string signature)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, string.Format(LICENSE, edition, signature));
            return path;
        }

        [Fact]
        public void ValidatorRefusesUnsignedTamperedAndMissingFiles()
        {
            var messages = Properties.Messages.Default;
            var unsigned = Write("Pro", "");
            var tampered = Write("Pro", SIGNATURE);
            try
            {
                // Validate throws a plain Exception, and the test compares its message with the
                // texts from Properties.Messages. For the tampered file, either the key message or
                // the signature message is accepted. For the missing file, ThrowsAny accepts any
                // IOException subclass.
                Assert.Equal(messages.MSG_FAIL_LICENSE_SIGNATURE, Assert.Throws<Exception>(() => new LicenseValidator().Validate(unsigned, true)).Message);
                var x = Assert.Throws<Exception>(() => new LicenseValidator().Validate(tampered, false));
                Assert.Contains(x.Message, new[] { messages.MSG_FAIL_LICENSE_KEY, messages.MSG_FAIL_LICENSE_SIGNATURE });
                Assert.ThrowsAny<IOException>(() => new LicenseValidator().Validate(unsigned + ".missing", true));
            }
            finally
            {
                File.Delete(unsigned);
                File.Delete(tampered);
            }
        }

        [Fact]
        public void CertificateRefusesALicenceOfAnotherMachine()
        {
            // Dump is expected to prefix its result with the class and property joined by a dot.
            Assert.False(Certificate.Certfy(new License { ProductID = new byte[] { 0, 1, 2, 3 } }));
            Assert.StartsWith("BIOS.SerialNumber: ", Certificate.Dump("BIOS", "SerialNumber"));
        }

        // A Fact, not a Theory: xunit under Mono skips theories whose data names the program's
        // types, since it can't read the WPF attributes of Dorvoza.exe.
        [Fact]
        public void AvailabilityFollowsEditionAndExpiry()
        {
            // Each row holds the edition, whether the licence is expired, and the expected camera
            // count. It then gives the expected flag for saving video and the notify icon, and the
            // expected flag for commands and polygon spot detection. For example, an unexpired
            // Lite licence gets 2 cameras and the first pair but not the second. Every expired row
            // gets 1 camera and neither pair.
            var cases = new object[][]
            {
                new object[] { Edition.Pro, false, int.MaxValue, true, true },
                new object[] { Edition.Free, false, int.MaxValue, true, true },
                new object[] { Edition.Lite, false, 2, true, false },
                new object[] { Edition.Upgrade, false, 1, false, false },
                new object[] { Edition.OEM1, false, 1, false, false },
                new object[] { Edition.Pro, true, 1, false, false },
                new object[] { Edition.Free, true, 1, false, false },
                new object[] { Edition.Lite, true, 1, false, false },
            };
            foreach (var c in cases)
            {
                // The expiry is set 30 days ahead of now or one day behind it, so Expired reflects
                // the row's second value.
                var lic = new License { Edition = (Edition)c[0], ExpirationDate = DateTime.Now.AddDays((bool)c[1] ? -1 : 30) };
                // c[3] and c[4] each appear twice because each pair of capabilities shares one
                // expected flag.
                Assert.Equal(new[] { c[0], c[1], c[2], c[3], c[3], c[4], c[4] }, new object[] { lic.Edition, lic.Expired,
                    Availability.Get(lic, IntCaps.CAMERA_COUNT), Availability.Get(lic, BoolCaps.SAVE_VIDEO_FILE), Availability.Get(lic, BoolCaps.MINIMIZE_NOTIFY_ICON),
                    Availability.Get(lic, BoolCaps.COMMANDS), Availability.Get(lic, BoolCaps.SPOT_DETECT_POLYGON) });
            }
        }
    }
}
