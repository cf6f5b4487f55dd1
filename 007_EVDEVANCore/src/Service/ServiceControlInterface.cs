/*
 * Wraps a WCF client for the service control contract so callers can add, replace, activate,
 * delete and read configurations, change application settings, and import, export or list licenses
 * on a remote service. The channel factory and channel are created lazily, from the binding and
 * from an address built out of machine, port and service name, and every operation reaches the
 * service through the Channel property. Most operations run an inline retry loop on a thread-pool
 * thread via delegate BeginInvoke. A matching callback then calls EndInvoke and raises a
 * completion event carrying any exception. ExportLicense and ImportLicense run the same loop
 * synchronously on the caller's thread. Communication failures go through
 * ProcessCommunicationsException, which may close, wait, reopen and let the loop try again, so all
 * operations share and can reset the same channel fields.
 */
namespace EVDEVAN.Core.Service
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using EVDEVAN.Core.Log4Net;
    using EVDEVAN.Core.WCF;
    using EVDEVAN.Licensing.Consumer;

    /// <summary>
    /// Instances come only from GetServiceControlInterface, since the constructor is private, and
    /// no connection is made until the first call touches Channel.
    /// </summary>
    public class ServiceControlInterface : LTUniqueId
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type through reflection.
        /// It records retry notices, call traces and exceptions thrown by event subscribers.
        /// </summary>
        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised for both ActivateConfiguration and ActivateConfigurationFromXML, since both
        /// register ActivateConfigurationCB. For the XML variant the configuration name in the
        /// result is "FromXML".
        /// </summary>
        public event ControlFunctionCompletedHandler ActivateConfigurationCompleted;

        public event ControlFunctionCompletedHandler AddConfigurationCompleted;

        public event ControlFunctionCompletedHandler DeleteConfigurationCompleted;

        /// <summary>
        /// Unlike the other events, this one uses AsyncCompletedEventArgs and carries a
        /// deserialized LicenseContainer rather than a ServiceControlInterfaceOperationResult.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs<LicenseContainer>> GetLicenseListCompleted;

        public event ControlFunctionCompletedHandler ReplaceConfigurationCompleted;

        public event ControlFunctionCompletedHandler ReplaceAndActivateConfigurationCompleted;

        public event ControlFunctionCompletedHandler RetrieveConfigurationCompleted;

        public event ControlFunctionCompletedHandler RetrieveConfigurationNameCompleted;

        public event ControlFunctionCompletedHandler UpdateApplicationSettingCompleted;

        /// <summary>
        /// Created on the first read of ChannelFactory and set back to null by Close, so the next
        /// read builds a fresh factory from ci_binding.
        /// </summary>
        private volatile ChannelFactory<IServiceControlContract> ci_channel_factory = null;

        /// <summary>
        /// The proxy shared by every operation of this instance. Close nulls it and the Channel
        /// getter recreates it, which is how a reconnect replaces a faulted channel.
        /// </summary>
        private volatile IServiceControlContract ci_channel = null;

        /// <summary>
        /// Cached by the EndpointAddress getter once built. Close does not clear it, so reconnects
        /// reuse the same address.
        /// </summary>
        private EndpointAddress ci_endpoint_address;

        private uint ci_endpoint_port;

        private Uri ci_endpoint_uri;

        private Binding ci_binding;

        private string ci_machine_address;

        private string ci_service_name;

        /// <summary>
        /// Lazily creates the proxy from the factory and the cached address. A null field, whether
        /// never set or cleared by Close, triggers a new channel, and reading ChannelFactory may in
        /// turn build a new factory.
        /// </summary>
        private IServiceControlContract Channel
        {
            get
            {
                if (ci_channel == null)
                {
                    ci_channel = ChannelFactory.CreateChannel(EndpointAddress);
                }

                return ci_channel;
            }
        }

        /// <summary>
        /// Built from the binding alone; the address is supplied per channel in the Channel getter.
        /// </summary>
        private ChannelFactory<IServiceControlContract> ChannelFactory
        {
            get
            {
                if (ci_channel_factory == null)
                {
                    ci_channel_factory = new ChannelFactory<IServiceControlContract>(ci_binding);
                }

                return ci_channel_factory;
            }
        }

        private EndpointAddress EndpointAddress
        {
            get
            {
                if (ci_endpoint_address == null)
                {
                    string scheme;

                    // Picks the URI scheme from the concrete binding class, so the scheme matches
                    // the transport the factory will use.
                    if (ci_binding is BasicHttpBinding)
                    {
                        scheme = "http";
                    }
                    else if (ci_binding is NetTcpBinding)
                    {
                        scheme = "net.tcp";
                    }
                    else if (ci_binding is NetNamedPipeBinding)
                    {
                        scheme = "net.pipe";
                    }
                    else
                    {
                        scheme = "Unuported Binding Type";
                    }

                    // Built only when the cached address is null, which is on first use. The
                    // inputs are set only in the constructor, so the cached value stays correct.
                    ci_endpoint_address = new EndpointAddress(String.Format("{0}://{1}:{2}/{3}/ServiceControl", scheme, ci_machine_address, ci_endpoint_port, ci_service_name));
                }
                return ci_endpoint_address;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service channel is faulted.
        /// </summary>
        public bool IsFaulted
        {
            get
            {
                // A channel that was never created counts as faulted. So does any state other than
                // Opened, including Created before the first open, Opening, Closing, Closed and
                // Faulted.
                return ci_channel == null || ((IClientChannel)ci_channel).State != CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Only stores the settings; the factory, channel and address are built later on demand, so
        /// an unreachable endpoint is not noticed here.
        /// </summary>
        private ServiceControlInterface(Binding binding, string machineAddress, uint port, string serviceName)
        {
            ci_binding = binding;
            ci_machine_address = machineAddress;
            ci_endpoint_port = port;
            ci_service_name = serviceName;
        }

        /// <summary>
        /// Returns at once. The activation runs on a thread-pool thread, and its outcome, success
        /// or exception, arrives only through ActivateConfigurationCompleted.
        /// </summary>
        public void ActivateConfiguration(ConfigurationType configurationType, string configurationName, bool activateNow, bool activateAtRestart)
        {
            CallBeginContractMethodDelegate invoker_delegate = null;
            // Captured by the delegate and passed by reference to ProcessCommunicationsException.
            // The count is therefore shared across all attempts of this one call, and each new
            // call starts again at 3.
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                // Loops until the call succeeds. The only exits are break on success or an
                // exception thrown out of a catch block.
                while (true)
                {
                    try
                    {
                        Channel.ActivateConfiguration(configurationType, configurationName, activateNow, activateAtRestart);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        // A service-side fault is turned back into a local exception and leaves
                        // the loop without a retry, and EndInvoke in the callback rethrows it.
                        // This catch must stay before the CommunicationException one, because
                        // FaultException derives from CommunicationException.
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        // Either returns after reconnecting, in which case continue repeats the
                        // call, or throws, which ends the delegate. Exceptions thrown here are not
                        // caught by this same try.
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            // The result object travels as AsyncState and is handed to subscribers in the
            // callback, already holding the operation name, type and configuration name.
            invoker_delegate.BeginInvoke(new AsyncCallback(ActivateConfigurationCB), new ServiceControlInterfaceOperationResult("ActivateConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Runs on the worker thread once the delegate finishes. EndInvoke is where any exception
        /// from the delegate resurfaces, so it is caught and stored rather than lost.
        /// </summary>
        private void ActivateConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult) result;
            Exception exception = null;

            // AsyncDelegate is the delegate that BeginInvoke was called on, so it is cast back to
            // that same type to call EndInvoke.
            CallBeginContractMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractMethodDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    // With no subscribers, the outcome, including any exception, is dropped
                    // without notice.
                    if (ActivateConfigurationCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        ActivateConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by subscribers are logged and swallowed here instead of
                    // propagating from the callback thread.
                    LogTrace.Error(this, "Error encountered processing ActivateConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Actives a temporary configuration provided via configurationXML
        /// </summary>
        /// <param name="configurationType"></param>
        /// <param name="temporaryConfigurationXML"></param>
        public void ActivateConfigurationFromXML(ConfigurationType configurationType, string temporaryConfigurationXML)
        {
            CallBeginContractMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        Channel.ActivateConfigurationFromXML(configurationType, temporaryConfigurationXML);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            // Reuses ActivateConfigurationCB, so completion is reported through
            // ActivateConfigurationCompleted with operation name ActivateConfiguration and
            // configuration name "FromXML". Subscribers tell the two apart by that name.
            invoker_delegate.BeginInvoke(new AsyncCallback(ActivateConfigurationCB), new ServiceControlInterfaceOperationResult("ActivateConfiguration", configurationType, "FromXML"));
        }

        /// <summary>
        /// Adds a new configuration to the service configuration tree
        /// </summary>
        /// <param name="configurationType"></param>
        /// <param name="configurationName"></param>
        /// <param name="configurationXML"></param>
        public void AddConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML)
        {
            // Same retry-and-callback pattern as ActivateConfiguration, reporting through
            // AddConfigurationCompleted.
            CallBeginContractMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        Channel.AddConfiguration(configurationType, configurationName, configurationXML);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            // Ties the call to AddConfigurationCB, which raises AddConfigurationCompleted with
            // this result object.
            invoker_delegate.BeginInvoke(new AsyncCallback(AddConfigurationCB), new ServiceControlInterfaceOperationResult("AddConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Mirrors ActivateConfigurationCB for AddConfigurationCompleted. A null Exception on the
        /// result means the add finished without error.
        /// </summary>
        private void AddConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult) result;
            Exception exception = null;
            CallBeginContractMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractMethodDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (AddConfigurationCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        AddConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing AddConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Tears down the channel and then the factory with short timeouts, swallowing errors, and
        /// nulls both fields so the lazy getters rebuild them on next use.
        /// ProcessCommunicationsException calls this in the middle of an operation, so it also
        /// affects any other operation of this instance that shares the channel.
        /// </summary>
        public void Close()
        {
            if (ci_channel != null)
            {
                try
                {
                    ((IClientChannel)ci_channel).Close(TimeSpan.FromSeconds(2));
                }
                catch (Exception ex)
                {
                    // Close failures are only written to the console; the field is still cleared
                    // below.
                    Console.WriteLine(ex);
                }
                // Cleared even if Close threw, so the next Channel read builds a new proxy instead
                // of returning this one.
                ci_channel = null;
            }
            if (ci_channel_factory != null)
            {
                try
                {
                    // The factory is closed after its channel, with a one-second timeout.
                    ci_channel_factory.Close(TimeSpan.FromSeconds(1));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                // Cleared regardless of the outcome, so the next ChannelFactory read creates a new
                // factory from the stored binding.
                ci_channel_factory = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the same retry loop, sending the configuration type
        /// and name to the service.
        /// </summary>
        public void DeleteConfiguration(ConfigurationType configurationType, string configurationName, bool activateNow, bool activateAtRestart)
        {
            CallBeginContractMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        // The result is reported through DeleteConfigurationCompleted.
                        Channel.DeleteConfiguration(configurationType, configurationName);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            // The result object carries the type and name for DeleteConfigurationCompleted
            // subscribers.
            invoker_delegate.BeginInvoke(new AsyncCallback(DeleteConfigurationCB), new ServiceControlInterfaceOperationResult("DeleteConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Same completion handling as ActivateConfigurationCB, raising
        /// DeleteConfigurationCompleted.
        /// </summary>
        private void DeleteConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;

            CallBeginContractMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractMethodDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (DeleteConfigurationCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        DeleteConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing DeleteConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Updates a service configuration
        /// </summary>
        public void ReplaceConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML)
        {
            // Replaces a configuration asynchronously with the shared retry loop; the outcome is
            // reported through ReplaceConfigurationCompleted.
            CallBeginContractMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        Channel.ReplaceConfiguration(configurationType, configurationName, configurationXML);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            invoker_delegate.BeginInvoke(new AsyncCallback(ReplaceConfigurationCB), new ServiceControlInterfaceOperationResult("ReplaceConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Raises ReplaceConfigurationCompleted with the exception from EndInvoke, or null on
        /// success.
        /// </summary>
        private void ReplaceConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;

            CallBeginContractMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractMethodDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (ReplaceConfigurationCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        ReplaceConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing ReplaceConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Replaces and activates a configuration in one operation
        /// </summary>
        /// <param name="configurationType"></param>
        /// <param name="configurationName"></param>
        /// <param name="configurationXML"></param>
        /// <param name="activateNow"></param>
        /// <param name="activateAtRestart"></param>
        public void ReplaceAndActivateConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML, bool activateNow, bool activateAtRestart)
        {
            // One retry counter covers both service calls in the delegate below.
            CallBeginContractMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        // Both calls sit in one try. A reconnect after a communication failure
                        // therefore repeats the replace as well, even if the replace had already
                        // succeeded before the activate failed.
                        Channel.ReplaceConfiguration(configurationType, configurationName, configurationXML);
                        // Activation runs only after the replace has returned without throwing.
                        Channel.ActivateConfiguration(configurationType, configurationName, activateNow, activateAtRestart);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            invoker_delegate.BeginInvoke(new AsyncCallback(ReplaceAndActivateConfigurationCB), new ServiceControlInterfaceOperationResult("ReplaceAndActivateConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Raises ReplaceAndActivateConfigurationCompleted. An exception from either the replace
        /// step or the activate step reaches subscribers the same way, with nothing marking which
        /// step failed.
        /// </summary>
        private void ReplaceAndActivateConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;

            CallBeginContractMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractMethodDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (ReplaceAndActivateConfigurationCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        ReplaceAndActivateConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing ReplaceConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Fetches a configuration's content asynchronously. The string arrives in
        /// ReturnedConfiguration of the result passed to RetrieveConfigurationCompleted.
        /// </summary>
        public void RetrieveConfiguration(ConfigurationType configurationType, string configurationName)
        {
            // Uses the string-returning delegate type so that EndInvoke in the callback can hand
            // back the service's reply.
            CallBeginContractRetrieveMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted

            // WCF D7 procedure (set the delegate to return string here from BeginInvoke)
            invoker_delegate =
                    delegate
                    {
                        String return_value;
                        while (true)
                        {
                            try
                            {
                                // The loop exits normally only through break after a successful
                                // call, so return_value is always assigned when the return below
                                // is reached.
                                return_value = Channel.RetrieveConfiguration(configurationType, configurationName);
                                break;
                            }
                            catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                            {
                                throw fex.Detail.Reconstitute();
                            }
                            catch (CommunicationException cex)
                            {
                                ProcessCommunicationsException(cex, ref retry_count);
                                continue;
                            }
                        }
                        return return_value;
                    };

            invoker_delegate.BeginInvoke(new AsyncCallback(RetrieveConfigurationCB), new ServiceControlInterfaceOperationResult("RetrieveConfiguration", configurationType, configurationName));
        }

        /// <summary>
        /// Callsback the RetrieveConfigurationCompleted event with the retrieved configuration
        /// </summary>
        /// <param name="result"></param>
        private void RetrieveConfigurationCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;
            // Stays empty when EndInvoke throws, so subscribers then get an empty string together
            // with a non-null Exception.
            string return_value = String.Empty;

            // Cast back to the retrieve delegate type, matching the BeginInvoke in
            // RetrieveConfiguration.
            CallBeginContractRetrieveMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractRetrieveMethodDelegate;
            try
            {
                // WCF D7 implementation (delegate was used to call BeginInvoke with 'return string' operation code)
                return_value = invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (RetrieveConfigurationCompleted != null)
                    {
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.ReturnedConfiguration = return_value;

                        o.Exception = exception; // override any default exception specified when registering the callback
                        RetrieveConfigurationCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing RetrieveConfigurationCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Asks the service for the configuration name in a given use. The reply is delivered in
        /// ReturnedConfigurationName via RetrieveConfigurationNameCompleted.
        /// </summary>
        public void RetrieveConfigurationName(ConfigurationType configurationType, ConfigurationUse configurationUse)
        {
            CallBeginContractRetrieveMethodDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted

            // WCF D7 procedure (set the delegate to return a string with BeginInvoke)
            invoker_delegate =
                    delegate
                    {
                        String retrieved_value;
                        while (true)
                        {
                            try
                            {
                                retrieved_value = Channel.RetrieveConfigurationName(configurationType, configurationUse);
                                break;
                            }
                            catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                            {
                                throw fex.Detail.Reconstitute();
                            }
                            catch (CommunicationException cex)
                            {
                                ProcessCommunicationsException(cex, ref retry_count);
                                continue;
                            }
                        }
                        return retrieved_value;
                    };

            // No configuration name is known before the call, so null goes into the result; the
            // retrieved name is added in the callback.
            invoker_delegate.BeginInvoke(new AsyncCallback(RetrieveConfigurationNameCB), new ServiceControlInterfaceOperationResult("RetrieveConfigurationName", configurationType, null));
        }

        private void RetrieveConfigurationNameCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;
            // Empty if the call failed; otherwise replaced by the service's reply.
            string return_value = String.Empty;

            CallBeginContractRetrieveMethodDelegate invoker_delegate = ar.AsyncDelegate as CallBeginContractRetrieveMethodDelegate;

            try
            {
                // WCF D7 implementation (delegate was used to call BeginInvoke with 'return string' operation code)
                return_value = invoker_delegate.EndInvoke(result);

            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (RetrieveConfigurationNameCompleted != null)
                    {
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.ReturnedConfigurationName = return_value;
                        o.Exception = exception; // override any default exception specified when registering the callback

                        RetrieveConfigurationNameCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing RetrieveConfigurationNameCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread, unlike the configuration methods, and blocks through any
        /// retries, with each reconnect adding a five-second pause. A service fault or a
        /// communication error that is not retried is thrown straight to the caller.
        /// </summary>
        public String ExportLicense(String licenseSerial)
        {
            string exported_license = null;
            int retry_count = 3;

            while (true)
            {
                try
                {
                    exported_license = Channel.ExportLicense(licenseSerial);
                    break;
                }
                catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                {
                    throw fex.Detail.Reconstitute();
                }
                catch (CommunicationException cex)
                {
                    ProcessCommunicationsException(cex, ref retry_count);
                    continue;
                }
            }

            // Reached only after a successful call, holding whatever string the service returned.
            return exported_license;
        }


        /// <summary>
        /// Fetches the license list asynchronously using a plain Func&lt;string&gt;. The service
        /// returns a serialized string, which GetLicenseListCB deserializes.
        /// </summary>
        public void GetLicenseList()
        {
            Func<string> invokerDelegate = null;
            int retry_count = 3;

            invokerDelegate = delegate
            {
                string license_container;

                while (true)
                {
                    try
                    {
                        license_container = Channel.GetLicenseList();
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
                return license_container;
            };

            // Passes this instance as AsyncState, and the callback uses it as the event sender.
            invokerDelegate.BeginInvoke(new AsyncCallback(GetLicenseListCB), this);
        }

        /// <summary>
        /// Deserializes the reply and raises GetLicenseListCompleted. A failure from either the
        /// call or LicenseContainer.Deserialize is reported as the exception, with a null
        /// container.
        /// </summary>
        private void GetLicenseListCB(IAsyncResult result)
        {
            AsyncResult ar = (AsyncResult)result;
            Func<String> invoke_delegate = ar.AsyncDelegate as Func<String>;
            Exception exception = null;
            LicenseContainer license_container = null;
            string response_json = null;

            try
            {
                response_json = invoke_delegate.EndInvoke(result);
                // Runs only if EndInvoke succeeded; if deserialization throws, the container stays
                // null.
                license_container = LicenseContainer.Deserialize(response_json);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            try
            {
                if (GetLicenseListCompleted != null)
                {
                    // The sender is AsyncState, which GetLicenseList set to this instance.
                    GetLicenseListCompleted(ar.AsyncState, new AsyncCompletedEventArgs<LicenseContainer>(exception, license_container));
                }
            }
            catch (Exception ex)
            {
                LogTrace.Error(this, "Error encountered processing GetLicenseListCompleted event", ex);
            }
        }


        /// <summary>
        /// The only way to create an instance. It just forwards to the private constructor and does
        /// not connect.
        /// </summary>
        public static ServiceControlInterface GetServiceControlInterface(Binding serviceBinding,
                                                                        String serviceAddress,
                                                                        uint port,
                                                                        string serviceName)
        {
            return new ServiceControlInterface(serviceBinding, serviceAddress, port, serviceName);
        }

        public void ImportLicense(License newLicense)
        {
            // Serializes the license and sends it through the string overload, so both overloads
            // share one retry loop.
            ImportLicense(newLicense.Serialize());
        }

        /// <summary>
        /// Synchronous like ExportLicense: it blocks the caller through retries and throws service
        /// faults or errors that are not retried directly.
        /// </summary>
        public void ImportLicense(string newLicense)
        {
            int retry_count = 3;

            while (true)
            {
                try
                {
                    Channel.ImportLicense(newLicense);
                    break;
                }
                catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                {
                    throw fex.Detail.Reconstitute();
                }
                catch (CommunicationException cex)
                {
                    ProcessCommunicationsException(cex, ref retry_count);
                    continue;
                }
            }
        }


        /// <summary>
        /// Called after Close during a reconnect. Reading Channel here rebuilds the factory and
        /// proxy, and Open connects it so the retried call starts on an opened channel. An
        /// exception from Open leaves ProcessCommunicationsException and ends the operation.
        /// </summary>
        private void OpenIfNeeded()
        {
            // The first Channel read creates the new proxy; the second read returns the cached
            // one.
            if (((IClientChannel)Channel).State != CommunicationState.Opened)
            {
                ((IClientChannel)Channel).Open();
            }
        }

        /// <summary>
        /// Decides whether a failed call may be retried. It logs the failure and decrements the
        /// caller's counter. For endpoint-not-found or faulted-channel errors with retries left, it
        /// reconnects and returns so the caller loops; in every other case it rethrows.
        /// </summary>
        private void ProcessCommunicationsException(CommunicationException cex, ref int retryCount)
        {
            LogTrace.Notice(this, "Exception calling ServiceControl", cex);
            // The post-decrement compares the old value. Starting from 3, the checks see 3, 2 and
            // 1 and pass, and the fourth sees 0 and fails, so a call makes at most four attempts
            // with three reconnects. The counter drops even for errors that are not retried.
            if (retryCount-- > 0)
            {
                // Only these two exception types lead to a reconnect. Any other
                // CommunicationException, including a FaultException whose detail is not WCFFault,
                // is rethrown at once.
                if (cex is EndpointNotFoundException || cex is CommunicationObjectFaultedException)
                {
                    Close();
                    // Waits five seconds between dropping the old channel and opening a new one.
                    // In the synchronous license methods, this pause blocks the caller.
                    Thread.Sleep(5000);
                    OpenIfNeeded();
                    return;
                }
            }

            // Reached when retries run out or the error type is not retried; the exception ends
            // the caller's loop.
            throw cex;
        }

        /// <summary>
        /// Updates a individual application setting
        /// </summary>
        /// <param name="settingName">The key name of the setting</param>
        /// <param name="settingValue">The new value of the setting</param>
        public void UpdateApplicationSetting(string settingName, string settingValue)
        {
            // Uses its own delegate type, which UpdateApplicationSettingCB must cast to in order
            // to call EndInvoke.
            UpdateApplicationSettingDelegate invoker_delegate = null;
            int retry_count = 3;

            // wrapping this inline allows us to retry the operation in the event that
            // the channel is drolled or otherwise disrupted
            invoker_delegate = delegate
            {
                while (true)
                {
                    try
                    {
                        // Traced on every attempt, so retries show up as repeated entries with the
                        // same name and value.
                        LogTrace.Trace(this, "Calling UpdateApplicationSetting - Name/Value: {0},{1}", settingName, settingValue);
                        Channel.UpdateApplicationSetting(settingName, settingValue);
                        break;
                    }
                    catch (FaultException<EVDEVAN.Core.WCF.WCFFault> fex)
                    {
                        throw fex.Detail.Reconstitute();
                    }
                    catch (CommunicationException cex)
                    {
                        ProcessCommunicationsException(cex, ref retry_count);
                        continue;
                    }
                }
            };

            // No configuration type applies, so Unknown is used, and the setting name takes the
            // place of the configuration name in the result.
            invoker_delegate.BeginInvoke(new AsyncCallback(UpdateApplicationSettingCB), new ServiceControlInterfaceOperationResult("UpdateApplicationSetting", ConfigurationType.Unknown, settingName));
        }

        /// <summary>
        /// Handles any completion actions for a ApplicationSetting update operation
        /// </summary>
        /// <param name="result">The call result from the async call to UpdateSetting</param>
        private void UpdateApplicationSettingCB(IAsyncResult result)
        {
            // Raises UpdateApplicationSettingCompleted with any exception from the update,
            // following the same pattern as the configuration callbacks.
            AsyncResult ar = (AsyncResult)result;
            Exception exception = null;

            // Must name the same type as the delegate built in UpdateApplicationSetting.
            UpdateApplicationSettingDelegate invoker_delegate = ar.AsyncDelegate as UpdateApplicationSettingDelegate;

            try
            {
                invoker_delegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                try
                {
                    if (UpdateApplicationSettingCompleted != null)
                    {
                        // pass along the completion results via the OperationResult object passed through asresult.AsyncState
                        ServiceControlInterfaceOperationResult o = (ServiceControlInterfaceOperationResult)ar.AsyncState;
                        o.Exception = exception; // override any default exception specified when registering the callback
                        UpdateApplicationSettingCompleted(this, o);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.Error(this, "Error encountered processing UpdateApplicationSettingCompleted event", ex);
                }
            }
        }

        /// <summary>
        /// The delegate type used both in UpdateApplicationSetting and in its callback's cast.
        /// </summary>
        private delegate void UpdateApplicationSettingDelegate();

        private delegate void CallBeginConfigureLog4NetFromXmlDelegate();

        private delegate void CallBeginConfigureServiceDelegate();

        private delegate void CallBeginConfigureServiceFromXmlDelegate();

        /// <summary>
        /// Shared by the void configuration operations; each of their callbacks casts AsyncDelegate
        /// back to it.
        /// </summary>
        private delegate void CallBeginContractMethodDelegate();

        /// <summary>
        /// String-returning variant for RetrieveConfiguration and RetrieveConfigurationName, so
        /// that EndInvoke yields the reply.
        /// </summary>
        private delegate string CallBeginContractRetrieveMethodDelegate();

        /// <summary>
        /// Signature of the configuration completion events. The sender is this instance, and e
        /// carries the operation's name, type, configuration name, exception and any returned
        /// value.
        /// </summary>
        public delegate void ControlFunctionCompletedHandler(object sender, ServiceControlInterfaceOperationResult e);
    }
}
