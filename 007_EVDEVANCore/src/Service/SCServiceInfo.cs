/*
 * Holds a snapshot of a service's name, display name, type and status, copied once from a
 * ServiceController at construction. The values stay readable after that controller is disposed,
 * and they do not follow later status changes.
 */
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace EVDEVAN.Core.Service
{
	[ComVisible(true)]
	public class SCServiceInfo
	{
		private string scsi_display_name = null;
		private string scsi_service_name = null;
		private ServiceType scsi_service_type;
		private ServiceControllerStatus scsi_status;

		public string DisplayName
		{
			get { return this.scsi_display_name; }
		}

		public string ServiceName
		{
			get { return this.scsi_service_name; }
		}

		public ServiceType ServiceType
		{
			get { return this.scsi_service_type; }
		}

		public ServiceControllerStatus Status
		{
			get { return this.scsi_status; }
		}

		internal SCServiceInfo(ServiceController serviceController)
		{
			this.scsi_display_name = serviceController.DisplayName;
			this.scsi_service_name = serviceController.ServiceName;
			this.scsi_service_type = serviceController.ServiceType;
			this.scsi_status = serviceController.Status;
		}
	}
}
