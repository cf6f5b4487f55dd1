/*
 * Declares the COM-visible dual interface of the service utility. Its properties read and change
 * one opened service's configuration and status, and its methods open a service, list services,
 * commit changes and start or stop it. The Guid attribute is what typeof(ISCUtility).GUID returns,
 * so ElevationManager.GetInstance<ISCUtility> asks the elevation moniker for exactly this
 * interface.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using EVDEVAN.Win32.Api;

namespace EVDEVAN.Core.Service
{
    /// <summary>
    /// The COM interface of SCUtility, so that an elevated instance can be driven from an
    /// unelevated program.
    /// </summary>
    [ComVisible(true), Guid(SCUtility.InterfaceGuid), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISCUtility
    {
        string[] DependsOn { get; set; }
        IntPtr Handle { get; }
        bool IsStarted { get; }
        bool IsStopped { get; }
        string MachineName { get; }
        string ServiceAccount { get; set; }
        /// <summary>
        /// ServiceConfig carries the dependencies as an IntPtr to a multi-string, while DependsOn
        /// exposes them as a string[].
        /// </summary>
        SCApi.QUERY_SERVICE_CONFIG ServiceConfig { get; }
        string ServiceDisplayName { get; set; }
        string ServiceLoadPath { get; set; }
        string ServiceName { get; set; }
        /// <summary>
        /// Write-only, so a password can be supplied for a configuration change but never read back
        /// through COM.
        /// </summary>
        string ServicePassword { set; }
        SCApi.StartType ServiceStartType { get; set; }
        SCApi.ServiceCurrentStatus ServiceStatus { get; }
        SCApi.ServiceType ServiceType { get; set; }

        void CommitServiceConfiguration();
        SCApi.SERVICE_DESCRIPTION GetDescription();
        SCApi.SERVICE_FAILURE_ACTIONS GetFailureActions();
        ServiceController[] GetServices();
        ServiceController[] GetServices(string machineName);
        SCServiceInfo[] GetServicesInfo();
        SCServiceInfo[] GetServicesInfo(string machineName);
        void Open(string serviceName);
        void Open(string serviceName, string machineName);
        void Open(ServiceController serviceController);
        bool Start(TimeSpan wait_time, bool solicitForWait);
        bool Stop(TimeSpan wait_time, bool solicitForWait);
    }
}
