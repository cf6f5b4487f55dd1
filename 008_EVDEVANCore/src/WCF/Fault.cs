/*
 * Carries server exceptions across WCF as typed faults and rebuilds them on the client.
 * WCFFaultHandlerAttribute, placed on a contract, adds an error handler of a given type to the
 * service dispatcher and to the client's callback dispatcher. WCFFaultHandler turns any exception
 * that is not already a FaultException<WCFFault> into one, wrapping it in a WCFFault that stores
 * the faulting type and an ExceptionDetail. On the client, WCFFault.Reconstitute rebuilds the
 * exception chain from that detail and returns a WCFException holding the server stack trace and
 * faulting method.
 */
namespace EVDEVAN.Core.WCF
{
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;
    using EVDEVAN.Core.Log4Net;
    using EVDEVAN.Core.MVVM;


    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class WCFFaultHandlerAttribute : Attribute, System.ServiceModel.Description.IContractBehavior
    {
        /// <summary>
        /// Must name a type that implements IErrorHandler and has a public parameterless
        /// constructor, or Activator or the cast throws when the behavior is applied; each
        /// dispatcher gets its own new instance.
        /// </summary>
        private Type wcffa_handler_type;

        public WCFFaultHandlerAttribute(Type errorHandler)
        {
            this.wcffa_handler_type = errorHandler;
        }

        public void AddBindingParameters(System.ServiceModel.Description.ContractDescription contractDescription, System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ContractDescription contractDescription, System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
            // On the client this handler sees only errors raised while dispatching incoming duplex
            // callbacks, not errors from outgoing calls.
            clientRuntime.CallbackDispatchRuntime.ChannelDispatcher.ErrorHandlers.Add((System.ServiceModel.Dispatcher.IErrorHandler)Activator.CreateInstance(wcffa_handler_type));
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ContractDescription contractDescription, System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Dispatcher.DispatchRuntime dispatchRuntime)
        {
            dispatchRuntime.ChannelDispatcher.ErrorHandlers.Add((System.ServiceModel.Dispatcher.IErrorHandler)Activator.CreateInstance(wcffa_handler_type));
        }

        public void Validate(System.ServiceModel.Description.ContractDescription contractDescription, System.ServiceModel.Description.ServiceEndpoint serviceEndpoint)
        {
        }
    }


    [Serializable]
    [DataContract]
    public class WCFFault : IViewableItemModel
    {
        [DataMember]
        private String wcff_faulting_method;
        [DataMember]
        private ExceptionDetail wcff_exception_detail;

        public String DisplayString
        {
            get
            {
                // Strips CR and LF only at the ends, so a multi-line message keeps its inner line
                // breaks; the setter discards its value.
                return InnerException.Message.Trim(new char[] { '\r', '\n' });
            }
            set
            {
                
            }
        }


        public bool IsWCFException
        {
            get
            {
                return wcff_exception_detail.Type == WCFException.TypeName;
            }
        }

        public String FaultingMethod
        {
            get
            {
                return wcff_faulting_method;
            }
        }

        public ExceptionDetail InnerException
        {
            get
            {
                return wcff_exception_detail;
            }
        }

        public String StackTrace
        {
            get
            {
                return InnerException.StackTrace;
            }
        }



        public WCFFault(Exception ex)
        {
            // TargetSite is null for an exception that was never thrown, for example one created
            // and passed straight in.
            if (ex.TargetSite == null)
            {
                wcff_faulting_method = "Unknown; null TargetSite";
            }
            else
            {
                // Records the assembly full name and the declaring type joined by " - "; the
                // method's own name is not included.
                wcff_faulting_method = ex.TargetSite.DeclaringType.Module.Assembly.FullName + " - " + ex.TargetSite.DeclaringType.FullName;
            }
            wcff_exception_detail = new ExceptionDetail(ex);
        }

        public static FaultException<WCFFault> CreateFaultException(Exception ex, String reason)
        {
            return new FaultException<WCFFault>(new WCFFault(ex), reason);
        }

        /// <summary>
        /// Rebuilds the exception chain recursively, one level per InnerException. For example, a
        /// detail with one inner detail yields an outer exception wrapping an inner one. The chosen
        /// type must have a (string) or (string, Exception) constructor, public or not (WCFException's
        /// are internal), or Activator throws.
        /// </summary>
        Exception Reconstitute(ExceptionDetail exd)
        {
            const System.Reflection.BindingFlags AnyConstructor = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            // ExceptionDetail.Type holds a name without an assembly, so Type.GetType resolves it
            // only from the calling assembly or mscorlib; anything else, or a type that is not an
            // exception, takes the fallback below.
            Type newExceptionType = Type.GetType(exd.Type);
            if (newExceptionType == null || !typeof(Exception).IsAssignableFrom(newExceptionType))
            {
                // Example: a detail for System.IO.IOException resolves directly, while one naming
                // a type from an unloaded library becomes a plain Exception with the same message.
                if (exd.Type == typeof(WCFException).ToString())
                    newExceptionType = typeof(WCFException);
                else
                    newExceptionType = typeof(Exception);
            }
            if (exd.InnerException == null)
            {
                // Base of the recursion: the innermost detail uses the (string) constructor.
                return (Exception)Activator.CreateInstance(newExceptionType, AnyConstructor, null, new object[] { exd.Message }, null);
            }
            // Inner details are rebuilt first, so the chain keeps its outer-to-inner order.
            return (Exception)Activator.CreateInstance(newExceptionType, AnyConstructor, null, new object[] { exd.Message, Reconstitute(exd.InnerException) }, null);
        }

        public WCFException Reconstitute()
        {
            // Example: an InvalidOperationException with an inner ArgumentException comes back as
            // a new WCFException wrapping that pair; a detail already naming WCFException is used
            // as it is.
            Exception reconstruct = Reconstitute(wcff_exception_detail);
            WCFException wfe;
            if (reconstruct is WCFException)
            {
                wfe = (WCFException)reconstruct;
            }
            else
            {
                wfe = new WCFException(reconstruct);
            }
            // The rebuilt exceptions were never thrown and carry no stack traces of their own, so
            // the server's trace and faulting method are copied onto the outer WCFException.
            wfe.wcfe_stacktrace = this.StackTrace;
            wfe.wcfe_faulting_method = wcff_faulting_method;
            return wfe;
        }
    }

    /// <summary>
    /// Based on http://msdn.microsoft.com/en-us/library/ms734735.aspx
    /// 
    /// </summary>
    public class WCFFaultHandler : LTUniqueId, System.ServiceModel.Dispatcher.IErrorHandler
    {
        static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WCFFaultHandler()
            : base()
        {

        }

        public bool HandleError(Exception ex)
        {


            // Returning true tells WCF the error is handled, so it does not abort the session and
            // instance context.
            return true;
        }

        public void ProvideFault(Exception ex, System.ServiceModel.Channels.MessageVersion messageVersion, ref System.ServiceModel.Channels.Message fault)
        {
            // A fault that is already typed is left as WCF built it and only logged at debug
            // level; anything else is logged as an alert and replaced with a WCFFault whose reason
            // starts with "WCFFaultHandler captured: ".
            if (ex is FaultException<WCFFault>)
            {

                LogTrace.Debug(this, ex);
            }
            else
            {
                LogTrace.Alert(this, ex);
                FaultException<WCFFault> wcfex = new FaultException<WCFFault>(new WCFFault(ex), "WCFFaultHandler captured: " + ex.Message);
                // Overwriting the ref parameter is what replaces the reply sent to the client,
                // using the fault exception's action.
                fault = System.ServiceModel.Channels.Message.CreateMessage(messageVersion, wcfex.CreateMessageFault(), wcfex.Action);
            }

        }



    }



}
