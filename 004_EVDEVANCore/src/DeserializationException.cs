/*
 * Exception that carries a message together with the underlying exception that caused a
 * deserialization failure.
 */
using System;

namespace EVDEVAN.Core
{
	public class DeserializationException : System.ApplicationException
	{
		public DeserializationException(string message, System.Exception innerException) : base(message, innerException)
		{
		}
	}
}
