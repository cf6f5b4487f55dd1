using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EVDEVAN.Core
{
    /// <summary>
    /// A failed Windows call: the message, and the status it returned with the system's text for it.
    /// </summary>
    [Serializable]
    public class W32Exception : ExceptionWithStatus
    {
        public W32Exception(string message, int the_status)
            : base(message + " - status 0x" + the_status.ToString("X8") + ": " + new Win32Exception(the_status).Message, the_status)
        {
        }

        protected W32Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by a member that must never be called on this class.
    /// </summary>
    public static class ShouldNotBeCalled
    {
        public static InvalidOperationException GeneratedException
        {
            get { return new InvalidOperationException("This member should not be called"); }
        }
    }
}
