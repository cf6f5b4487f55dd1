using System;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// A general application exception for the WPF library, to disambiguate the
    /// source of the exception and attach messages explaining why the exception
    /// arose.
    /// </summary>
    /// <remarks>
    /// While this is ultimately self explanatory, I do have some thoughts and opinions
    /// on application exceptions that are worthy of writing down somewhere... so these
    /// are here:
    /// 
    /// 1. All exceptions should derive from ApplicationException, which makes it easy
    /// to tell in your code (and in the debugger) the difference between an ordinary
    /// exception and an applications exception indicating a programming (logical)
    /// error.
    /// 
    /// 2. Normally you won't try to suppress these in code, although this can happen
    /// in libraries like this one for the purposes of compatibility where the docs
    /// explicity state what behavior can be modified.  (eg, exceptions return false)
    /// 
    /// 3. Application exceptions should be used as warnings - if you get one, you're
    /// not supposed to give up but rather try to redo the 'right way' or something
    /// along those lines, allowing the application to recover if possible.
    /// </remarks>
    public class WPFException : System.ApplicationException 
    {
        #region Constructors

        /// <summary>
        /// Private so that the exception cannot be created without a message.
        /// </summary>
        private WPFException() { }

        /// <summary>
        /// Catching ApplicationException also catches this type, because it derives from it.
        /// </summary>
        public WPFException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Chains to the two-argument constructor with no inner exception.
        /// </summary>
        public WPFException(string message) : this(message, null) { }

        #endregion
    }
}
