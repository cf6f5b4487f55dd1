/*
 * Tests for EmulationLicense: loading a raw licence file and checking its signature with a given
 * public key, saving licences and loading them back by product and version, and Validate. The
 * licence strings are signed with the key pair that LicensingTests creates, so both classes depend
 * on its Sign and PublicKey.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using EVDEVAN.Core;
using EVDEVAN.Emulation.License;
using Xunit;

namespace EVDEVAN.Tests
{
    public class EmulationLicenseTests
    {
        /// <summary>
        /// The fields use the same order as LicensingTests.NewLicense, with a leading empty field,
        /// a count of 1 and a serial of 1; only product, version and expiry vary.
        /// </summary>
        static string Blob(string product, string version, DateTime expires)
        {
            return string.Join("||", "", "1", "Customer", expires.ToString("yyyy-MM-dd"), "2026-01-01", "Licensee", product, "1", "", version, "", "Test.Keys");
        }

        [Fact]
        public void SignedLicenceFileIsVerifiedWithItsPublicKey()
        {
            string blob = Blob("Emulator", "3", DateTime.Today.AddYears(1));
            string file = Path.Combine(TestWeb.TempFolder(), "emulator.lic");
            new XElement("License", new XElement("LicenseBlob", blob),
                new XElement("LicenseSignature", Convert.ToBase64String(LicensingTests.Sign(blob)))).Save(file);

            // The signature is checked against the key given here, and a licence that fails the
            // check gives null rather than an exception, as the freshly made key below shows.
            EmulationLicense license = EmulationLicense.LoadRawLicense(file, LicensingTests.PublicKey);
            Assert.Equal("Emulator", license.Product);
            Assert.Equal("3", license.Version);
            Assert.True(license.IsValid);
            using (var other = new RSACryptoServiceProvider(1024))
                Assert.Null(EmulationLicense.LoadRawLicense(file, other.ToXmlString(false)));
        }

        [Fact]
        public void SavedLicenceLoadsBackAndExpiredOrMissingIsInvalid()
        {
            // A unique product name keeps this run's saved folder apart from any other run and
            // from a real product; the folder is deleted at the end.
            string product = "EmulatorTest" + Guid.NewGuid().ToString("N");
            new EmulationLicense(LicenseInfo.FromLicenseString(Blob(product, "3", DateTime.Today.AddDays(30)))).SaveLicense();
            EmulationLicense loaded = EmulationLicense.LoadLicense(product, "3");
            Assert.Equal(product, loaded.Product);
            Assert.Equal("3", loaded.Version);
            Assert.True(loaded.IsValid);

            new EmulationLicense(LicenseInfo.FromLicenseString(Blob(product, "4", DateTime.Today.AddDays(-1)))).SaveLicense();
            // An expired licence still loads but is not valid, whereas a version that was never
            // saved throws with the message "InvalidLicense".
            Assert.False(EmulationLicense.LoadLicense(product, "4").IsValid);
            Assert.Equal("InvalidLicense", Assert.ThrowsAny<Exception>(() => EmulationLicense.LoadLicense(product, "5")).Message);
            Directory.Delete(EnvironmentHelper.CommonApplicationDataPath + product, true);
        }

        [Fact]
        public void ValidateAcceptsASavedLicenceWithTimeLeft()
        {
            // Validate checks the licence of the program it runs in
            var program = new EnvironmentHelper(Assembly.GetEntryAssembly() ?? typeof(EmulationLicense).Assembly);
            // Only the major part of the product version names the saved licence.
            string version = program.ProductVersion.Major.ToString();
            new EmulationLicense(LicenseInfo.FromLicenseString(Blob(program.ProductName, version, DateTime.Today.AddDays(60)))).SaveLicense();
            try
            {
                Assert.True(EmulationLicense.Validate("ignored", "0"));
            }
            finally
            {
                // The finally block removes the saved licence even when the assertion fails, so no
                // later run finds it.
                File.Delete(EnvironmentHelper.CommonApplicationDataPath + program.ProductName + Path.DirectorySeparatorChar + version);
            }
        }
    }
}
