using EVDEVAN.Core;
using EVDEVAN.Protocol.Emulation.UTS;

namespace EVDEVAN.Protocol.Emulation.UTS
{
	public class DeviceWithSize : DeviceBase
	{
    	public override byte[] DeviceSize
    	{
    		// Parameter 2 holds the size as bytes, length first and then width.
    		get { return GetDPParam(2); }
    	}

    	public override byte Length
    	{
    		get { return GetDPParam(2)[0]; }
    	}

    	public override byte Width
    	{
    		get { return GetDPParam(2)[1]; }
    	}
    	#region Constructors

        /// <summary>
        /// The DeviceWithSize constructor - creates a device with the specified size
        /// </summary>
        /// <param name="the_owner">a reference to the station that 'owns' the present device definition</param>
        /// <param name="the_category">the 'type' or 'category' (dc_) of the device</param>
        /// <param name="the_class">the 'class' of the device. Each device can have multiple classes - (dp_) such as length, width, file position, etc</param>
        /// <param name="the_did">the 'did' of this device</param>
        /// <param name="the_length">The number of lines</param>
        /// <param name="the_width">the number of characters per line</param>
		public DeviceWithSize(IInt1Station the_owner, byte the_category, int the_class, byte the_did, byte the_length, byte the_width)
			: base(the_owner, the_category, the_class, the_did)
		{
            // The size is written into the parameter-2 array after the base constructor has filled
            // in the defaults, so that default must be at least two bytes long.
            db_parameters.dp_entries[2].pe_value[0] = the_length;
            db_parameters.dp_entries[2].pe_value[1] = the_width;
		}
		#endregion

		#region Methods

		public override byte GetDeviceLength()
		{
			return Length;
		}


		public override void GetDeviceSize(out byte rows, out byte cols)
		{
			rows = Length;
			cols = Width;
		}

		public override byte GetDeviceWidth()
		{
			return Width;
		}
		#endregion
	}
}
