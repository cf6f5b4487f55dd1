/*
 * Declares what the UTS device classes need from their owning station, on top of the common
 * IStation members. It supplies the Int1 assembler and parser, the conversational, current,
 * previous and assigned devices, lookup of devices by category and number or by DID, and reads and
 * writes of zone parameters.
 */
using EVDEVAN.Core;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol.Emulation.UTS;

namespace EVDEVAN.Protocol.Emulation.UTS
{
	public interface IInt1Station : IStation
	{
		#region Properties

		DeviceBase AsignedDevice { get; set; }
		byte[] AUFromHost { get; set; }
		byte[] AUToHost { get; set; }
		Int1Assembler Assembler { get; }
        DeviceConv ConvDevice { get; }
        DeviceBase CurrentDevice { get; set; }
		Int1Parser Parser { get; }
		bool DTPX { get; }
		bool Gabriel { get; }

		bool HasResponse { get; set; }
		byte LastDeviceCategory { get; }
		byte LastDeviceIndex { get; }
		byte LastUsedDID { get; }
        DeviceBase PreviousDevice { get; set; }
        bool ProcessingSecureInput { get; set; }
		QSBDeque QueuedResponse { get; set; }
		bool UsesTextL { get; }
		bool ZoneParametersChanged { get; set; }
		#endregion

		#region Methods
		DeviceBase DeviceFromDI(byte the_dev_cat, byte the_dev_num);
		DeviceBase DeviceFromDID(byte the_did);
		string FormatZoneParameters(DeviceDefs.ZoneType_Type zone);
		byte[] GetZPBytes(DeviceDefs.ZoneType_Type zone, byte param);
		/// <summary>
		/// DeviceBase.GetZPValue forwards here; for example, PutDisplayText in scroll mode tests a
		/// bit of display-zone parameter 7 to decide whether to roll the screen up before new text.
		/// </summary>
		byte GetZPValue(DeviceDefs.ZoneType_Type zone, byte param);
		void ProcessSpecialProtocolElement(byte[] bytes);
		void SendToHost();
		void SetZPBytes(DeviceDefs.ZoneType_Type zone, byte param, byte[] new_zp_bytes);
		void SetZPValue(DeviceDefs.ZoneType_Type zone, byte param, byte new_value);
		#endregion
	}
}
