/*
 * Enumerates a LicenseBucket by walking the underlying container's indices and skipping those the
 * bucket's Filter rejects. It subscribes to the bucket's ListChanged event, so after any change
 * Reset, Current and MoveNext throw InvalidOperationException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using EVDEVAN.Licensing.Consumer;

namespace EVDEVAN.Licensing.Consumer
{

	public class LicenseBucketEnumerator : IEnumerator
	{
		private LicenseBucket bucket;
		/// <summary>
		/// -1 places the enumerator before the first element.
		/// </summary>
		private int index = -1;
		private bool valid = true;

		public LicenseBucketEnumerator(LicenseBucket bucket)
		{
			this.bucket = bucket;
			this.bucket.ListChanged += new ListChangedEventHandler(OnListChanged);
		}

		public void Reset()
		{
			if (!valid)
			{
				throw new InvalidOperationException("LicenseBucket collection changed");
			} // if
			index = -1;
		} // Reset


		public object Current
		{
			get
			{
				if (!valid)
				{
					throw new InvalidOperationException("LicenseBucket collection changed");
				}
				if (index < 0 || index >= bucket.Licenses.Count)
				{
					throw new InvalidOperationException("Enumerator for LicenseBucket is out of range");
				}
				return bucket.Licenses[index];
			}
		}

		public bool MoveNext()
		{
			if (!valid)
			{
				throw new InvalidOperationException("LicenseBucket collection changed");
			}
			// The pre-increment loop stops at the first accepted index or at Count. For example,
			// with Count 3 and no match, index ends at 3 and false is returned.
			while (++index < bucket.Licenses.Count)
			{
				if (bucket.Filter(index))
				{
					break;
				}
			}
			if (index < bucket.Licenses.Count)
			{
				return true;
			}
			return false;
		} // MoveNext

		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			valid = false;
		} // OnListChanged

	} // class

} // namespace 
