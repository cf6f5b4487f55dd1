/*
 * Runs client calls through one wrapper that turns WCF faults carrying a WCFFault back into
 * WCFException objects and sends channel errors to an overridable hook. Invoke and Begin run the
 * action at once on the caller's thread. InvokeAsync runs it on a thread-pool thread through
 * delegate BeginInvoke and reports the outcome to a completion handler. All three pass null as the
 * IAsyncInvokable argument, and ClientChannelInterface only gives subclasses a shared logger.
 */
namespace EVDEVAN.Core.WCF
{
    using System;
    using System.Reflection;
    using EVDEVAN.Core.Log4Net;
    using EVDEVAN.Core.MVVM;
    using System.ServiceModel;
    using System.Runtime.Remoting.Messaging;


    public class ASyncConnection:AsyncInvokableBase
    {
        /// <summary>
        /// Parameterless, so the wrapped call can be started with BeginInvoke and finished with
        /// EndInvoke in the callback.
        /// </summary>
        protected delegate void BeginDelegate();

        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ASyncConnection()
        {


        }

        protected override void Begin(Action<IAsyncInvokable> asyncMethod)
        {
            try
            {
                asyncMethod(null);
            }
            catch (FaultException<WCFFault> ex)
            {
                // The fault detail is rebuilt into a WCFException chain, so callers catch the
                // server's exception types instead of a FaultException.
                throw ex.Detail.Reconstitute();
            }
            catch (CommunicationException ce)
            {
                ProcessCommunicationException(ce);
            }
        }

        public override void Invoke(Action<IAsyncInvokable> method)
        {
            try
            {
                method(null);
            }
            catch (FaultException<WCFFault> ex)
            {
                throw ex.Detail.Reconstitute();
            }
            catch (CommunicationException ce)
            {
                ProcessCommunicationException(ce);
            }
        }

        public override void InvokeAsync(Action<IAsyncInvokable> asyncMethod, Action<IAsyncInvokable,Exception> completionHandler)
        {
            BeginDelegate begin = delegate()
            {
                try
                {
                    asyncMethod(null);

                }
                catch (FaultException<WCFFault> ex)
                {
                    throw ex.Detail.Reconstitute();
                }
                catch (CommunicationException ce)
                {
                    ProcessCommunicationException(ce);
                }

            };

            AsyncCallback callback = delegate(IAsyncResult result)
            {

                // The IAsyncResult from a delegate BeginInvoke is an AsyncResult, and its
                // AsyncDelegate gives back the begin delegate that EndInvoke needs.
                AsyncResult asyncResult = (AsyncResult)result;
                Exception exception = null;
                // EndInvoke rethrows here whatever escaped the begin delegate, including a
                // reconstituted WCFException, so it is captured and handed to the handler;
                // exception stays null on success.
                try
                {
                    ((BeginDelegate)asyncResult.AsyncDelegate).EndInvoke(result);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                try
                {
                    if (completionHandler != null)
                        completionHandler(this, exception);
                }
                catch (Exception ex)
                {
                    // Only logged: on the pool thread no caller could catch it, and the process
                    // would end.
                    LogTrace.Warn(this, "Exception in async completion handler " + completionHandler.ToString(), ex);
                }
            };
            begin.BeginInvoke(callback, this);
        }

        /// <summary>
        /// Logs and rethrows, so by default a communication error reaches the caller; an override
        /// that returns without throwing ends the call quietly, and InvokeAsync then reports a null
        /// exception.
        /// </summary>
        public virtual void ProcessCommunicationException(CommunicationException cex)
        {

            LogTrace.Info(this, "Exception on WCF channel", cex);
            throw cex;
        }


    }

    public abstract class ClientChannelInterface
    {
        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected ClientChannelInterface()
        {

        }

    }



}
