using EVDEVAN.Core.Com;
using EVDEVAN.Core.Forms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

using Microsoft.Win32;

using EVDEVAN.Win32.Api;

namespace EVDEVAN.Core.Service
{
	/// <summary>
	/// COM-visible wrapper that caches a service's configuration, collects edits, and writes them
	/// back only on CommitServiceConfiguration.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("DE177E01-C449-4987-A1E0-C98567EB3047")]
	public class SCUtility : ISCUtility, IDisposable
	{
		public const string ClassGuid = "DE177E01-C449-4987-A1E0-C98567EB3047";
		private const string AppIdGuid = "AD1C0896-F21B-42be-80E3-A31D0F031CEE";
		public const string InterfaceGuid = "5C10AA8E-4A8F-464f-8882-2B95DA4A993E";
		/// <summary>
		/// Each cache stays null until its first query and is then reused; Open clears these
		/// caches.
		/// </summary>
		private SCApi.SERVICE_DESCRIPTION? scu_service_description = null;
		private SCApi.SERVICE_FAILURE_ACTIONS? scu_service_failure_actions = null;
		private string[] scu_service_depends_on;
		private ServiceController scu_service_controller;
		private SafeHandle scu_service_handle;
		private string scu_service_password;
		private SCInterop scu_interop;
		private bool scu_service_config_is_dirty;
		private bool scu_has_new_account;
		private bool scu_has_new_password;
		private SCApi.QUERY_SERVICE_CONFIG? scu_query_service_config = null;

		public string[] DependsOn
		{
			get
			{
				this.GetServiceConfig();
				return this.scu_service_depends_on;
			}
			set
			{
				// The config is loaded first, so loading it later does not overwrite this list.
				this.GetServiceConfig();
				this.scu_service_depends_on = value;
				this.IsConfigDirty = true;
			}
		}

		public IntPtr Handle
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return IntPtr.Zero;
				}
				// The safe handle is kept, so it is not finalized while its raw handle is in use.
				if (this.scu_service_handle == null)
				{
					this.scu_service_handle = this.scu_service_controller.ServiceHandle;
				}
				return this.scu_service_handle.DangerousGetHandle();
			}
		}

		/// <summary>
		/// Clearing the dirty flag also drops the new-account and new-password markers, so a reload
		/// discards pending credential changes.
		/// </summary>
		internal bool IsConfigDirty
		{
			get { return scu_service_config_is_dirty; }
			set
			{
				scu_service_config_is_dirty = value;
				if (!scu_service_config_is_dirty)
				{
					scu_has_new_account = false;
					scu_has_new_password = false;
				}
			}
		}

		public bool IsStarted
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return false;
				}
				return (this.ServiceStatus == SCApi.ServiceCurrentStatus.SERVICE_RUNNING);
			}
		}

		public bool IsStopped
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return true;
				}
				return (this.ServiceStatus == SCApi.ServiceCurrentStatus.SERVICE_STOPPED);
			}
		}

		public string MachineName
		{
			get
			{
				if (this.scu_service_controller != null)
				{
					return this.scu_service_controller.MachineName;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Created lazily from the controller's handle; it is null when no controller is set, and
		/// callers that use it then get a NullReferenceException.
		/// </summary>
		private SCInterop SCInterop
		{
			get
			{
				if (this.scu_interop == null && this.scu_service_controller != null)
				{
					this.scu_interop = new SCInterop(this.Handle);
				}
				return this.scu_interop;
			}
		}

		public string ServiceAccount
		{
			get { return this.GetServiceConfig().lpServiceStartName; }
			set
			{
				// The config is a struct held in a nullable, so it has to be copied, changed and
				// stored back; otherwise the edit would be lost.
				SCApi.QUERY_SERVICE_CONFIG config = this.GetServiceConfig();
				config.lpServiceStartName = value;
				scu_query_service_config = config;
				scu_has_new_account = true;
				this.IsConfigDirty = true;
			}
		}

		public string ServiceDisplayName
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return "";
				}
				return this.scu_service_controller.DisplayName;
			}
			set
			{
				// Applies to the ServiceController only. This is not part of the configuration
				// written by CommitServiceConfiguration.
				this.scu_service_controller.DisplayName = value;
			}
		}

		public string ServiceLoadPath
		{
			get { return this.GetServiceConfig().lpBinaryPathName; }
			set
			{
				SCApi.QUERY_SERVICE_CONFIG config = this.GetServiceConfig();
				config.lpBinaryPathName = value;
				scu_query_service_config = config;
				this.IsConfigDirty = true;
			}
		}

		public string ServiceName
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return "";
				}
				return this.scu_service_controller.ServiceName;
			}
			set
			{
				this.scu_service_controller.ServiceName = value;
			}
		}

		/// <summary>Gets the Service configuration data, queried from the service control manager when it has not been
		/// loaded yet.</summary>
		public SCApi.QUERY_SERVICE_CONFIG ServiceConfig
		{
			get
			{
				if (!scu_query_service_config.HasValue)
				{
					// Loading the config resets the dirty flag, and it also overwrites the
					// dependency list from the service control manager.
					scu_query_service_config = this.SCInterop.QueryServiceConfig(out scu_service_depends_on);
					this.IsConfigDirty = false;
				}
				return scu_query_service_config.Value;
			}
		}

		public string ServicePassword
		{
			set
			{
				// Setting the same password again does not mark the config dirty.
				if (scu_service_password != value)
				{
					scu_service_password = value;
					scu_has_new_password = true;
					this.IsConfigDirty = true;
				}
			}
		}

		public SCApi.StartType ServiceStartType
		{
			get { return this.GetServiceConfig().dwStartType; }
			set
			{
				SCApi.QUERY_SERVICE_CONFIG config = this.GetServiceConfig();
				config.dwStartType = value;
				scu_query_service_config = config;
				this.IsConfigDirty = true;
			}
		}

		public SCApi.ServiceType ServiceType
		{
			get { return this.GetServiceConfig().dwServiceType; }
			set
			{
				SCApi.QUERY_SERVICE_CONFIG config = this.GetServiceConfig();
				config.dwServiceType = value;
				scu_query_service_config = config;
				this.IsConfigDirty = true;
			}
		}

		public SCApi.ServiceCurrentStatus ServiceStatus
		{
			get
			{
				if (this.scu_service_controller == null)
				{
					return SCApi.ServiceCurrentStatus.SERVICE_STOPPED;
				}
				return SCInterop.QueryServiceStatus(this.Handle);
			}
		}

		public SCUtility(string serviceName, string machineName)
		{
			this.scu_service_controller = new ServiceController(serviceName, machineName);
		}

		public SCUtility(string serviceName)
		{
			this.scu_service_controller = new ServiceController(serviceName);
		}

		public SCUtility(ServiceController serviceController)
		{
			this.scu_service_controller = serviceController;
		}

		public SCUtility()
		{
		}

		public void Dispose()
		{
			if (this.scu_service_controller != null)
			{
				this.scu_service_controller.Dispose();
				this.scu_service_controller = null;
			}
		}

		#region ISCUtility Members

		/// <summary>Commits service configuration changes to the service control manager.</summary>
		/// <exception cref="InvalidOperationException">The service name or handle could not be retrieved.-or-
		/// The service could not be stopped or started.</exception>
		/// <exception cref="Win32Exception">Could not open service control manager with sufficient rights to update service
		/// configuration record.  You may be running with insufficient rights.-or-
		/// The service name does not exist.</exception>
		public void CommitServiceConfiguration()
		{
			if (this.IsConfigDirty)
			{
				// ServiceConfig and DependsOn return the cached values here, so the edits made
				// through the setters are what get written.
				this.SCInterop.ChangeServiceConfig(this.ServiceConfig, this.DependsOn, this.scu_service_password);
			}
		}

		/// <summary>Registers the type for COM activation.</summary>
		/// <param name="typeToRegister">Type to register.</param>
		[ComRegisterFunction]
		private static void ComRegister(Type typeToRegister)
		{
			ElevatedComRegistration.Register(typeToRegister.Assembly.Location, SCUtility.ClassGuid, SCUtility.AppIdGuid, 100);
		}

		[ComUnregisterFunction]
		private static void ComUnregister(Type typeToUnRegister)
		{
			ElevatedComRegistration.UnRegister(typeToUnRegister.Assembly.Location, SCUtility.ClassGuid, SCUtility.AppIdGuid);
		}

		/// <summary>Gets the service config from a query to the Services Control Mananger.</summary>
		private SCApi.QUERY_SERVICE_CONFIG GetServiceConfig()
		{
			if (!scu_query_service_config.HasValue)
			{
				scu_query_service_config = this.SCInterop.QueryServiceConfig(out scu_service_depends_on);
				this.IsConfigDirty = false;
			}
			return scu_query_service_config.Value;
		}

		public SCApi.SERVICE_DESCRIPTION GetDescription()
		{
			if (!this.scu_service_description.HasValue)
			{
				// QueryServiceConfig2 returns a boxed struct for this level, which unboxes into
				// the nullable.
				this.scu_service_description = (SCApi.SERVICE_DESCRIPTION?)this.SCInterop.QueryServiceConfig2(SCApi.ServiceConfig2InfoLevel.SERVICE_CONFIG_DESCRIPTION);
			}
			return this.scu_service_description.Value;
		}

		public SCApi.SERVICE_FAILURE_ACTIONS GetFailureActions()
		{
			if (!this.scu_service_failure_actions.HasValue)
			{
				this.scu_service_failure_actions = (SCApi.SERVICE_FAILURE_ACTIONS?)this.SCInterop.QueryServiceConfig2(SCApi.ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS);
			}
			return this.scu_service_failure_actions.Value;
		}

		public ServiceController[] GetServices()
		{
			return GetServices(".");
		}

		public ServiceController[] GetServices(string machineName)
		{
			return ServiceController.GetServices(machineName);
		}

		public SCServiceInfo[] GetServicesInfo()
		{
			return GetServicesInfo(".");
		}

		public SCServiceInfo[] GetServicesInfo(string machineName)
		{
			// Each controller is disposed right after its data is copied, so only the
			// SCServiceInfo snapshots are left.
			List<SCServiceInfo> scsi;
			ServiceController[] controller = GetServices(machineName);

			scsi = new List<SCServiceInfo>(controller.Length);

			foreach (ServiceController scontroller in controller)
			{
				scsi.Add(new SCServiceInfo(scontroller));
				scontroller.Dispose();
			}
			return scsi.ToArray();
		}

		public void Open(string serviceName)
		{
			Open(serviceName, ".");
		}

		public void Open(string serviceName, string machineName)
		{
			Open(new ServiceController(serviceName, machineName));
		}

		public void Open(ServiceController serviceController)
		{
			// The previous controller is disposed, and its handle, SCInterop and caches are dropped.
			if (this.scu_service_controller != null)
			{
				this.scu_service_controller.Dispose();
			}
			this.scu_service_controller = serviceController;
			this.scu_service_handle = null;
			this.scu_interop = null;
			this.scu_query_service_config = null;
			this.scu_service_description = null;
			this.scu_service_failure_actions = null;
		}

		/// <summary>
		/// Starts the service.
		/// </summary>
		/// <param name="wait_time">Wait time span.</param>
		/// <param name="solicitForWait">if <c>true</c> will display User Interface prompts if wait timer expires..</param>
		/// <returns><c>true</c> if the service starts before the wait time exceeds, otherwise <c>false</c>.</returns>
		/// <exception cref="InvalidOperationException">Either service is not found on the machine or the service name not set.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Cannot open service control manager -or-
		/// Blocked by the Services Control Manager.  Check security on service.</exception>
		public bool Start(TimeSpan wait_time, bool solicitForWait)
		{
			// Yes means keep waiting. Any failure or a declined prompt switches this to No, which
			// also becomes the return value.
			DialogResult dr = DialogResult.Yes;

			try
			{
				// A running or start-pending service is not started again; the method only waits
				// for it.
				if (this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_RUNNING &&
					this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_START_PENDING
					)
				{
					try
					{
						this.scu_service_controller.Start();
					}
					catch (Exception startException)
					{
						//do UI
						if (solicitForWait)
						{
							EVDEVAN.Core.Forms.ExceptionDisplay.Show(startException);
						}
						// A failed Start sets No, so the wait loop below is skipped and false is
						// returned.
						dr = DialogResult.No;
					}
				}

			}
			catch (Exception unexpected)
			{
				//do ui stuff
				if (solicitForWait)
				{
					EVDEVAN.Core.Forms.ExceptionDisplay.Show(unexpected);
				}
				dr = DialogResult.No;
				return false;
			}

			if (this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_RUNNING)
			{
				// Waits for wait_time in rounds. After each timeout the user is asked whether to
				// continue, or without prompts it stops after one round.
				while (dr == DialogResult.Yes)
				{
					try
					{
						this.scu_service_controller.WaitForStatus(ServiceControllerStatus.Running, wait_time);
					}
					catch (System.ServiceProcess.TimeoutException timeoutException)
					{
						if (solicitForWait)
						{
							dr = MessageBox.Show("The " + this.scu_service_controller.ServiceName + " has not started yet.\r\nContinue to wait?",
								"Service Controller",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Exclamation
								);
						}
						else
						{
							dr = DialogResult.No;
						}

						continue;
					}
					break;
				}
			}
			return (dr == DialogResult.Yes);
		}

		/// <summary>Stops the service.</summary>
		/// <param name="wait_time">Wait time span.</param>
		/// <param name="solicitForWait">if <c>true</c> will display User Interface prompts if wait timer expires.</param>
		/// <returns><c>true</c> if the service stops before the wait time exceeds, otherwise <c>false</c>.</returns>
		/// <exception cref="InvalidOperationException">Either service is not found on the machine or the service name not set.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Cannot open service control manager -or-
		/// Blocked by the Services Control Manager.  Check security on service.</exception>
		public bool Stop(TimeSpan wait_time, bool solicitForWait)
		{
			DialogResult dr = DialogResult.Yes;

			try
			{
				if (this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_STOPPED &&
					this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_STOP_PENDING)
				{
					this.scu_service_controller.Stop();
				}
			}
			catch (System.Exception exc)
			{
				// A "was not found on computer" message, when not at the very start of the text,
				// keeps Yes and returns true, so a missing service counts as stopped.
				if (exc.Message.IndexOf("was not found on computer") <= 0)
				{
					dr = DialogResult.No;
					if (solicitForWait)
					{
						EVDEVAN.Core.Forms.ExceptionDisplay.Show(exc);
					}
				}
				return (dr == DialogResult.Yes);
			}

			if (this.ServiceStatus != SCApi.ServiceCurrentStatus.SERVICE_STOPPED)
			{
				while (dr == DialogResult.Yes)
				{
					try
					{
						this.scu_service_controller.WaitForStatus(ServiceControllerStatus.Stopped, wait_time);
					}
					catch (System.ServiceProcess.TimeoutException timeoutException)
					{
						if (solicitForWait)
						{
							dr = MessageBox.Show("The " + this.scu_service_controller.ServiceName + " has not stopped yet.\r\nContinue to wait?",
									"Service Controller",
									MessageBoxButtons.YesNo,
									MessageBoxIcon.Exclamation
									);
						}
						else
						{
							dr = DialogResult.No;
						}
						continue;
					}

					break;
				}
			}
			return (dr == DialogResult.Yes);
		}
		#endregion
	}
}
