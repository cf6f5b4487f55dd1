/*
 * Declares what a signed license exposes: parsed fields such as serial, product and expiry, a
 * validity flag, the settable blob and signature that drive them, and a display call.
 */
using System;


namespace EVDEVAN.Licensing {
	public interface IKMSLicense {
		string AssociatedSerial {
			get;
		}
		string ConfiguredCount {
			get;
		}
		DateTime DateCreated {
			get;
		}
		string Customer {
			get;
		}
		bool Expired {
			get;
		}
		DateTime Expires {
			get;
		}
		bool IsLicenseValid {
			get;
		}
		string KeyContainer {
			get;
		}
		string LicenseBlob {
			get;
			set;
		}
		byte[] LicenseSignature {
			get;
			set;
		}
		string LicenseeString {
			get;
		}
		string Product {
			get;
		}
		string Replaces {
			get;
		}
		string Serial {
			get;
		}
		string SubProduct {
			get;
		}
		string Version {
			get;
		}

		void Display();
	}
}
