using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Collections;
using System.Linq;

namespace EVDEVAN.Core
{
	/// <summary>
	/// Name-value-paired list
	/// Used in making sure that all the parameters are named and valued correctly
	/// </summary>
	[DataContract]
	public class NameValuePairCollection : IEnumerable<KeyValuePair<string, string>>, IFormattable
	{

		// Created and editted without threading in mind.  All
		// functions assume that nothing changes while it's 
		// doing something.

		/// <summary>
		/// List of valid names, used for validation.
		/// </summary>
		#region Valid Names
		[DataMember (Order=1)]
		List<string> nvpb_valid_names;
		#endregion

		#region ValidiateNames
		[DataMember(Order=1)]
		private bool nvpb_validate_names = true;
		/// <summary>
		/// turn off and on validation of the name/value pairs during the Add function calls
		/// </summary>
		public bool ValidiateNames 
		{
			get { return nvpb_validate_names; }
			set { nvpb_validate_names = value; }
		}
		#endregion

		/// <summary>
		/// After deserialization the constructors do not run, so OnDeserialized gives the restored
		/// dictionary its case-insensitive comparer again.
		/// </summary>
		[DataMember (Order=2)]
		Dictionary<string, string> nvpb_name_value_pairs;

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			nvpb_name_value_pairs = new Dictionary<string, string>(nvpb_name_value_pairs, StringComparer.InvariantCultureIgnoreCase);
		}

		public NameValuePairCollection()
		{
			nvpb_valid_names = new List<string>();
			nvpb_name_value_pairs = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}

		public NameValuePairCollection(IEnumerable<string> nameList)
		{
			nvpb_valid_names = new List<string>(nameList);
			// Enumerates nameList a second time for the capacity, so a single-pass sequence gives
			// a zero capacity.
			nvpb_name_value_pairs = new Dictionary<string, string>(nameList.Count(), StringComparer.InvariantCultureIgnoreCase);
		}

		public NameValuePairCollection Clone()
		{
			NameValuePairCollection clone = new NameValuePairCollection();
			clone.nvpb_validate_names = nvpb_validate_names;
			clone.nvpb_valid_names = new List<string>(nvpb_valid_names);
			// The comparer is passed again so the copy still matches names ignoring case.
			clone.nvpb_name_value_pairs = new Dictionary<string, string>(nvpb_name_value_pairs, StringComparer.InvariantCultureIgnoreCase);
			return clone;
		}

		/// <summary>
		/// Allows users to allocate names at run time, before using them to would normally be
		/// impossible since the the structure requires names to be added along side their
		/// values.  This function gets around that requirement, allow users to specify for
		/// future reference all the valid names that can be used.
		/// </summary>
		/// <param name="name">The name that will be later added.</param>
		public void Add(string name)
		{
			// Duplicates are allowed in this list and do no harm, since only Contains is used on
			// it.
			nvpb_valid_names.Add(name);
		}

		/// <summary>
		/// Add an individual Name-Value pair
		/// </summary>
		/// <param name="name">The name of the parameter</param>
		/// <param name="value">The value of the parameter</param>
		public void Add(string name, string value)
		{
			// With validation on, the name must have been registered first through Add(name) or
			// the constructor list.
			if (ValidiateNames == true && !IsValidName(name))
			{
				throw new ApplicationException(String.Format("NVP ({0},{1}) has an invalid Name", name, value));
			}

			// Duplicate names, compared ignoring case, throw ArgumentException; a null name throws
			// ArgumentNullException.
			nvpb_name_value_pairs.Add(name, value);
		}

		public string this[string key]
		{
			get
			{
				// A missing key throws KeyNotFoundException rather than returning null.
				return nvpb_name_value_pairs[key];
			}
		}
		
		private string Format(string key, string value)
		{
			return key + "=" + value;
		}

		public bool IsValidName(string name)
		{
			return nvpb_valid_names.Contains(name, StringComparer.InvariantCultureIgnoreCase);
		}

		#region IEnumerable<KeyValuePair<string,string>> Members

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{ 
            return nvpb_name_value_pairs.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return nvpb_name_value_pairs.GetEnumerator();
		}
		#endregion

		public IEnumerable<string> KeyEnumerator
		{
		  get
		  {
			// Keys are yielded lazily, so changing the collection while enumerating throws
			// InvalidOperationException.
			foreach(string key in nvpb_name_value_pairs.Keys)
			{
		       yield return key;
			}
		  }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> nvp in this.nvpb_name_value_pairs)
			{
				sb.AppendLine(this.Format(nvp.Key, nvp.Value));
			}
			return sb.ToString();
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			StringBuilder sb;
			string retval;

			// A format containing "E" escapes values: for example "a b/c" becomes "a/20b/2Fc". The
			// slash is replaced first so the added escapes are not escaped again.
			if (!string.IsNullOrEmpty(format) && format.Contains("E"))
			{
				sb = new StringBuilder();
				foreach (KeyValuePair<string, string> nvp in this.nvpb_name_value_pairs)
				{
					sb.AppendLine(this.Format(nvp.Key, nvp.Value?.Replace("/", "/2F")
																.Replace(Environment.NewLine, "/0D/0A")
																.Replace(" ", "/20")));
				}
				retval = sb.ToString();
			}
			else
			{
				// Any other format, including null or empty, gives the plain "name=value" lines,
				// one per pair.
				retval = this.ToString();
			}
			return retval;
		}
	}
}
