namespace EVDEVAN.Protocol.Emulation.UTS
{
	public class DeviceStrRet : DeviceBase
	{
		#region Constructors
		/// <summary>
		/// The DeviceStrRet constructor - creates a device that belongs to
		/// the station, the device parameters are preset for category 6
		/// </summary>
		/// <param name="the_owner">a reference to the station that 'owns' the present device definition</param>
		/// <param name="the_did">the 'did' of this device</param>
		public DeviceStrRet(IInt1Station the_owner, byte the_did)
			: base(the_owner, 6, 1, the_did)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// This device has no transfer string
        /// </summary>
        public override void PutAuxXferString(bool insert_scan_left)
        {
        }

        /// <summary>
        /// This device has no tranfer string
        /// </summary>
        public override void PutAuxXferString()
        {
            this.PutAuxXferString(true);
        }
        #endregion


        #region Properties
        public override byte Length
        {
            // This category has no screen, so the size is zero and paging checks never reach a
            // position inside it.
            get { return 0; }
        }

    	public override byte Width
    	{
    		get { return 0; }
    	}

    	public override byte[] DeviceSize
    	{
    		get
    		{
    			byte[] ba = new byte[2];
    			ba[0] = Length;
    			ba[1] = Width;
    			return ba;
    		}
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

		#region Enums
		/// <summary>
		/// Store Retrieval device categories - only 1 device type exists in this category
		/// </summary>
		public enum DCStrRet_Type : int
		{
			DC_STOR_RET_seq1 = 1
		}
        #endregion
	}
}
