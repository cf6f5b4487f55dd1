namespace EVDEVAN.Licensing
{
    using System;

    /// <summary>
    /// Represents and License related error.
    /// </summary>
    [Serializable]
    public class LicenseException : EVDEVAN.Core.ExceptionWithStatus
    {
        /// <summary>
        /// Message describing the error.
        /// </summary>
        /// <returns>The error message.</returns>
        new public string Message
        {
            // Hides the base Message with new rather than overriding it, so the static type picks
            // the member. The text is the same either way because this getter only forwards to the
            // base.
            get{return base.Message;}
        }

        /// <summary>
        /// Error code associated with this exception.
        /// </summary>
        /// <returns>Code that Identifies error.</returns>
        new public int ErrorCode
        {
            // The message-only constructor sets this to 0.
            get{return base.ErrorCode;}
        }

        /// <summary>
        /// Creates a license error with a message and an error code.
        /// </summary>
        /// <param name="message">Message describing the error.</param>
        /// <param name="error_code">Code that identifies the error.</param>
        public LicenseException(string message, int error_code)
            :base(message, null, error_code)
        {
        }

        /// <summary>
        /// Creates a license error with a message and error code 0.
        /// </summary>
        /// <param name="message">Message describing the error.</param>
        public LicenseException(string message)
            :this(message, 0)
        {
        }

        /// <summary>
        /// Creates a license error without a message.
        /// </summary>
        public LicenseException()
        {
        }
    }
}
