using System.IO;
using System.Xml.Serialization;

namespace EVDEVAN.Emulation.License
{
	/// <summary>
	/// A signed licence file, in the licence XML of the licence consumer (012): the blob and its
	/// RSA signature over the blob's UTF-16 bytes.
	/// </summary>
	[XmlRoot("License")]
	public class SignedLicenseBlob
	{
		public string LicenseBlob;

		[XmlElement("LicenseSignature")]
		public byte[] Signature;

		public static SignedLicenseBlob Deserialize(Stream stream)
		{
			return (SignedLicenseBlob)new XmlSerializer(typeof(SignedLicenseBlob)).Deserialize(stream);
		}
	}
}
