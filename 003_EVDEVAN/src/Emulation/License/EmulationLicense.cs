/*
 * Stores, loads and checks a product license that wraps a LicenseInfo. SaveLicense encrypts the
 * license bytes with machine-scope DPAPI and a fixed entropy, then writes them to a file named by
 * product and version; LoadLicense reverses this through FromEncryptedArray and rejects a file
 * whose product or version differs from the request. LoadRawLicense instead reads a signed blob,
 * checks its RSA signature over a SHA-1 hash against a given public key, and parses the license
 * text. Validate is the startup gate: it loads the license, shows message boxes for missing,
 * invalid, expired or nearly expired licenses, and returns whether the program may go on.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Generic;
using EVDEVAN.Core;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Emulation.License
{
    public class EmulationLicense
    {
        private const string Entropy = "JALLALIO Emulation";
        /// <summary>
        /// UTF-8 bytes of Entropy, set once in the static constructor; Protect and Unprotect must
        /// get the same bytes or decryption fails.
        /// </summary>
        private static readonly byte[] el_entropy_bytes;
        private LicenseInfo el_license_info;
        private DateTime el_expiration;

        public DateTime Expiration
        {
            get
            {
                return el_license_info.Expiration;
            }
        }

        public bool IsValid
        {
            get
            {
                // Still valid at the exact expiration instant because the test is >=, against
                // local time.
                return Expiration >= DateTime.Now;
            }
        }

        public string Product
        {
            get
            {
                return el_license_info.Product;
            }
        }

        public string Version
        {
            get
            {
                return el_license_info.ProductVersion;
            }
        }

        static EmulationLicense()
        {
            el_entropy_bytes = new System.Text.UTF8Encoding().GetBytes(Entropy);
        }

        private EmulationLicense()
        {
        }

        public EmulationLicense(LicenseInfo licenseInfo)
            : this()
        {
            this.el_license_info = licenseInfo;
        }

        /// <summary>
        /// productName is appended straight to CommonApplicationDataPath, so product "Emu" and
        /// version "3" give that path plus "Emu", a separator, then the file name "3"; the
        /// directory is created first so SaveLicense can write into it.
        /// </summary>
        static private string BuildLicensePath(string productName,string version)
        {
            string licensePath = EnvironmentHelper.CommonApplicationDataPath + productName + Path.DirectorySeparatorChar;

            Directory.CreateDirectory(licensePath);

            return licensePath + version;
        }

        public static EmulationLicense FromEncryptedArray(byte[] encryptedLicense)
        {
            // Machine-scope DPAPI data can only be unprotected on the machine that protected it,
            // and wrong entropy or altered bytes make Unprotect throw.
            byte[] array = ProtectedData.Unprotect(encryptedLicense, el_entropy_bytes, DataProtectionScope.LocalMachine);
            return new EmulationLicense(LicenseInfo.FromLicenseBytes(array));
        }

        public static EmulationLicense LoadLicense(string productName,string version)
        {
            EmulationLicense emulationLicense;
            try
            {
                byte[] license;

                using (FileStream stream = new FileStream(BuildLicensePath(productName,version), FileMode.Open, FileAccess.Read))
                {
                    license = new byte[stream.Length];
                    stream.Read(license, 0, license.Length);
                } 

                emulationLicense = FromEncryptedArray(license);

                // Catches a license file that decrypts fine but belongs to another product or
                // version.
                if (productName != emulationLicense.Product || version != emulationLicense.Version)
                {
                    throw new Exception("InvalidLicense" + String.Format("{0} = {1}, {2} = {3}", productName, emulationLicense.Product, version, emulationLicense.Version));
                }
            }
            catch (Exception exception)
            {
                // Every failure, including the mismatch thrown just above, is rethrown as
                // "InvalidLicense" with the cause kept as the inner exception.
                throw new Exception("InvalidLicense", exception);
            }

            return emulationLicense;
        }

        public static EmulationLicense LoadRawLicense(string licenseFileName, string publicKeyXML)
        {
            // Stays null, and is returned as null, when the file cannot be read or parsed.
            EmulationLicense emulationLicense = null;

            try
            {
                SignedLicenseBlob blob;
                using (FileStream stream = new FileStream(licenseFileName, FileMode.Open, FileAccess.Read))
                {
                    blob = SignedLicenseBlob.Deserialize(stream);
                }

                try
                {
                    CspParameters parameters = new CspParameters();

                    parameters.KeyContainerName = "DummyKeyContainer";

                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048, parameters);

                    // The imported public key is not kept in the named container once the provider
                    // is released.
                    rsa.PersistKeyInCsp = false;

                    rsa.FromXmlString(publicKeyXML);

                    SHA1CryptoServiceProvider sha1provider = new SHA1CryptoServiceProvider();

                    // The hash covers the UTF-16 bytes of the blob string, so the signer must hash
                    // the same encoding for verification to pass.
                    byte[] blobHash = sha1provider.ComputeHash(System.Text.Encoding.Unicode.GetBytes(blob.LicenseBlob));

                    sha1provider.Clear();

                    RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);

                    deformatter.SetHashAlgorithm("SHA1");

                    if (!deformatter.VerifySignature(blobHash, blob.Signature))
                    {
                        // verification is failed
                        throw new Exception("Signature failed");
                    }
                }
                catch (Exception)
                {
                    // A bad key, hash or signature returns null rather than throwing.
                    return null;
                }

                emulationLicense = new EmulationLicense(LicenseInfo.FromLicenseString(blob.LicenseBlob));
            }
            catch(Exception)
            {
            }

            return emulationLicense;
        }

        public void SaveLicense()
        {
            // Same entropy and scope as FromEncryptedArray; FileMode.Create overwrites any earlier
            // license file.
            byte[] array = ProtectedData.Protect(el_license_info.LicenseBytes, el_entropy_bytes, DataProtectionScope.LocalMachine);
            using (FileStream stream = new FileStream(BuildLicensePath(Product,Version), FileMode.Create, FileAccess.Write))
            {
                stream.Write(array, 0, array.Length);
            }
        }

        public static bool Validate(string productName, string majorVersion)
        {
            bool validate;
            String[] args = System.Environment.GetCommandLineArgs();
            EnvironmentHelper environment = new EnvironmentHelper();
            List<String> jobTypeList = new List<string>();

            try
            {
                // The caller's arguments are replaced by the running program's product name and
                // major version; if EnvironmentHelper throws, the passed values stay.
                productName = environment.ProductName;
                majorVersion = environment.ProductVersion.Major.ToString();
            }
            catch (Exception)
            {
            }

            EmulationLicense emulationLicense;
            try
            {
                emulationLicense = LoadLicense(productName, majorVersion);

                // An expired license returns false here, before the warning and logging steps
                // below.
                if (!emulationLicense.IsValid)
                {
                    MessageBox.Show(
                            "The evaluation license has expired." + Environment.NewLine
                            + "Please contact JALLALIO Worldwide, Inc. for a help."
                            , "Evaluation License");
                    return false;
                }
                else
                {
                    validate = true;
                }
            }
            catch (Exception exception)
            {
                // Shows the full exception text first, then the general missing-or-invalid
                // message.
                MessageBox.Show(
                    exception.ToString(), "Exception");
                MessageBox.Show(
                    "The license is missing or invalid." + Environment.NewLine
                    + "Please contact JALLALIO Worldwide, Inc. for a help."
                    , "License");
                return false;
            }

            // Reached only for a valid license, so the remaining time is not negative; 10 days 5
            // hours left is shown as 10 because TimeSpan.Days drops the partial day.
            if (emulationLicense.Expiration - DateTime.Now < TimeSpan.FromDays(15))
            {
                MessageBox.Show(
                    String.Format("The evaluation license will expire in {0} days.{1}Please contact JALLALIO Worldwide, Inc. for a help.", (emulationLicense.Expiration - DateTime.Now).Days, Environment.NewLine),
                    "Evaluation License");
            }

            // Starts at 1 because element 0 of GetCommandLineArgs is the program itself; the flag
            // is matched case-insensitively and only after the license has passed.
            for (int i = 1; i < args.Length; i++)
            {
                if (String.Equals("-forceLogging", args[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    ConfigurationManager.ConfigureFromApplicationConfigFile(false);
                    break;
                }
            } 

            // Always true here, since each failing path has already returned false.
            return validate;
        }
    }
}
