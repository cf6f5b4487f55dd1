namespace EVDEVAN.Protocol.Emulation.UTS
{
	/// <summary>
	/// Interface defining public members used for IInt... devices
	/// </summary>
	public interface IInt1
	{
		IInt1Station Station { get; }

		void CreateMessage();
		/// <summary>
		/// Looks up a device by category and number within that category, as opposed to by its DID.
		/// </summary>
		DeviceBase DeviceFromDI(byte the_dev_cat, byte the_dev_num);
		DeviceBase DeviceFromDID(byte the_did);
	}
}
