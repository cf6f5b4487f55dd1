using System.Linq;
using EVDEVAN.Core;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    /// <summary>
    /// Category 1 - Devices for Presenattion - Output forms
    /// </summary>
	public class DeviceForPresentation : DeviceWithSize
	{
	    #region Constructors

        /// <summary>
        /// The DeviceForPresentation constructor - creates a device that belongs to
        /// the station, the device parameters are preset for Category 1
        /// </summary>
        /// <param name="the_owner">a reference to the station that 'owns' the present device definition</param>
        /// <param name="the_did">the 'did' of this device</param>
        /// <param name="the_length">the 'length'/lines of this device</param>
        /// <param name="the_width">the 'width'/chars per line of this device</param>
		public DeviceForPresentation(IInt1Station the_owner, byte the_did, byte the_length, byte the_width)
			: base(the_owner, 1, 1, the_did, the_length, the_width)
		{}
		#endregion

		#region Methods
		/// <summary>
		/// Brings up a blank page on the device and queues it together with the device transfer codes
		/// </summary>
		/// <param name="erase_display">true to erase the display before the new page is ready</param>
		public override void NewPage(bool erase_display)
		{
            // SOE followed by 12 goes after the cursor move and before the aux transfer codes.
            byte[] pfcc = new byte[] { 30, 12 };
			DZP_PM_Type presentation_mode = Parser.PresentationMode;
            byte[] bytes = (byte[])(UTSCodes.UTS_xy_full).Clone();

			if (erase_display)
				PutBytesToClient(UTSClientMessage.UTS_ClearScreen);
			if (presentation_mode == DZP_PM_Type.DZP_PM_scroll)
				Parser.CurrentRow = Parser.ZoneBottom;
			else
				Parser.CurrentRow = Parser.ZoneTop;
			Parser.CurrentCol = 0;
			bytes[2] = (byte)(Parser.CurrentRow + 32);
			PutBytesToClient(bytes);
			PutBytesToClient(pfcc);
			PutAuxXferString();
			// The page is flushed as its own message and a fresh one is begun, so later text is
			// not merged into it.
			Parser.CompleteAndQueueClientOutput("the ouput queued from NewPage for Presentation device", false);
			Parser.InitializeClientMessage();
		}

		/// <summary>
		/// Sends the device transfer codes
		/// </summary>
		/// <param name="insert_scan_left">true to send a scan left before the print codes</param>
		public override void PutAuxXferString(bool insert_scan_left)
		{
			// Display zone parameter 12 selects print, transparent print, transfer variable or
			// transfer changed. Any other value sends nothing.
			switch (GetZPValue(ZoneType_Type.ZT_DISPLAY, 12))
			{
				case 1:
					if (insert_scan_left == true)
						Parser.PutBytesToClient(UTSCodes.UTS_scan_left);
					Parser.PutBytesToClient(UTSCodes.UTS_print);
					break;

				case 2:
					if (insert_scan_left == true)
						Parser.PutBytesToClient(UTSCodes.UTS_scan_left);
					Parser.PutBytesToClient(UTSCodes.UTS_print_trans);
					break;

				case 3:
					GetParser().PutBytesToClient(UTSCodes.UTS_xfer_variable);
					break;

				case 4:
					GetParser().PutBytesToClient(UTSCodes.UTS_xfer_changed);
					break;
			}
		}

		/// <summary>
		/// Sends the auxilary xfer string that belongs with this device
		/// </summary>
		public override void PutAuxXferString()
		{
			this.PutAuxXferString(true);
		}
		#endregion

		#region Enums
		/// <summary>
		/// Presentation device categories - only 1 device type exists in this category
		/// </summary>
		public enum DCPresentation_Type : int
		{
			DC_PRES_log1 = 1
		}
		#endregion
	}
}
