/*
 * Keeps license tokens, each holding a serial, a caller GUID, a licensee string, a creation time
 * and a lease count, and turns them into XML text and back with XmlSerializer.
 * LicenseTokenCollection stores tokens in an ArrayList and implements IBindingList, so a bound
 * view can sort and search them and hear about changes. Add stamps each token with the
 * collection's session time, taken when the collection is built, and then raises ItemAdded.
 * RemoveAt, ApplySort and RemoveSort raise Reset. IndexOf looks a token up by serial, and an empty
 * GUID matches any leasor.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.ComponentModel;

namespace EVDEVAN.Licensing.Consumer
{
	public class LicenseToken
	{
        private Guid   leasors_guid = Guid.Empty;
        private string serial = null;
        private DateTime date_created;
        internal int lease_count;
        /// <summary>
        /// Only the collection's Add writes this field. Every token added to one collection gets
        /// that collection's creation time.
        /// </summary>
        internal DateTime license_manager_session_id;

        private string lt_licensee_string = null;

        public DateTime DateCreated
        {
            get { return date_created; }
            set { date_created = value; }
        }

        public int ActiveLeaseCount 
        {
            get { return lease_count; }
        }

        public Guid LeasorsGuid
        {
            get { return leasors_guid;  }
            set { leasors_guid = value; }
        }

        public string LicenseeString
        {
            get { return lt_licensee_string; }
            set { lt_licensee_string = value; }
        }

        public string Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        public LicenseToken()
        {}

        /// <summary>
        /// A new token starts with one lease and the current local time as its creation time.
        /// </summary>
        public LicenseToken(Guid callersGuid, string the_serial, string licenseeString)
            :this()
        {
            lt_licensee_string = licenseeString;
            leasors_guid = callersGuid;
            serial = the_serial;
            date_created = DateTime.Now;
            lease_count = 1;
        }

        /// <summary>
        /// Null or empty input returns null instead of throwing. XmlSerializer fills only public
        /// read/write properties, which are DateCreated, LeasorsGuid, LicenseeString and Serial. A
        /// token read back therefore has lease_count 0 and a default session time, whatever the
        /// original held.
        /// </summary>
        public static LicenseToken Deserialize(string token_string)
        {
            XmlSerializer serializer;
            LicenseToken make_token = null;

            if (string.IsNullOrEmpty(token_string) == false)
            {
                serializer = new XmlSerializer(typeof(LicenseToken));
                StringReader reader;
                make_token = (LicenseToken)serializer.Deserialize(
                           reader = new StringReader(token_string));
                reader.Close();
            }
            
            return make_token;
        }

        /// <summary>
        /// Identity is serial, leasor GUID and creation time together. Licensee string and lease
        /// count are ignored, so two tokens that differ only in lease count are equal.
        /// </summary>
        public override bool Equals(object obj)
        { 
            return ((LicenseToken)obj).serial == serial &&
                   ((LicenseToken)obj).leasors_guid == leasors_guid &&
                   ((LicenseToken)obj).date_created == date_created;
        }

        /// <summary>
        /// StringWriter keeps its text after Close, so ToString still returns the whole XML
        /// document.
        /// </summary>
        public string Serialize()
        {
            XmlSerializer serializer;
            StringWriter writer = new StringWriter();

            serializer = new XmlSerializer(typeof(LicenseToken));
            serializer.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

         /// <summary>
         /// The date appears twice, as "d" (short date) and "T" (long time), both in the current
         /// thread's culture.
         /// </summary>
         public override string ToString()
        {
            return "Serial: " + Serial.ToString() +
                "  Date Created: " + DateCreated.ToString("d",System.Threading.Thread.CurrentThread.CurrentCulture) +
                " " + DateCreated.ToString("T", System.Threading.Thread.CurrentThread.CurrentCulture) +
                "  Lease Count: " + ActiveLeaseCount.ToString() +
                "  Leasor's GUID: " + leasors_guid.ToString();         
        }
    }

	/// <summary>
	/// Tokens are held as plain objects in the base ArrayList. The typed indexer and Tokens cast
	/// them back to LicenseToken.
	/// </summary>
	public class LicenseTokenCollection : ArrayList, IBindingList
	{
        public new event ListChangedEventHandler ListChanged;

        private ListSortDirection current_sort = ListSortDirection.Descending;

        private bool         is_sorted      = false;
        /// <summary>
        /// AddIndex and RemoveIndex maintain this list, but Find scans every token without
        /// consulting it.
        /// </summary>
        private ArrayList    search_keys    = new ArrayList();
        private PropertyDescriptor sort_property;
        /// <summary>
        /// Captured once, when the collection is constructed, and shared by every token passed
        /// through Add.
        /// </summary>
        private DateTime license_manager_session_id = DateTime.Now;
        private TimeSpan     lease_durration;
		private static readonly EVDEVAN.Core.Log4Net.EvdevanLogger LogTrace = EVDEVAN.Core.Log4Net.LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        public LicenseTokenCollection(TimeSpan the_lease_durration)
		{
            lease_durration = the_lease_durration;
		}

		#endregion

        #region Properties

        public new LicenseToken this[int index] 
        {
            get{ return (LicenseToken)base[index];}
            set{ base[index] = value;}
        }

        /// <summary>
        /// Gets the license tokens in the collection
        /// </summary>
        public LicenseToken[] Tokens 
        {
            // ToArray builds a new array, so changing the returned array does not reorder the
            // collection until it is assigned back.
            get{ return (LicenseToken[])ToArray(typeof(LicenseToken));}
			set
			{
				Clear();
				AddRange(value);
			}
        }

		#endregion

		#region -- Interface IBindingList --
		//------------------------------------------------------------------		
		//  Interface IBindingList
		//------------------------------------------------------------------		
        
		//Members of IBindingList
		#region Events
        //------------------------------------------------------------------		
		private void FireListChangedEvent(ListChangedEventArgs args )
		{
			if (ListChanged !=null)
				ListChanged(this, args);
		}

        private void FireListChangedReset()
        {
            FireListChangedEvent(new ListChangedEventArgs(ListChangedType.Reset, 0, 0));
        }

		#endregion

        #region Properties

		public bool AllowNew
		{
			get{ return true; }
		}

		public bool AllowEdit
		{
			get{ return false; }
		}

		public bool AllowRemove
		{
            get { return false; }
		}

		public bool SupportsChangeNotification
		{
			get{ return true; }
		}

		public bool SupportsSearching
		{
			get{ return true; }
		}

		public bool SupportsSorting 
		{
			get{ return true; }
		}

		public bool IsSorted 
		{
			get{ return is_sorted; }
		}

		public PropertyDescriptor SortProperty 
		{
			get{ return sort_property; }
		}

		public ListSortDirection SortDirection
		{
			get{ return current_sort; }
		}
		#endregion

        #region Methods

		public void AddIndex( PropertyDescriptor property )
		{
			search_keys.Add(property);
		}

		public object AddNew()
		{
			return null;
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			// The && stops before sort_property is read when nothing has been sorted yet, because
			// sort_property is null until the first full sort. Sorting again on the same property
			// name only reverses the current order, and the direction argument is not consulted.
			if (is_sorted && sort_property.Name == property.Name)
			{
				Reverse();
			}
			else
			{
				LicenseToken[] token = Tokens;
				string[] tokens_by_key_string;
				DateTime[] tokens_by_key_datetime;

				// Any property that is not a string is read as a DateTime, so the sort key must be
				// one of these two types.
				if (property.PropertyType == typeof(string))
				{
					tokens_by_key_string = new string[Count];

					for(int index = 0; index < Count; index++)
					{
						// The keys are read in the same order as the token array copied above, so
						// key i belongs to token i.
						tokens_by_key_string[index] = (string)property.GetValue(this[index]);
					}

					// Array.Sort(keys, items) sorts both arrays ascending in step. For example,
					// serials "B","A" with tokens T1,T2 become "A","B" and T2,T1.
					Array.Sort(tokens_by_key_string, token);
				}
				else
				{
					tokens_by_key_datetime = new DateTime[Count];

					for(int index = 0; index < Count; index++)
					{
						tokens_by_key_datetime[index] = (DateTime)property.GetValue(this[index]);
					}

					Array.Sort(tokens_by_key_datetime, token);
				}
            
				// The Tokens setter clears the list and re-adds the sorted array, replacing the
				// old order.
				Tokens	      = token;		
				sort_property = property;
				is_sorted	  = true;
			}

			// Both branches end with a Reset, so a bound view reloads all rows.
			FireListChangedReset();
		}

		public int Find(PropertyDescriptor property, object key)
		{
			for (int index = 0; index < this.Count; index++)
			{
				// object.Equals tolerates null on either side. The scan returns the first match or
				// -1.
				if (object.Equals(property.GetValue(this[index]), key))
					return index;
			}

			return -1;
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			if (search_keys.Contains(property))
				search_keys.Remove(property);
		}

		public void RemoveSort()
		{
			is_sorted = false;
			FireListChangedReset();			
		}

		public override int Add (object value)
		{
			((LicenseToken)value).license_manager_session_id = license_manager_session_id;
			int index = base.Add (value);
			FireListChangedEvent(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
			return index;
		}

        public override void RemoveAt(int index)
        {
            base.RemoveAt(index);
            FireListChangedReset();
        }

        #endregion

		#endregion

		/// <summary>
		/// Returns the first token whose Serial equals serial. Guid.Empty acts as a wildcard: with
		/// tokens (S1,G1) and (S1,G2), IndexOf(Guid.Empty, "S1") returns 0, while IndexOf(G2, "S1")
		/// returns 1.
		/// </summary>
		public virtual int IndexOf(Guid guid, string serial)
		{
			LogTrace.Trace(this, "Input Guid/Serial: {0}/{1}", guid, serial);

			int index = 0;

			try
			{
				for(index = 0; index < Count; index++)
				{
					LicenseToken token = this[index];

					if(token.Serial == serial)
					{
						if (guid == Guid.Empty || token.LeasorsGuid == guid)
							return index;
					}
				}

				return -1;
			}
			catch(Exception e)
			{
				// The log records the position where the scan failed before the exception
				// propagates.
				LogTrace.Error("Exception with i1 " + index.ToString(), e);
				throw e;
			}
		}
    }
}
