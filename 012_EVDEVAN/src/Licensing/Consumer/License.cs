/*
 * Represents a license that counts leases handed out against its configured count, saves and loads
 * itself as XML through XmlSerializer, and raises events when usage changes or the license is
 * removed. AllocateIfAvailable checks LeasesAvailable and increments the count under a lock on the
 * instance, while the increment and decrement helpers use Interlocked so that each change is
 * atomic. The Container setter must be given a value before SetPublicKey runs, because that method
 * searches the container's public keys. ToString returns an id created once in the constructor.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using p = EVDEVAN.Core.Log4Net;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;


namespace EVDEVAN.Licensing.Consumer
{
	public class License : LicenseBase 
	{
		/*
         * Static members.
         */
		private static readonly p.EvdevanLogger LogTrace = p.LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /*
         * Member Variables.
         */ 
		LicenseContainer container;

		/// <summary>
		/// Number of leases currently held; it is changed only through Interlocked, so concurrent
		/// increments and decrements are not lost.
		/// </summary>
		int		active_lease_count;
		string	ltuid_id_string;

		public delegate void LicenseRemovedHandler();
		public event LicenseRemovedHandler LicenseRemoved;

		public delegate void UsageChangedHandler(License the_license, int new_use_count);
		public event UsageChangedHandler UsageChanged;

		// Used when parsing out and processing a license.
		internal LicenseContainer Container 
		{
			set { container = value; }
		}

		public int ActiveLeaseCount 
		{
			get { return active_lease_count; }
		}

		public bool LeasesAvailable 
		{
			get 
			{
				// A lease is available only while the license has not expired and the count is
				// below ConfiguredCount parsed as an integer. With ConfiguredCount "5" and four
				// leases held, one more is allowed. int.Parse throws if ConfiguredCount is not a
				// valid integer.
				return Expired == false
					&& this.active_lease_count < int.Parse(this.ConfiguredCount);
			}
		}

		public byte [] LicenseSignature 
		{
			get { return base.LicenseSignature; }
			set { base.LicenseSignature = value; }
		}

		/**********************************************************/
		public License() 
		{	
			ltuid_id_string = p.LTUniqueId.CreateLTUniqueId(this);
		}
		/**********************************************************/
		public bool AllocateIfAvailable() 
		{
			bool ret_val;

			// The lock makes the check and the increment one step, so two callers cannot both take
			// the last lease.
			Monitor.Enter(this);
			ret_val = LeasesAvailable;
			if (ret_val == true) 
			{
				IncrementActiveLeaseCount();
			}
			Monitor.Exit(this);
			
			// This is raised outside the lock whether or not a lease was taken, so handlers always
			// receive the current count.
			FireUsageChanged();

			return ret_val;
		}

		/**********************************************************/
		public static License Deserialize(String the_xml) 
		{	
			License the_license;
			
			System.IO.StringReader reader;

			XmlSerializer serializer = new XmlSerializer(typeof(License));

			reader = new StringReader(the_xml);
			try 
			{	
				// Any failure, including malformed XML, is wrapped in an ApplicationException that
				// keeps the original as its inner exception.
				the_license  = (License)serializer.Deserialize(reader);
			}
			catch(Exception e) 
			{
				throw new ApplicationException("Failure loading license string", e);
			}
			finally
			{
				reader.Close();
			}

			return(the_license);
		}

		/**********************************************************/
		public static License Deserialize(Stream stream) 
		{
			License license_object = null;

			XmlSerializer serializer = new XmlSerializer(typeof(License));

			try 
			{	
				license_object = (License)serializer.Deserialize(stream);
			}
			catch(Exception e) 
			{
				throw new ApplicationException("Failure loading license stream", e);
			}
			finally 
			{
				// The stream is closed even on success, so the caller cannot reuse it afterwards.
				stream.Close();
			}
			return(license_object);
		}
				
		/**********************************************************/
		public static License DeserializeFromFile(string licenseFilePath) 
		{
			Stream stream = null;

			License license_object = null;
			try 
			{
				stream = new FileStream(licenseFilePath, FileMode.Open, FileAccess.Read);

				try 
				{
					license_object = Deserialize(stream);
				}
				catch (Exception e) 
				{
					throw e;
				}
			}
			catch (Exception e) 
			{
				// Errors from Deserialize are already ApplicationException and are wrapped a
				// second time here.
				throw new ApplicationException("Failure loading license file", e);
			}
			finally 
			{
				if (stream != null) 
				{
					stream.Close();
				}
			}
			return license_object;
		}

		/**********************************************************/
		internal int DecrementActiveLeaseCount() 
		{
			LogTrace.Verbose(this, "Entered Current count {0}", active_lease_count);
			// Returns the count after decrementing. The logged value is read before the change and
			// may be out of date under contention.
			return Interlocked.Decrement(ref active_lease_count);
		}

		/**********************************************************/
		internal void FireUsageChanged() 
		{
			if (UsageChanged != null) 
			{
				UsageChanged(this, ActiveLeaseCount);
			}
		}

		/**********************************************************/
		internal int IncrementActiveLeaseCount() 
		{
			LogTrace.Verbose(this, "Entered Current count {0}", active_lease_count);
			return Interlocked.Increment(ref active_lease_count);
		}

		/**********************************************************/
		internal void FireLicenseRemoved() 
		{
			if (LicenseRemoved != null) 
			{
				LicenseRemoved();
			}
		}

		/**********************************************************/
		public string Serialize() 
		{
			StringWriter sw;
			XmlSerializer xs = new XmlSerializer(typeof(License));
			sw = new StringWriter();
			xs.Serialize(sw, this);
			// A StringWriter keeps its text after Close, so ToString still returns the XML.
			sw.Close();
			return sw.ToString();
		}
		/**********************************************************/
		public void Serialize(Stream stream) 
		{
			XmlSerializer xs = new XmlSerializer(typeof(License));
			xs.Serialize(stream, this);
			// The caller's stream is closed after writing.
			stream.Close();
		}

		/**********************************************************/
		public void SerializeToFile(string licenseFilePath) 
		{
			Stream stream = null;

			try 
			{
				// FileMode.Create overwrites any existing file at this path.
				stream = new FileStream(licenseFilePath, FileMode.Create, FileAccess.Write);
				Serialize(stream);
			}
			catch (Exception e) 
			{
				throw new ApplicationException("Failure saving license file", e);
			}
			finally 
			{
				if (stream != null) 
				{
					stream.Close();
				}
			}
		}

		/**********************************************************/
		internal void SetPublicKey() 
		{
			// Uses the first key whose Name equals KeyContainer. If no key matches, the method
			// throws.
			foreach (PublicKey key in container.PublicKeys) 
			{
				if (key.Name == KeyContainer) 
				{
					this.PublicKey = key.Xml;
					return;
				}
			}
			throw new ApplicationException("Key container in imported license key was not found");
		}

		/**********************************************************/
		public override string ToString()
		{
			return ltuid_id_string;
		}
	}
}
