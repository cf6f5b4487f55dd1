/*
 * Wraps a string so that ordering, equality and hashing all ignore case under invariant-culture
 * rules, letting it serve as a key in sorted or hashed collections.
 */
using System;

namespace EVDEVAN.Core
{
	public class CaseInsenstiveString : IEquatable<CaseInsenstiveString>, IComparable, IComparable<CaseInsenstiveString>
	{
		string cis_string;
		public string String
		{
			get
			{
				return cis_string;
			}
			set
			{
				this.cis_string = value;
			}
		}
		public CaseInsenstiveString()
		{

		}
		public CaseInsenstiveString(string content)
			: this()
		{
			this.cis_string = content;
		}
		public int CompareTo(CaseInsenstiveString other)
		{
			// A null inner string sorts before any non-null one, and two nulls compare equal.
			return string.Compare(cis_string, other.cis_string, StringComparison.InvariantCultureIgnoreCase);
		}

		public int CompareTo(object other)
		{
			// The cast throws InvalidCastException for any object that is not this type.
			return this.CompareTo((CaseInsenstiveString)other);
		}

		public bool Equals(CaseInsenstiveString other)
		{
			return string.Equals(cis_string, other.cis_string, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			// Strings that differ only in case hash alike, as Equals needs for dictionary keys.
			return cis_string == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(cis_string);
		}

		public override string ToString()
		{
			return this.cis_string;
		}
	}
}
