using System;
using System.IO;
using Xunit;

namespace Dorvoza.Tests
{
    public class LicenseTests
    {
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
            Assert.False(Certificate.Certfy(new License { ProductID = new byte[] { 0, 1, 2, 3 } }));
            Assert.StartsWith("BIOS.SerialNumber: ", Certificate.Dump("BIOS", "SerialNumber"));
        }

        [Theory]
        [InlineData(Edition.Pro, false, int.MaxValue, true, true)]
        [InlineData(Edition.Free, false, int.MaxValue, true, true)]
        [InlineData(Edition.Lite, false, 2, true, false)]
        [InlineData(Edition.Upgrade, false, 1, false, false)]
        [InlineData(Edition.OEM1, false, 1, false, false)]
        [InlineData(Edition.Pro, true, 1, false, false)]
        [InlineData(Edition.Free, true, 1, false, false)]
        [InlineData(Edition.Lite, true, 1, false, false)]
        public void AvailabilityFollowsEditionAndExpiry(Edition edition, bool expired, int cameras, bool record, bool commands)
        {
            var lic = new License { Edition = edition, ExpirationDate = DateTime.Now.AddDays(expired ? -1 : 30) };
            Assert.Equal(cameras, Availability.Get(lic, IntCaps.CAMERA_COUNT));
            Assert.Equal(record, Availability.Get(lic, BoolCaps.SAVE_VIDEO_FILE));
            Assert.Equal(record, Availability.Get(lic, BoolCaps.MINIMIZE_NOTIFY_ICON));
            Assert.Equal(commands, Availability.Get(lic, BoolCaps.COMMANDS));
            Assert.Equal(commands, Availability.Get(lic, BoolCaps.SPOT_DETECT_POLYGON));
        }
    }
}
