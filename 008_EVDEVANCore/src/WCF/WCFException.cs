using System;

namespace EVDEVAN.Core.WCF
{
    /// <summary>
    /// This exception wraps around any exception thrown on the server side. This way EVDEVANCore can use the same exception on the client side.
    /// </summary>
    public class WCFException : Exception
    {
        public static readonly String TypeName = typeof(WCFException).ToString();

        /// <summary>
        /// Copies the message from thrownException, so it must not be null.
        /// </summary>
        internal WCFException(Exception thrownException) : this(thrownException.Message, thrownException) { }
        internal WCFException(String message, Exception thrownException) : base (message, thrownException) { }

        internal string wcfe_stacktrace;
        internal string wcfe_faulting_method;

        public string FaultingMethod
        {
            get { return wcfe_faulting_method; }
        }

        /// <summary>
        /// Returns the server-side trace held in wcfe_stacktrace, not the local one; stays null
        /// until that field is set.
        /// </summary>
        public override string StackTrace
        {
            get
            {
                return wcfe_stacktrace;
            }
        }
    }
}
