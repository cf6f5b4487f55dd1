using EVDEVAN.Core;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    /// <summary>
    /// Category 3 - Conversational Devices
    /// </summary>
	public class DeviceConv : DeviceWithSize
	{
	    #region Constructors

        /// <summary>
        /// The DeviceConv constructor - creates a device that belongs to
        /// the station, the device parameters are preset for category 3
        /// </summary>
        /// <param name="the_owner">a reference to the station that 'owns' the present device definition</param>
        /// <param name="the_did">the 'did' of this device</param>
        /// <param name="the_length">the number of lines</param>
        /// <param name="the_width">the number of chars per line</param>
		public DeviceConv(IInt1Station the_owner, byte the_did, byte the_length, byte the_width)
			: base(the_owner, 3, 4, the_did, the_length, the_width)
		{}
		#endregion

		#region Methods
		/// <summary>
		/// Call to bring a blank screen and iniitilized cursor
		/// </summary>
		/// <param name="erase_display">true to erase the display before the new page is ready</param>
		public override void NewPage(bool erase_display)
		{
            // Clone so the shared cursor template is not changed when its row byte is set.
            byte[] bytes = (byte[])(UTSCodes.UTS_xy_full).Clone();

			DZP_PM_Type presentation_mode = this.Parser.PresentationMode;

			if (erase_display)
				this.PutBytesToClient(UTSClientMessage.UTS_ClearScreen);

			// Scroll mode starts on the zone bottom so that output then scrolls up. Other modes
			// start at the zone top.
			if (presentation_mode == DZP_PM_Type.DZP_PM_scroll)
				this.Parser.CurrentRow = this.Parser.ZoneBottom;
			else
				this.Parser.CurrentRow = this.Parser.ZoneTop;
			this.Parser.CurrentCol = 0;

			// Adding 32 to the row gives the UTS position byte, so row 0 becomes 32.
			bytes[2] = (byte)(this.Parser.CurrentRow + 32);
			this.PutBytesToClient(bytes);
		}
		#endregion

		#region Enums
		/// <summary>
		/// Conversational device categories
		/// </summary>
		public enum DCConv_Type : int
		{
			DC_CONV_conv1 = 1,
			DC_CONV_conv2,
			DC_CONV_conv3,
			DC_CONV_conv4
		}
		#endregion
	}
}
