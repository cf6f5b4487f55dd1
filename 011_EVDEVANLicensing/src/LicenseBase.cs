/*
 * Parses a license blob of twelve fields joined by "||", checks its RSA signature against a
 * supplied public key, and exposes the fields as properties. Callers set LicenseBlob first, since
 * the PublicKey setter reads the container name from the parsed fields, then PublicKey and
 * LicenseSignature. Most field getters then trigger signature validation, which throws
 * LicenseException when the key is missing or the signature fails. Each instance caches its
 * validation result, and RSA providers are shared process-wide by container name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using EVDEVAN.Licensing;


namespace EVDEVAN.Licensing {
	public class LicenseBase : IKMSLicense {
		/// <summary>
		/// Each member's numeric value is that field's position in the split blob, so reordering
		/// members changes how every stored blob is read.
		/// </summary>
		protected enum LicensePartIndex  {
			LPI_AssociatedSerial,
			LPI_Count,
			LPI_Customer,
			LPI_Expires,
			LPI_Created,
			LPI_LicenseeString,
			LPI_Product,
			LPI_Serial,
			LPI_SubProduct,
			LPI_Version,
			LPI_Replaces,
			LPI_Container
		}
		
		protected static readonly string				license_part_seperator;
		protected static readonly int					license_part_count;
		/// <summary>
		/// Maps a key container name to the first RSA provider built for it; all instances in the
		/// process share it.
		/// </summary>
		private static Hashtable						containers;
		
		private RSACryptoServiceProvider				rsa_provider;
		private bool									has_key;

		private byte[]									license_signature_blob;
		
		protected string								license_blob;
		private string[]								license_parts;
		/// <summary>
		/// Cached validation result; Parse and the LicenseSignature setter reset it so a new blob
		/// or signature is checked again.
		/// </summary>
		private bool									is_valid;

		private RSAPKCS1SignatureDeformatter			rsa_verifier;
		private SHA1CryptoServiceProvider				sha1_hash;
		
		
		public string PublicKey {
			// Needs LicenseBlob set first, because KeyContainer comes from the parsed fields. A
			// matching key reuses the cached provider, while a different key for an already cached
			// name gets a provider for this instance only, and the cache is left unchanged.
			set {
				if (!containers.ContainsKey(KeyContainer)) {
					CspParameters			csp_params;
					
					csp_params = new CspParameters();
					csp_params.KeyContainerName = KeyContainer + "$Dummy";
					// The 2048-bit key generated here is replaced by FromXmlString, and
					// PersistKeyInCsp false keeps it out of the CSP's stored containers.
					rsa_provider = new RSACryptoServiceProvider(2048, csp_params);
					rsa_provider.PersistKeyInCsp = false;
					rsa_provider.FromXmlString(value);
					containers.Add(KeyContainer, rsa_provider);
				}
				else {
					rsa_provider = (RSACryptoServiceProvider) containers[KeyContainer];
					if (!HasPublicKey(rsa_provider, value)) {
						rsa_provider = new RSACryptoServiceProvider();
						rsa_provider.PersistKeyInCsp = false;
						rsa_provider.FromXmlString(value);
					}
				}
				has_key = true;
			}
		}


		/// <summary>
		/// Keys match when modulus and exponent are byte-for-byte equal; only the public parts are
		/// exported and compared.
		/// </summary>
		private static bool HasPublicKey(RSACryptoServiceProvider provider, string xml) {
			using (RSACryptoServiceProvider supplied = new RSACryptoServiceProvider()) {
				supplied.PersistKeyInCsp = false;
				supplied.FromXmlString(xml);
				RSAParameters held = provider.ExportParameters(false);
				RSAParameters given = supplied.ExportParameters(false);
				return held.Modulus.SequenceEqual(given.Modulus) && held.Exponent.SequenceEqual(given.Exponent);
			}
		}


		protected string[] LicenseParts {
			get {
				if (license_parts == null) {
					license_parts = new string[license_part_count];
				}
				return license_parts;
			}
		}
		

		public string AssociatedSerial {
			get {
				is_valid = IsLicenseValid;

				// An empty field reads as "0".
				if (license_parts[(int) LicensePartIndex.LPI_AssociatedSerial] != "") {
					return license_parts[(int) LicensePartIndex.LPI_AssociatedSerial];
				}
				else {
					return "0";
				}
			}
		}


		public DateTime DateCreated {
			// Parsed with the current culture, and unlike most getters it skips signature
			// validation.
			get { return DateTime.Parse(license_parts[(int) LicensePartIndex.LPI_Created]); }
		}


		public string ConfiguredCount {
			get {
				is_valid = IsLicenseValid;
				
				return license_parts[(int) LicensePartIndex.LPI_Count];
			}
		}
		

		public string Customer {
			get {
				is_valid = IsLicenseValid;
				
				return license_parts[(int) LicensePartIndex.LPI_Customer];
			}
		}

		
		public bool Expired {
			// Compares against local time now; going through Expires also validates the signature.
			get { return Expires < DateTime.Now; }
		}
		
		
		public DateTime Expires {
			get {
				is_valid = IsLicenseValid;
				
				return DateTime.Parse(license_parts[(int) LicensePartIndex.LPI_Expires]);
			}
		}


		public bool IsLicenseValid {
			get {
				// Once true, the result is kept without hashing again; a failing signature throws
				// rather than setting false.
				if (!is_valid) {
					is_valid = ValidateSignature();
				}
				return is_valid;
			}
		}
		
		
		public string KeyContainer {
			get { return license_parts[(int) LicensePartIndex.LPI_Container]; }
		}


		public string LicenseBlob {
			get {
				return license_blob;
			}
			set {
				license_blob = value;
				Parse();
			}
		}

		
		public byte[] LicenseSignature {
			get {
				is_valid = IsLicenseValid;
				return license_signature_blob;
			}
			set { 
				license_signature_blob = value;
				is_valid = false;
			}
		}

		
		public string LicenseeString {
			get {
				is_valid = IsLicenseValid;
				return license_parts[(int) LicensePartIndex.LPI_LicenseeString];
			}
		}
		
		
		public string Product {
			get {
				is_valid = IsLicenseValid;
				return license_parts[(int) LicensePartIndex.LPI_Product];
			}
		}
		
		
		public string Replaces {
			get {
				return license_parts[(int) LicensePartIndex.LPI_Replaces];
			}
		}
		
		
		public string Serial {
			get {
				return license_parts[(int) LicensePartIndex.LPI_Serial];
			}
		}
		
		
		public string SubProduct {
			get {
				is_valid = IsLicenseValid;
				
				return license_parts[(int) LicensePartIndex.LPI_SubProduct];
			}
		}

		
		public string Version {
			get {
				is_valid = IsLicenseValid;
				
				return license_parts[(int) LicensePartIndex.LPI_Version];
			}
		}


		static LicenseBase() {
			license_part_count = Enum.GetValues(typeof(LicensePartIndex)).Length;
			license_part_seperator = "||";
			/*
			 * A static Hashtable lets every instance in the process 
			 * reuse the key containers instead of needlessly 
			 * creating new ones.
			 */
			containers = new Hashtable();
		}
		
		
		public LicenseBase() { }


		public override bool Equals(object obj) {
			LicenseBase		lic;
			
			lic = (obj as LicenseBase);
			// Equal when serial and creation date match; neither side is signature-checked here.
			return (lic != null && Serial == lic.Serial && DateCreated == lic.DateCreated);
		}


		private void Parse() {
			Regex		splitter;
			
			splitter = new Regex(Regex.Escape(license_part_seperator));
			is_valid = false;

			// With a limit of count + 1, extra separators leave a thirteenth element, so only
			// blobs with exactly eleven "||" separators give the twelve parts; more or fewer
			// throw.
			license_parts = splitter.Split(license_blob, license_part_count + 1);
			if (license_parts.Length != license_part_count) {
				throw new LicenseException("Attempt to parse incorrectly formatted license blob was detected");
			}
		}


		private bool ValidateSignature() {
			if (!has_key) {
				throw new LicenseException("Attempt to validate license signature without a public key");
			}

			sha1_hash = new SHA1CryptoServiceProvider();
			// The hash covers the UTF-16 bytes of the whole blob string, so the signature must
			// have been made over the same encoding.
			byte[] signature_hash = sha1_hash.ComputeHash(Encoding.Unicode.GetBytes(LicenseBlob));
			sha1_hash.Clear();
		
			// Verifies as PKCS#1 v1.5 with SHA-1 using the provider chosen by the PublicKey
			// setter.
			rsa_verifier = new RSAPKCS1SignatureDeformatter(rsa_provider);
			rsa_verifier.SetHashAlgorithm("SHA1");
		
			if (!rsa_verifier.VerifySignature(signature_hash, license_signature_blob)) {
				throw new LicenseException("License signature does not validate against the license");
			}
			return true;
		}


		public void Display() {
			using (LicenseDisplay display = new LicenseDisplay(this)) {
				// Shows the license modally in a LicenseDisplay built from this instance.
				display.ShowDialog();
				display.Dispose();
			}
		}
	}
}
