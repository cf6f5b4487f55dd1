using System;
using EVDEVAN.Core;

namespace EVDEVAN.Communications.Managed.Transport
{
    /// <summary>
    /// Encapsulates specific errors raised from the Transport layer.
    /// </summary>
    [Serializable]
    public class TransportException : ExceptionWithStatus
        /** Inherits from the framework's Exception class to provide a basic interface for exceptions that offer status codes. */
    {
        /// <summary>
        /// Initializes a new instance of the TransportException class with a specified error message.
        /// </summary>
        /// <param name="message">
        /// The TransportException error message.
        /// </param>
        public TransportException(string message) : base(message, int.MaxValue)
        {
            // No body is needed.
        }

        /// <summary>
        /// Initializes a new instance of the TransportException class with a specified error message and a specified return status code.
        /// </summary>
        /// <param name="message">
        /// The TransportException error message.
        /// </param>
        /// <param name="the_status">
        /// The TransportException return status.
        /// </param>
        public TransportException(string message, int the_status)
            : base(message, the_status)
        {
            // No body is needed.
        }

        /// <summary>
        /// Initializes a new instance of the TransportException class with a specified error message and a
        /// reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">
        /// The TransportException error message.
        /// </param>
        /// <param name="inner_exception">
        /// The InnerException error.
        /// </param>
        public TransportException(string message, Exception inner_exception)
            : base(message, inner_exception, int.MaxValue)
        {
            // No body is needed.
        }

        /// <summary>
        /// Initializes a new instance of the TransportException class with a specified error message and a
        /// reference to the inner exception that is the cause of this exception and a specified return status code.
        /// </summary>
        /// <param name="message">
        /// The TransportException error message.
        /// </param>
        /// <param name="inner_exception">
        /// The InnerException error.
        /// </param>
        /// <param name="the_status">
        /// The TransportException return status.
        /// </param>
        public TransportException(string message, Exception inner_exception, int the_status)
            : base(message, inner_exception, the_status)
        {
            // No body is needed.
        }
    }
}
