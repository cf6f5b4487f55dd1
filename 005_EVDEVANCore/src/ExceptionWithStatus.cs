/*
 * Defines an exception that carries an integer status code with its message. The code survives
 * binary serialization under the key "ErrorCode", which GetObjectData writes and the protected
 * constructor reads back.
 */
using System;
using System.Runtime.Serialization;

namespace EVDEVAN.Core
{
    /// <summary>
    /// An exception that carries a status code along with its message.
    /// </summary>
    [Serializable]
    public class ExceptionWithStatus : Exception
    {
        private int ews_error_code;

        public int ErrorCode
        {
            get { return ews_error_code; }
        }

        public ExceptionWithStatus()
        {
        }

        public ExceptionWithStatus(string message, int the_status) : base(message)
        {
            ews_error_code = the_status;
        }

        public ExceptionWithStatus(string message, Exception inner_exception, int the_status) : base(message, inner_exception)
        {
            ews_error_code = the_status;
        }

        /// <summary>
        /// Runs on deserialization. GetInt32 throws if "ErrorCode" is missing from the stored data,
        /// so this key and the one in GetObjectData must stay identical.
        /// </summary>
        protected ExceptionWithStatus(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ews_error_code = info.GetInt32("ErrorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ews_error_code);
        }
    }
}
