using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Proxies;
using System.Security;
using System.Security.Permissions;



namespace EVDEVAN.Core.Security
{
    /// <summary>
    /// SSPIException will get thrown back to the engine on an error.  This 
    ///  exception is logged and returned to the engine and the client.
    /// </summary>
    [Serializable]
    public class SSPIException : W32Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SSPIException"/> class.
        /// </summary>
        /// <param name="ex_message">The message that describes the error.</param>
        /// <param name="the_status">The status associated with the error.</param>
        public SSPIException(string ex_message, int the_status) : base(ex_message, the_status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SSPIException"/> class.
        /// </summary>
        /// <param name="ex_message">The message that describes the error.</param>
        public SSPIException(string ex_message) : base(ex_message, 0)
        {
        }
    } //end of SSPIException

} //end of namespace EVDEVAN.Core.Security
