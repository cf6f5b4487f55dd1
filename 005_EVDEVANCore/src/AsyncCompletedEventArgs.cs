/*
 * Extends the framework's AsyncCompletedEventArgs with a typed, read-only result. The shorter
 * constructors set canceled to false and user state to null, and the shortest also leaves the
 * error null.
 */
using System;
using System.ComponentModel;

namespace EVDEVAN.Core
{

	public class AsyncCompletedEventArgs<TResult> : AsyncCompletedEventArgs
	{
		TResult arwe_result;

		public TResult Result
		{
			get { return arwe_result; }
		}

		public AsyncCompletedEventArgs(Exception error, bool canceled, object userState, TResult result)
			: base(error, canceled, userState)
		{
			arwe_result = result;
		}

		public AsyncCompletedEventArgs(Exception error, TResult result)
			: this(error, false, null, result) { }

		public AsyncCompletedEventArgs(TResult result)
			: this(null, false, null, result) { }
	}
}
