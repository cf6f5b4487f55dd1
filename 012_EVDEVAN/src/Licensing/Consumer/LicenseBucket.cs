/*
 * Presents a filtered view of a LicenseContainer: licenses whose product, sub-product and optional
 * version match the values given at construction. Enumeration goes through
 * LicenseBucketEnumerator, which asks Filter about each container index. Container ListChanged
 * events are re-raised through this bucket so enumerators can notice changes.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace EVDEVAN.Licensing.Consumer
{
	public class LicenseBucket : IEnumerable
	{

		private LicenseContainer lb_licenses;
		private string lb_product;
		private string lb_sub_product;
		private string lb_version;

		public event ListChangedEventHandler ListChanged;

		internal License this[int index]
		{
			get
			{
				return lb_licenses[FindIndex(index)];
			}
		}
		internal LicenseContainer Licenses
		{
			get
			{
				return lb_licenses;
			}
		}
		internal string Product
		{
			get
			{
				return lb_product;
			}
		}
		internal string SubProduct
		{
			get
			{
				return lb_sub_product;
			}
		}
		internal string	Version
		{
			get
			{
				return lb_version;
			}

		}

		public LicenseBucket(LicenseContainer licenses, string product, string sub_product, string version)
		{
			lb_licenses = licenses;
			lb_product = product;
			lb_sub_product = sub_product;
			lb_version = version;
			// Relays container changes through OnListChanged, with this bucket as the sender.
			licenses.ListChanged += new ListChangedEventHandler(OnListChanged);
		}
		public IEnumerator GetEnumerator()
		{
			return new LicenseBucketEnumerator(this);
		}
		internal bool Filter(int index)
		{
			License license = lb_licenses[index];
			if (license.Product == lb_product)
			{
				// A null bucket version accepts any license version.
				if (lb_version == null || license.Version == lb_version)
				{
					// Sub-products match when both are null, or when both are non-null and equal.
					if (license.SubProduct == null && lb_sub_product == null || license.SubProduct != null && lb_sub_product != null
						&& license.SubProduct == lb_sub_product)
					{
						return true;
					} // if
				} // if
			} // if
			return false;
		}  // Filter

		internal int FindIndex(int index)
		{
			// Starting at -1 lets the first pre-increment test position 0.
			int i = -1;
			do
			{
				++i;
			} while (!Filter(i));
			return i;
		} // FindIndex



		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			if (ListChanged != null)
			{
				ListChanged(this, e);
			} // if
		} // OnListChanged

	} // class

} // namespace
