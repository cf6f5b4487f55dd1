/*
 * Defines an emulation error that writes a verbose trace entry each time one is constructed.
 */
using System;
using System.Reflection;

namespace EVDEVAN.Protocol.Emulation
{
    public class EmulationException : ApplicationException
    {
        static EVDEVAN.Core.Log4Net.EvdevanLogger LogTrace = EVDEVAN.Core.Log4Net.LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public EmulationException(string message, Exception inner_exception) : base (message, inner_exception)
        {
            LogTrace.Verbose(this, "Constructed");
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null inner exception, so the trace entry
        /// is written there.
        /// </summary>
        public EmulationException(string message) : this(message, null)
        {
        }

        public override string ToString()
        {
            // Returns only the prefix and message, leaving out the stack trace and inner
            // exception.
            return "EmulationException: " + this.Message;
        }
    }
}
