using System;
using System.Text;

namespace EVDEVAN.Emulation.License
{
	/// <summary>
	/// What an emulation licence grants. Its text is a licence blob laid out as LicenseBase's
	/// (011): twelve parts joined by "||", of which the expiry, product and version are read here.
	/// </summary>
	public class LicenseInfo
	{
		private const string PartSeparator = "||";
		private const int ExpiresPart = 3;
		private const int ProductPart = 6;
		private const int VersionPart = 9;
		private const int PartCount = 12;

		private readonly string li_license_string;
		private readonly string[] li_parts;

		private LicenseInfo(string licenseString)
		{
			li_license_string = licenseString;
			li_parts = licenseString.Split(new[] { PartSeparator }, StringSplitOptions.None);
			if (li_parts.Length != PartCount)
				throw new FormatException("Attempt to parse incorrectly formatted license blob was detected");
		}

		public DateTime Expiration
		{
			get { return DateTime.Parse(li_parts[ExpiresPart]); }
		}

		public string Product
		{
			get { return li_parts[ProductPart]; }
		}

		public string ProductVersion
		{
			get { return li_parts[VersionPart]; }
		}

		/// <summary>
		/// The blob's text as UTF-16 bytes, the encoding its signature is computed over.
		/// </summary>
		public byte[] LicenseBytes
		{
			get { return Encoding.Unicode.GetBytes(li_license_string); }
		}

		public static LicenseInfo FromLicenseBytes(byte[] licenseBytes)
		{
			return FromLicenseString(Encoding.Unicode.GetString(licenseBytes));
		}

		public static LicenseInfo FromLicenseString(string licenseString)
		{
			return new LicenseInfo(licenseString);
		}
	}
}
