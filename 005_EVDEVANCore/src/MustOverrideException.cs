using System;
using System.Diagnostics;

namespace EVDEVAN.Core
{
    /// <summary>
    /// Thrown by a base-class member that each subclass is meant to override.
    /// </summary>
    public class MustOverrideException : NotImplementedException
    {
        public MustOverrideException(string message) : base(message)
        {
        }

        /// <summary>
        /// A new exception naming the member that was called without an override.
        /// </summary>
        public static MustOverrideException GeneratedException
        {
            get
            {
                var caller = new StackFrame(1).GetMethod();
                return new MustOverrideException((caller == null ? "A member" : caller.DeclaringType + "." + caller.Name) + " must be overridden");
            }
        }
    }
}
