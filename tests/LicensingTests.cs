/*
 * Tests License and LicenseContainer: seat tokens acquired and released, tokens reused per caller,
 * expired licences, altered blobs, refusal of licences whose key is unknown, lookup by property
 * value, and saving to XML and loading back. A key pair made once per run signs every licence, and
 * EmulationLicenseTests also uses the public Sign and PublicKey.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;
using EVDEVAN.Licensing;
using EVDEVAN.Licensing.Consumer;
using Xunit;

namespace EVDEVAN.Tests
{
    public class LicensingTests
    {
        // No key ships, so each test signs with a key pair made here.
        static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(1024);
        /// <summary>
        /// Only the public half is exported, because false leaves out the private parameters.
        /// </summary>
        public static readonly string PublicKey = Key.ToXmlString(false);

        /// <summary>
        /// The signature is PKCS#1 over a SHA-1 hash of the blob's UTF-16 bytes (Encoding.Unicode),
        /// so any verifier must hash the same encoding to match.
        /// </summary>
        public static byte[] Sign(string blob)
        {
            var formatter = new RSAPKCS1SignatureFormatter(Key);
            formatter.SetHashAlgorithm("SHA1");
            using (var sha1 = new SHA1CryptoServiceProvider())
                return formatter.CreateSignature(sha1.ComputeHash(Encoding.Unicode.GetBytes(blob)));
        }

        /// <summary>
        /// Fields joined with "||": an empty first field, then count, customer, expiry as
        /// yyyy-MM-dd, a fixed date, licensee, product, serial, an empty field, version "1.00", an
        /// empty field and a key name.
        /// </summary>
        static License NewLicense(string serial, int count, DateTime expires, string product = "Emulator")
        {
            string blob = string.Join("||", "", count.ToString(), "Customer", expires.ToString("yyyy-MM-dd"), "2026-01-01",
                "Licensee", product, serial, "", "1.00", "", "Test.Keys");
            var license = new License { LicenseBlob = blob, LicenseSignature = Sign(blob) };
            // The licence is given the test public key so that its signature can be checked.
            license.PublicKey = Key.ToXmlString(false);
            return license;
        }

        [Fact]
        public void TokensAreAcquiredAndReleasedWithinTheSeats()
        {
            // With PerGuid off, every acquire counts as a new caller, so a count of 1 allows one
            // token; the second acquire gets null until the first token is released.
            var container = new LicenseContainer(new[] { NewLicense("1", 1, DateTime.Today.AddYears(1)) }) { PerGuid = false };
            LicenseToken token = container.AcquireLicense(Guid.NewGuid(), "Emulator", "", "1.00");
            Assert.NotNull(token);
            Assert.Equal("Licensee", token.LicenseeString);
            Assert.Null(container.AcquireLicense(Guid.NewGuid(), "Emulator", "", "1.00"));
            container.ReleaseLicense(token);
            Assert.NotNull(container.AcquireLicense(Guid.NewGuid(), "Emulator", "", "1.00"));

            var per_caller = new LicenseContainer(new[] { NewLicense("2", 1, DateTime.Today.AddYears(1)) });
            Guid caller = Guid.NewGuid();
            LicenseToken first = per_caller.AcquireLicense(caller, "Emulator", "", "1.00");
            // By default the same caller gets the very same token back without using another seat,
            // while a different caller finds the one seat taken.
            Assert.Same(first, per_caller.AcquireLicense(caller, "Emulator", "", "1.00"));
            Assert.Null(per_caller.AcquireLicense(Guid.NewGuid(), "Emulator", "", "1.00"));
        }

        [Fact]
        public void ExpiredLicencesAndBadSignaturesGiveNoToken()
        {
            var expired = new LicenseContainer(new[] { NewLicense("3", 5, DateTime.Today.AddDays(-1)) });
            // An expired licence gives null rather than throwing.
            Assert.Null(expired.AcquireLicense(Guid.NewGuid(), "Emulator", "", "1.00"));

            License forged = NewLicense("4", 5, DateTime.Today.AddYears(1));
            // Changing the count from 5 to 50 breaks the signature; IsLicenseValid then throws
            // LicenseException instead of returning false.
            forged.LicenseBlob = forged.LicenseBlob.Replace("||5||", "||50||");
            Assert.Throws<LicenseException>(() => forged.IsLicenseValid);
            // A blob with too few "||" fields is refused as soon as it is assigned.
            Assert.Throws<LicenseException>(() => new License { LicenseBlob = "too||few" });
        }

        [Fact]
        public void ContainerRefusesAnUnknownKeyAndFindsByValue()
        {
            var container = new LicenseContainer(new[] { NewLicense("E1", 1, DateTime.Today.AddYears(1)), NewLicense("V1", 1, DateTime.Today.AddYears(1)) });
            // The constructor took the first two licences, but Add throws ApplicationException for
            // a third signed with the same test key, and the count stays at 2.
            Assert.Throws<ApplicationException>(() => container.Add(NewLicense("X1", 1, DateTime.Today.AddYears(1))));
            Assert.Equal(2, container.Count);

            var serial = System.ComponentModel.TypeDescriptor.GetProperties(typeof(License))["Serial"];
            // A new string instance is passed, so the match is by value, not by reference; Find
            // returns the index, 1, or -1 when nothing matches.
            Assert.Equal(1, container.Find(serial, new string("V1".ToCharArray())));
            Assert.Equal(-1, container.Find(serial, "Z9"));
        }

        [Fact]
        public void ContainerPersistsAndLoadsBack()
        {
            string file = Path.Combine(TestWeb.TempFolder(), "licenses.xml");
            var container = new LicenseContainer(new[] { NewLicense("5", 2, DateTime.Today.AddYears(1)), NewLicense("6", 3, DateTime.Today.AddYears(1), "Other") });
            // Persist writes an XmlSerializer array of License, and the serials read back in the
            // same order.
            container.Persist(file);

            License[] persisted;
            using (var stream = File.OpenRead(file))
                persisted = (License[])new XmlSerializer(typeof(License[])).Deserialize(stream);
            Assert.Equal(new[] { "5", "6" }, persisted.Select(l => l.Serial));
            // WithKey gives the read-back licence the test public key before Product is read.
            Assert.Equal("Other", WithKey(persisted[1]).Product);
            // the shipped key list holds no key, so Load refuses licences signed with any other
            Assert.Empty(LicenseContainer.Load(file));

            string single = Path.Combine(TestWeb.TempFolder(), "single.lic");
            container[0].SerializeToFile(single);
            LicenseContainer loaded = LicenseContainer.LoadSingle(single);
            Assert.Equal("5", loaded[0].Serial);
            // The serial survives SerializeToFile and LoadSingle, but the loaded copy's validity
            // check throws LicenseException, unlike the original, whose key was set in NewLicense.
            Assert.Throws<LicenseException>(() => loaded[0].IsLicenseValid);
        }

        static License WithKey(License license)
        {
            license.PublicKey = Key.ToXmlString(false);
            return license;
        }
    }
}
