/*
 * Wraps native service control manager calls in methods that throw Win32Exception, carrying the
 * last Win32 error, whenever a call reports failure. The static methods open a manager handle and
 * then a service handle from it. An instance holds one nonzero service handle and uses it to read
 * and change that service's configuration and status. The query methods call twice: a sizing call
 * first, then a call into an unmanaged buffer of that size, whose contents are marshaled into
 * structures.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using EVDEVAN.Win32.Api;


namespace EVDEVAN.Core.Service
{
	public class SCInterop
	{
		private IntPtr sci_service_handle;

		/// <summary>
		/// A zero handle is rejected here, so no later native call on this instance receives
		/// IntPtr.Zero as its service handle.
		/// </summary>
		public SCInterop(IntPtr serviceHandle)
		{
			if (serviceHandle == IntPtr.Zero)
			{
				throw new ArgumentException("Value cannot be IntPtr.Zero", "serviceHandle");
			}
			this.sci_service_handle = serviceHandle;
		}

		public void ChangeServiceConfig(SCApi.ServiceType dwServiceType, SCApi.StartType dwStartType, SCApi.ErrorControl dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, out uint lpdwTagId, string[] dependsOn, string lpServiceStartName, string lpPassword, string lpDisplayName)
		{
			// A null pointer is passed as the tag pointer, so the tag id this method returns is
			// always 0, whatever load order group is given.
			lpdwTagId = 0;
			if (!SCApi.ApiChangeServiceConfig(this.sci_service_handle, dwServiceType, dwStartType, dwErrorControl, lpBinaryPathName, lpLoadOrderGroup, IntPtr.Zero, dependsOn, lpServiceStartName, lpPassword, lpDisplayName))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "ChangeServiceConfig failed");
			}
		}

		/// <summary>
		/// Writes a previously queried config back with a new dependency list and password; the tag
		/// id from the full overload is discarded.
		/// </summary>
		public void ChangeServiceConfig(SCApi.QUERY_SERVICE_CONFIG serviceConfig, string[] dependsOn, string lpPassword)
		{
			uint tagId;
			this.ChangeServiceConfig(serviceConfig.dwServiceType, serviceConfig.dwStartType, serviceConfig.dwErrorControl, serviceConfig.lpBinaryPathName, serviceConfig.lpLoadOrderGroup, out tagId, dependsOn, serviceConfig.lpServiceStartName, lpPassword, serviceConfig.lpDisplayName);
		}

		public static IntPtr OpenSCManager(string machineName, string databaseName, SCApi.ServiceControlAccessRights desiredAccess)
		{
			IntPtr managerHandle = SCApi.ApiOpenSCManager(machineName, databaseName, desiredAccess);
			if (managerHandle == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not open Service Control Manager");
			}
			return managerHandle;
		}

		public static IntPtr OpenService(IntPtr managerHandle, string serviceName, SCApi.ServiceAccessRights desiredAccess)
		{
			IntPtr serviceHandle = SCApi.ApiOpenService(managerHandle, serviceName, desiredAccess);
			if (serviceHandle == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not open the requested service");
			}
			return serviceHandle;
		}

		public SCApi.QUERY_SERVICE_CONFIG QueryServiceConfig(out string[] dependsOn)
		{
			IntPtr buffer;
			SCApi.QUERY_SERVICE_CONFIG query_service_config;
			int bytesNeeded;
			// The first call has a zero-length buffer and is expected to fail; it is made only to
			// learn the required size in bytesNeeded.
			SCApi.ApiQueryServiceConfig(this.sci_service_handle, IntPtr.Zero, 0, out bytesNeeded);
			// The size comes from the failed sizing call above; the finally block frees the buffer
			// even when the second call or the marshaling throws.
			buffer = Marshal.AllocHGlobal(bytesNeeded);
			try
			{
				if (!SCApi.ApiQueryServiceConfig(this.sci_service_handle, buffer, bytesNeeded, out bytesNeeded))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error(), "QueryServiceConfig failed");
				}
				query_service_config = (SCApi.QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(buffer, typeof(SCApi.QUERY_SERVICE_CONFIG));
				MarshalMultiString adapter = new MarshalMultiString();
				// The dependency list is read inside the try block, before finally frees the
				// buffer it is read from.
				dependsOn = (string[])adapter.MarshalNativeToManaged(query_service_config.lpDependencies);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			return query_service_config;
		}

		public object QueryServiceConfig2(SCApi.ServiceConfig2InfoLevel dwInfoLevel)
		{
			IntPtr buffer;
			int bytesNeeded;
			SCApi.ApiQueryServiceConfig2(this.sci_service_handle, dwInfoLevel, IntPtr.Zero, 0, out bytesNeeded);
			buffer = Marshal.AllocHGlobal(bytesNeeded);
			if (!SCApi.ApiQueryServiceConfig2(this.sci_service_handle, dwInfoLevel, buffer, bytesNeeded, out bytesNeeded))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "QueryServiceConfig2 failed");
			}
			object config;
			// Only the failure actions and description levels are marshaled into structures; for
			// any other level the raw unmanaged buffer pointer itself is returned to the caller.
			switch (dwInfoLevel)
			{
				case SCApi.ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS:
					config = Marshal.PtrToStructure(buffer, typeof(SCApi.SERVICE_FAILURE_ACTIONS));
					break;

				case SCApi.ServiceConfig2InfoLevel.SERVICE_CONFIG_DESCRIPTION:
					config = Marshal.PtrToStructure(buffer, typeof(SCApi.SERVICE_DESCRIPTION));
					break;

				default:
					config = buffer;
					break;
			}
			return config;
		}

		/// <summary>
		/// Uses the handle this instance was built with.
		/// </summary>
		internal SCApi.ServiceCurrentStatus QueryServiceStatus()
		{
			return QueryServiceStatus(this.sci_service_handle);
		}

		public static SCApi.ServiceCurrentStatus QueryServiceStatus(IntPtr serviceHandle)
		{
			SCApi.SERVICE_STATUS service_status = new SCApi.SERVICE_STATUS();
			if (!SCApi.ApiQueryServiceStatus(serviceHandle, out service_status))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "QueryServiceStatus failed");
			}
			// Only the current state is returned; every other SERVICE_STATUS field is dropped.
			return service_status.dwCurrentState;
		}
	}
}
