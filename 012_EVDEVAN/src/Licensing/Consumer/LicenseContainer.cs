using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Forms;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Licensing.Consumer
{
	/// <summary>
	/// Licenses are kept as an untyped list; every entry is cast to License, so anything else added
	/// makes the indexers and enumerators throw InvalidCastException.
	/// </summary>
	public class LicenseContainer : ArrayList, IBindingList
	{
		private static readonly EVDEVAN.Core.Log4Net.EvdevanLogger LogTrace = EVDEVAN.Core.Log4Net.LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(LicenseContainer));

		public delegate void LicenseAddedHandler(License the_license);
		public delegate void LicenseUsageChangedHandler(License license, int newUseCount);
		public delegate void LicenseRemovedHandler(License the_license);
		/// <summary>
		/// These events are static, so handlers hear about licenses from every container instance,
		/// not just this one.
		/// </summary>
		public static event LicenseAddedHandler LicenseAdded = null;
		public static event LicenseRemovedHandler LicenseRemovedFromContainer = null;
		public static event LicenseUsageChangedHandler LicenseUsageChanged = null;
		// PerGuid is set during construction of the container because licenses
		// are handed out on a per-class basis.  So a GUID is associated with every
		// class that consumes an SDK Product and for Software as a Service, licenses are
		// handed out on a per-GUID basis.
		// So, for example, if there are 10 licenses for Snap SDK and 5 objects that use the
		// Snap SDK, each object instance will get a license for the Snap SDK with PerGuid
		// set to true.  If Snap SDK is registered as Software as a Service, PerGuid will
		// be set to false and the number of license leases will never diminish.
		public bool PerGuid
		{
			get
			{
				return per_guid;
			}
			set
			{
				per_guid = value;
			}
		}

		public License this[int index]
		{
			get
			{
				return (License) base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		public License this[string serialNumber]
		{
			get
			{
				return FindLicense(serialNumber);
			} // get
		}
		public License[] Licenses
		{
			get
			{
				return (License[])this.ToArray(typeof(License));
			}
			set
			{
				Clear();
				AddRange(value);
			} // set
		}
		public PublicKey[] PublicKeys
		{
			get
			{
				return public_keys;
			}
		}
		public LicenseTokenCollection TokenCollection
		{
			get
			{
				return token_container;
			}
		} // tokenContainer

		/// <summary>
		/// Runs from both constructors, so every container, even an empty one, needs the embedded
		/// key resource; a missing resource stream fails construction.
		/// </summary>
		public void LicenseContainerSetup()
		{
			Stream xmlIn = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EVDEVAN.Licensing.Consumer.Keys.xml");
			XmlSerializer keySerializer;
			TimeSpan lease_timeout;

			keySerializer = new XmlSerializer(typeof(PublicKey[]));
			public_keys = (PublicKey[])keySerializer.Deserialize(xmlIn);
			xmlIn.Close();

			// Tokens are created with a 15-second lease timeout.
			lease_timeout = new TimeSpan(0, 0, 15); // 15 seconds
			token_container = new LicenseTokenCollection(lease_timeout);
		} // LicenseContainerSetup



		private ListSortDirection current_sort = ListSortDirection.Descending;
		private bool is_sorted = false;
		private PropertyDescriptor sort_property = null;
		private ArrayList search_keys = new ArrayList();
		private PublicKey[] public_keys;
		private bool per_guid = true;
		LicenseTokenCollection token_container;
		string load_from_path;

		public LicenseContainer(Array array)
			: base(array)
		{
			LicenseContainerSetup();
		}

		public LicenseContainer()
		{
			LicenseContainerSetup();
		}

		// IBindingList contract

		public event ListChangedEventHandler ListChanged;

		public bool AllowEdit
		{
			get
			{
				return false;
			}
		} // AllowEdit

		public bool AllowNew
		{
			get
			{
				return true;
			}
		} // AllowNew

		public bool AllowRemove
		{
			get
			{
				return false;
			}
		} // AllowRemove

		public bool IsSorted
		{
			get
			{
				return is_sorted;
			}
		} // IsSorted

		public ListSortDirection SortDirection
		{
			get
			{
				return current_sort;
			}
		} // SortDirection

		public PropertyDescriptor SortProperty
		{
			get
			{
				return sort_property;
			}
		} // SortProperty

		public bool SupportsChangeNotification
		{
			get
			{
				return true;
			}
		} // SupportsChangedNotification

		public bool SupportsSearching
		{
			get
			{
				return true;
			}
		} // SupportsSearching

		public bool SupportsSorting
		{
			get
			{
				return true;
			}
		} // SupportsSorting

		public void AddIndex(PropertyDescriptor property)
		{
			search_keys.Add(property);
		} // AddIndex

		public object AddNew()
		{
			return null;
		} // AddNew

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			// A second sort on the same property only reverses the current order; the direction
			// argument is ignored in that case.
			if (is_sorted && sort_property.Name == property.Name)
			{
				this.Reverse();
			}
			else
			{
				String[] sort_string;
				DateTime[] sort_date;
				License[] licenses = Licenses;

				// Any property that is not a string is unboxed as DateTime, so sorting on another
				// type throws InvalidCastException.
				if (property.PropertyType == typeof(string))
				{
					sort_string = new string[this.Count];
					for (int i = 0; i < this.Count; i++)
					{
						sort_string[i] = (string)property.GetValue(this[i]);
					}
					// Sorts the licenses array in step with the keys, so each license keeps its
					// own key.
					Array.Sort(sort_string, licenses);
				}
				else
				{
					sort_date = new DateTime[this.Count];
					for (int i = 0; i < this.Count; i++)
					{
						sort_date[i] = (DateTime)property.GetValue(this[i]);
					}
					Array.Sort(sort_date, licenses);
				} // if
				// Writing back through Licenses clears the list and re-adds the sorted items
				// without going through Add.
				Licenses = licenses;
				sort_property = property;
				is_sorted = true;
			}
			FireListChangedReset();
		} // ApplySort

		public int Find(PropertyDescriptor property, object key)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (Equals(property.GetValue(this[i]), key)) return i;
			}
			return -1;
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			if (search_keys.Contains(property))
			{
				search_keys.Remove(property);
			}
		} // RemoveIndex

		public void RemoveSort()
		{
			is_sorted = false;
			FireListChangedReset();
		} // RemoveSort


		/// <summary>
		/// Order matters: the usage handler is unhooked and tokens are dropped before the list
		/// removal, so a removed license raises no further usage events.
		/// </summary>
		public void Remove(object old_license)
		{
			License the_license = (License) old_license;
			// unsubscribe event listeners
			the_license.UsageChanged -= new License.UsageChangedHandler(this.OnLicenseUsageChanged);
			// remove associated tokens, if any
			RemoveAssociatedToken(the_license);
			// remove the license from our list
			base.Remove(old_license);

			// fire license removed event handlers
			the_license.FireLicenseRemoved();
			if (LicenseRemovedFromContainer != null)
			{
				LicenseRemovedFromContainer( the_license );
			}
		} // Remove


		/// <summary>
		/// Unlike Remove, this raises a ListChanged reset and does not call FireLicenseRemoved or
		/// LicenseRemovedFromContainer.
		/// </summary>
		public override void RemoveAt(int index)
		{
			License the_license = this[index];
			the_license.UsageChanged -= new License.UsageChangedHandler(this.OnLicenseUsageChanged);
			// remove associated tokens, if any
			RemoveAssociatedToken(the_license);
			base.RemoveAt(index);

			FireListChangedReset();
		}


		/// <summary>
		/// AcquireLicense retrieves a license from the license pool based on
		/// product name, sub_product name and version.  If you pass null for
		/// version, it matches whatever version of the product name and sub_product
		/// name it finds.
		/// You can get a license for one sub_product, if there are other associated
		/// sub_products that should work, you can grab a token for one sub_product and
		/// then call AcquireLicense(LicenseToken, sub_product, version) with the token for
		/// the already acquire license.  As long as the value of the token serial
		/// and the serial from the license agree - and the sub_product and/or version is
		/// different - you get a token that matches the sub_product or version
		/// from the license pool.
		/// </summary>
		/// <param name="callers_guid"></param>
		/// <param name="product"></param>
		/// <param name="sub_product"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public LicenseToken AcquireLicense(Guid callers_guid, string product, string sub_product, string version)
		{
			int index;
			LicenseToken new_token = null;
			LicenseBucket license_bucket = new LicenseBucket(this, product, sub_product, version);

			// Every path takes the container monitor; the finally block releases it even when the
			// lookup throws.
			LockLicenseList();
			try
			{
				LogTrace.Trace(this, "Entered - Product/SubProduct/Version: {0}/{1}/{2}", product, sub_product, version);
				// Enumerating the bucket throws once ListChanged fires (an Add, sort or RemoveAt),
				// so nothing in this loop may change the list.
				foreach (License the_license in license_bucket)
				{
					if (the_license.IsLicenseValid && !the_license.Expired)
					{
						// In per-GUID mode the first pass only reuses a token this caller already
						// holds and bumps its lease count; new allocation happens in the second
						// pass.
						if ((PerGuid == true))
						{
							if ((index = token_container.IndexOf(callers_guid, the_license.Serial)) != -1)
							{
								System.Threading.Interlocked.Increment(ref token_container[index].lease_count);
								LogTrace.Trace(this, "Returning existing LicenseToken: {0}", token_container[index]);
								new_token = token_container[index];
								break;
							}
						}
						else
						{
							if (the_license.AllocateIfAvailable())
							{
								new_token = new LicenseToken(callers_guid, the_license.Serial, the_license.LicenseeString);
								token_container.Add(new_token);
								LogTrace.Trace(this, "Returning new LicenseToken: {0}", new_token);
								break;
							}
						} // if
					} // valid, not expired
				} // enum
				// if we did not on this go-around find a LicenseToken (because this is a per_guid license container and the
				// caller already has a license its trying to renew or AcquireLicense
				// was called twice for this product/sub_product, we try one more time giving a new license token
				// to the container.
				if (PerGuid == true && new_token == null)
				{
					// This pass skips the validity and expiry checks made in the first pass.
					foreach (License lic in license_bucket)
					{
						if (lic.AllocateIfAvailable())
						{
							new_token = new LicenseToken(callers_guid, lic.Serial, lic.LicenseeString);
							token_container.Add(new_token);
							LogTrace.Trace(this, "Returning new LicenseToken: {0}", new_token);
							break;
						}
					} // foreach
				}
			} // try
			catch (Exception e)
			{
				LogTrace.Error(this, e);
				// throw e resets the stack trace to this line.
				throw e;
			} // catch
			finally
			{
				UnLockLicenseList();
			} // fin
			LogTrace.Info(this, "Acquired License: {0}", new_token);
			return new_token;
		} // AcquireLicense

		/// <summary>
		/// This looks up the license by serial alone; the bucket built from product, sub_product
		/// and version is never used to filter it.
		/// </summary>
		public LicenseToken AcquireLicense(Guid callers_guid, string product, string sub_product, string version, string serialNumber)
		{
			int index;
			LicenseToken new_token = null;
			LicenseBucket license_bucket = new LicenseBucket(this, product, sub_product, version);

			LockLicenseList();
			try
			{
				LogTrace.Trace(this, "Entered - Product/SubProduct/Version: {0}/{1}/{2}", product, sub_product, version);
				// With an unknown serial the result is null, not an exception.
				License the_license = this[serialNumber];
				if (the_license != null)
				{
					if (the_license.IsLicenseValid && !the_license.Expired)
					{
						if ((PerGuid == true))
						{
							if ((index = token_container.IndexOf(callers_guid, the_license.Serial)) != -1)
							{
								System.Threading.Interlocked.Increment(ref token_container[index].lease_count);
								LogTrace.Trace(this, "Returning existing LicenseToken: {0}", token_container[index]);
								new_token = token_container[index];
							}
							else if (the_license.AllocateIfAvailable())
							{
								new_token = new LicenseToken(callers_guid, the_license.Serial, the_license.LicenseeString);
								token_container.Add(new_token);
								LogTrace.Trace(this, "Returning new LicenseToken: {0}", new_token);
							}
						}
						else
						{
							if (the_license.AllocateIfAvailable())
							{
								new_token = new LicenseToken(callers_guid, the_license.Serial, the_license.LicenseeString);
								token_container.Add(new_token);
								LogTrace.Trace(this, "Returning new LicenseToken: {0}", new_token);
							}
						} // if
					} // valid, not expired
				} // enum
			} // try
			catch (Exception e)
			{
				LogTrace.Error(this, e);
				throw e;
			} // catch
			finally
			{
				UnLockLicenseList();
			} // fin
			LogTrace.Info(this, "Acquired License: {0}", new_token);
			return new_token;
		} // AcquireLicense

		/// <summary>
		/// AcquireLicense searches the LicenseContainer for a Sub-Product license associated with
		/// the product license that was passed in.
		/// </summary>
		/// <param name="associated_token">Token of the product license for which to search
		/// </param>
		/// <param name="sub_product"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public LicenseToken AcquireLicense(Guid callers_guid, LicenseToken associated_token, string sub_product, string version)
		{
			int index;
			LicenseToken new_token = null;

			LockLicenseList();
			try
			{
				LogTrace.Trace(this, "Entered - Associated LicenseToken/SubProduct/Version: {0}/{1}/{2}", associated_token, sub_product, version);
				// This matches children by AssociatedSerial and sub-product only; the child's
				// product is not compared.
				foreach (License the_license in this)
				{	
					LogTrace.Trace(this, "Looking at license {0}/{1}/{2}", the_license, the_license.Product, the_license.SubProduct);
					// license was validated at AcquireLicense time and will be revalidated at product
					// object run time in client code.  For now, we want to match up the two licenses
					// so we can allow the subproduct to be validated because a license for this
					// subproduct was registered.
					if (the_license.IsLicenseValid  && !the_license.Expired)
					{
						// the versions do not necessarily match.  For example, if I license
						// the Java SDK and have two SubProduct licneses under it - one 
						// for Snap and one for Phone Link - the SDK version for Java can't be
						// tied to the version of Snap or Phone Link/
						if (the_license.AssociatedSerial == associated_token.Serial &&
							the_license.SubProduct == sub_product &&
							(version == null || version == "" || the_license.Version == version))
						{
							LogTrace.Trace(this, "Checking 1 {0}/{1}/{2}", the_license, the_license.Product, the_license.SubProduct);
							// Ok, in this if clause we found two licenses that match
							// 1) The license has the serial number of the associated, product license
							// 2) The license subproduct matches
							// 3) The license version matches OR
							//    the callers version is null or ""
							// If this is a per_guid license, we need to find a license with the same
							// GUID so subsequent  AcquireLicense calls from the client for the same
							// service return the same license token (for the same client instance)
							// we don't look up by GUID though - we try and find a GUID match first
							// and if there is no match (signifying this is the first call into AcquireLicense
							// or the caller is requesting additional license copies).
							// If this is not a per_guid license, we're not interested in whether or not the
							// container holds a license we've previously handed out, we just want any license
							// that is still valid (not expired) and has some uses left on it.
							if ((PerGuid == true))
							{
								if ((index = token_container.IndexOf(callers_guid, the_license.Serial)) != -1)
								{
									System.Threading.Interlocked.Increment(ref token_container[index].lease_count);
									LogTrace.Trace(this, "Returning existing LicenseToken: {0}", token_container[index]);
									new_token = token_container[index];
									break;
								}
							}
							else
							{
								if (the_license.AllocateIfAvailable())
								{
									new_token = new LicenseToken(callers_guid, the_license.Serial, the_license.LicenseeString);
									token_container.Add(new_token);
									LogTrace.Trace(this, "Returning new ! PerGUID LicenseToken: {0}", new_token);
									break;
								}
							} // if
						}
					} // valid, not expired
				} // enum
				// if we did not find a license the first time around and this is PerGUID, we create a new LicenseToken
				// since PerGuid was being used, we know the first try failed because this caller has no license so we
				// should just grab whatever we can find.
				if (PerGuid == true && new_token == null)
				{
					// Unlike the fallback in the first overload, this pass still requires a valid,
					// unexpired license.
					foreach (License the_license in this)
					{
						// license was validated at AcquireLicense time and will be revalidated at product
						// object run time in client code.  For now, we want to match up the two licenses
						// so we can allow the subproduct to be validated because a license for this
						// subproduct was registered.
						if (the_license.IsLicenseValid && !the_license.Expired)
						{
							// the versions do not necessarily match.  For example, if I license
							// the Java SDK and have two SubProduct licneses under it - one 
							// for Snap and one for Phone Link - the SDK version for Java can't be
							// tied to the version of Snap or Phone Link/
							if (the_license.AssociatedSerial == associated_token.Serial &&
								the_license.SubProduct == sub_product &&
								(version == null || version == "" || the_license.Version == version))
							{
								LogTrace.Verbose(this, "Checking 2 {0}/{1}/{2}", the_license, the_license.Product, the_license.SubProduct);
								// Ok, in this if clause we found two licenses that match
								// 1) The license has the serial number of the associated, product license
								// 2) The license subproduct matches
								// 3) The license version matches OR
								//    the callers version is null or ""
								// If this is a per_guid license, we need to find a license with the same
								// GUID so subsequent  AcquireLicense calls from the client for the same
								// service return the same license token (for the same client instance)
								// we don't look up by GUID though - we try and find a GUID match first
								// and if there is no match (signifying this is the first call into AcquireLicense
								// or the caller is requesting additional license copies).
								// If this is not a per_guid license, we're not interested in whether or not the
								// container holds a license we've previously handed out, we just want any license
								// that is still valid (not expired) and has some uses left on it.
								if (the_license.AllocateIfAvailable())
								{
									new_token = new LicenseToken(callers_guid, the_license.Serial, the_license.LicenseeString);
									token_container.Add(new_token);
									LogTrace.Trace(this, "Returning new PerGuid LicenseToken: {0}", new_token);
									break;
								}
							}
						}
					}
				} // if PerGUID
			} // try
			catch (Exception e)
			{
				LogTrace.Error(this, e);
				throw e;
			} // catch
			finally
			{
				UnLockLicenseList();
			} // fin
			LogTrace.Info(this, "Acquired License: {0}", new_token);
			return new_token;
		} //AcquireLicense

		/// <summary>
		/// Add appends a license to the container, attaches the matching public key
		/// and subscribes to its usage notifications.
		/// </summary>
		/// <param name="new_license">License to add</param>
		/// <returns>Index of the added license</returns>
		public int Add(object new_license)
		{
			License the_license = (License) new_license;
			bool key_found = false;

			the_license.Container = this;
			// The first public key whose Name equals the license's KeyContainer wins.
			foreach (PublicKey publicKey in public_keys)
			{
				if (publicKey.Name == the_license.KeyContainer)
				{
					the_license.PublicKey = publicKey.Xml;
					key_found = true;
					break;
				}
			}
			if (!key_found)
			{
				throw new ApplicationException("Key container in license key was not found");
			}
			int index = base.Add(new_license);

			the_license.UsageChanged += new License.UsageChangedHandler(this.OnLicenseUsageChanged);
			FireListChangedEvent(new ListChangedEventArgs(ListChangedType.ItemAdded, index, index));
			if (LicenseAdded != null)
			{
				LicenseAdded( the_license );
			}
			return index;
		} // Add

		/// <summary>
		/// AddNewLicense builds a license record using the license blob and license
		/// signature blob and adds it to the list of licenses held by this LicenseContainer
		/// </summary>
		/// <param name="the_license_blob">Base64 encoded license record</param>
		/// <param name="the_license_signature_blob">License record signature</param>
		/// <returns>The added license record</returns>
		public License AddNewLicense(string the_license_blob, byte[] the_license_signature_blob)
		{
			License new_license = new License();
			new_license.LicenseBlob = the_license_blob;
			new_license.LicenseSignature = the_license_signature_blob;
			Add(new_license);
			return new_license;
		} // AddNewLicense



		public static LicenseContainer Deserialize(string repositoryString)
		{
			StringReader sr;
			XmlSerializer the_serializer;
			LicenseContainer license_container = null;

			if (string.IsNullOrEmpty(repositoryString))
				license_container = new LicenseContainer();
			else
			{
				sr = new StringReader(repositoryString);
				the_serializer = new XmlSerializer(typeof(License[]));
				// Licenses placed here through the base constructor skip Add, so no usage handler
				// is attached and LicenseAdded is not raised.
				license_container = new LicenseContainer((License[])the_serializer.Deserialize(sr));
				foreach (License the_license in license_container)
				{
					the_license.Container = license_container;
					the_license.SetPublicKey();
				}  // foreach
			}

			return license_container;
		}

		//
		// static void Deserialize(FileStream repository_stream)
		//
		public static LicenseContainer Deserialize(FileStream repository_stream)
		{
			XmlSerializer the_serializer;
			LicenseContainer license_container = null;

			// A zero-length stream returns null, not an empty container; Load checks the length
			// itself first.
			if (repository_stream.Length != 0)
			{
				the_serializer = new XmlSerializer(typeof(License[]));
				license_container = new LicenseContainer((License[])the_serializer.Deserialize(repository_stream));
				foreach (License the_license in license_container)
				{
					the_license.Container = license_container;
					the_license.SetPublicKey();
					// Hooks each license up by hand, because the array constructor bypasses Add.
					the_license.UsageChanged += new License.UsageChangedHandler(license_container.OnLicenseUsageChanged);
					if (LicenseAdded != null)
					{
						LicenseAdded( the_license );
					}
				}
			}
			return license_container;
		} // Deserialize

		public License FindLicense(string serialNumber)
		{
			foreach (License the_license in this)
			{
				if (the_license.Serial == serialNumber)
				{
					return the_license;
				}
			}
			return null;
		} // FindLicense

		private void FireListChangedEvent(ListChangedEventArgs e)
		{
			if (ListChanged != null)
			{
				ListChanged(this, e);
			}
		} // FireListChangedEvent

		private void FireListChangedReset()
		{
			FireListChangedEvent(new ListChangedEventArgs(ListChangedType.Reset, 0, 0));
		} // FireListChangedReset

		// static void Load
		public static LicenseContainer Load(string file_name_with_path, bool usesPerGuidLicenses)
		{
			LicenseContainer container = null;
			FileStream licenseFile = null;

			try
			{
				// Opened read-write, so a read-only file falls into the catch and loads as an
				// empty container.
				licenseFile = new FileStream(file_name_with_path, FileMode.Open, FileAccess.ReadWrite);
				if (licenseFile.Length != 0)
				{
					container = Deserialize(licenseFile);
				} // if
				else
				{
					container = new LicenseContainer();
				} // if
			} // try
			catch (Exception e)
			{
				container = new LicenseContainer();
			} // try
			// Set after deserialization, since every constructor leaves PerGuid true.
			container.PerGuid = usesPerGuidLicenses;

			// close the stream if it is open
			// unless the file doesn't exist, in which
			// we haven't opened a stream yet
			if (licenseFile != null)
				licenseFile.Close();

			container.load_from_path = file_name_with_path;
			if (container.Count != 0)
			{
				foreach (License lic in container)
				{
					// Licenses whose key container has no matching public key are left without a
					// key and raise no error here.
					foreach (PublicKey publicKey in container.PublicKeys)
					{
						if (publicKey.Name == lic.KeyContainer)
						{
							lic.PublicKey = publicKey.Xml;
							break;
						}
					}
				}
			}
			return container;
		} // Load
		public static LicenseContainer Load(string file_name_with_path)
		{
			return Load(file_name_with_path, true);
		} // Load

		public static LicenseContainer LoadSingle(string file_name_with_path, bool usesPerGuidLicenses)
		{
			LicenseContainer container = null;
			FileStream licenseFile = null;

			try
			{
				licenseFile = new FileStream(file_name_with_path, FileMode.Open, FileAccess.ReadWrite);
				if (licenseFile.Length != 0)
				{
					License[] licenses = new License[1];
					// The file holds one serialized License, not an array like the file Load
					// reads.
					licenses[0] = License.Deserialize(licenseFile);
					container = new LicenseContainer(licenses);
				} // if
				else
				{
					container = new LicenseContainer();
				} // if
			} // try
			catch (Exception e)
			{
				container = new LicenseContainer();
			} // try
			container.PerGuid = usesPerGuidLicenses;

			// close the stream if it is open
			// unless the file doesn't exist, in which
			// we haven't opened a stream yet
			if (licenseFile != null)
				licenseFile.Close();

			container.load_from_path = file_name_with_path;
			if (container.Count != 0)
			{
				foreach (License lic in container)
				{
					foreach (PublicKey publicKey in container.PublicKeys)
					{
						if (publicKey.Name == lic.KeyContainer)
						{
							lic.PublicKey = publicKey.Xml;
							break;
						}
					}
				}
			}
			return container;
		} // Load

		public static LicenseContainer LoadSingle(string file_name_with_path)
		{
			return LoadSingle( file_name_with_path, true);
		}

		/// <summary>
		/// Monitor on the container itself; each call needs a matching UnLockLicenseList on the
		/// same thread.
		/// </summary>
		public void LockLicenseList()
		{
			Monitor.Enter(this);
		} // Lock


		private void OnLicenseUsageChanged(License license, int newUseCount)
		{ 
			try
			{
				// Listener exceptions are swallowed so that they cannot break the license that
				// raised the change.
				if (LicenseUsageChanged != null)
					LicenseUsageChanged(license, newUseCount);
			}
			catch (Exception e)
			{
				// eat this exception
			}
		}


		//
		// void Persist
		//
		public void Persist(FileStream license_repository_stream)
		{
			Serialize(license_repository_stream);
		} // Persist

		public void Persist(string license_repository_file)
		{
			FileStream licenseFile;

			// FileMode.Create truncates an existing file before serializing, so a serialization
			// failure leaves it empty or partial.
			licenseFile = new FileStream(license_repository_file, FileMode.Create, FileAccess.Write);
			try
			{
				Persist(licenseFile);
			}
			finally
			{
				licenseFile.Close();
			}
		}


		public void Persist()
		{
			// load_from_path is set only by Load and LoadSingle; containers from other sources
			// have none.
			this.Persist(load_from_path);
		}


		//
		// void ReleaseLicense
		//
		public void ReleaseLicense(LicenseToken acquired_license)
		{
			LockLicenseList();
			try
			{
				LogTrace.Trace(this, "Entered LicenseToken: {0}", acquired_license);
				bool token_found = false;
				foreach (LicenseToken token in token_container)
				{
					// Only the first token equal to the argument is handled.
					if (acquired_license.Equals(token))
					{
						token_found = true;
						LogTrace.Trace(this, "Found acquired license token with lease count: {0}", token.lease_count);
						bool license_found = false;
						foreach (License the_license in this)
						{
							if (the_license.Serial == acquired_license.Serial)
							{
								LogTrace.Info(this, "Releaseing License: {0}", token);
								// A shared token frees its seat at once; a per-GUID token frees it
								// only when its last lease is released. With lease_count 2, the
								// first release leaves the seat allocated.
								if (PerGuid == false || (System.Threading.Interlocked.Decrement(ref token.lease_count)) == 0)
								{
									// Removing the token inside foreach is safe only because both
									// loops break right after.
									token_container.Remove(token);
									the_license.DecrementActiveLeaseCount();
									the_license.FireUsageChanged();
								}
								license_found = true;
								break;
							}
						} // foreach
						if (!license_found)
						{
							LogTrace.Info(this, "License serial {0} could not be found", acquired_license.Serial);
						}
						break;
					}
				} // foreach
				if (!token_found)
				{
					LogTrace.Info(this, "Could not find LicenseToken {0}", acquired_license);
				}
			} // try
			catch (Exception e)
			{
				LogTrace.Error(this, e);
				throw e;
			} // catch
			finally
			{
				UnLockLicenseList();
			}
		} // ReleaseLicense

		//
		// void RemoveAssociatedToken
		//
		private void RemoveAssociatedToken(License old_license)
		{
			// This starting value is overwritten before use.
			int index = 1;
			LogTrace.Trace(this, "Entered License: {0}", old_license);
			// Only tokens held under Guid.Empty are removed; tokens held by real callers stay in
			// the collection.
			while ((index = token_container.IndexOf(Guid.Empty, old_license.Serial)) != -1)
			{
				token_container.RemoveAt(index);
			} // while
		} // RemoveAssociatedToken

		//
		// LicenseToken RenewLicense
		//

		public LicenseToken RenewLicense(LicenseToken acquired_license)
		{
			// The same token comes back unchanged; nothing about the lease is touched.
			return acquired_license;
		} // RenewLicense

		//
		// string Serialize
		//
		// Summary:
		//     This is a serialize function.
		//
		// Description:
		//     This function serializes the licenses to XML.
		//
		// Returns:
		//     A string of serialized data.
		//
		public string Serialize()
		{
			XmlSerializer serializer;
			StringWriter serialized_licenses;

			serializer = new XmlSerializer(typeof(License[]));
			serialized_licenses = new StringWriter();
			serializer.Serialize(serialized_licenses, this.Licenses);
			serialized_licenses.Close();
			return serialized_licenses.ToString();
		} // Serialize

		public void Serialize(FileStream repository_stream)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(typeof(License[]));
			// Truncates first so that a shorter document leaves no old bytes behind. The write
			// starts at the current position, so the stream should be at 0.
			repository_stream.SetLength(0);
			serializer.Serialize(repository_stream, this.Licenses);
		} // Serialize

		//
		// void Unlock
		//
		public void UnLockLicenseList()
		{
			Monitor.Exit(this);
		} // Unlock

	}

}
