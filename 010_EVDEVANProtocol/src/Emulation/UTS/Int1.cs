/*
 * Int1 holds byte codes for INT-1 data items, status classes and values, device categories and
 * terminal types, and Int1Assembler uses them to turn a parsed client message into an INT-1 output
 * message. ProcessClientInput starts a message and writes an output header. It then writes either
 * a function-key zone or a device item followed by the client's input bytes, scanned one at a time
 * and wrapped in TEXT, TEXTL or PRE items, and ends with EMI, ECI and END. Put8 and PutHIC share
 * the open-item flags and byte count: PutHIC closes an open item by back-filling its length before
 * writing the next code. Cursor, zone parameters and devices live in the IInt1Station, and the
 * assembler only forwards to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVDEVAN.Protocol.UTS;

namespace EVDEVAN.Protocol.Emulation.UTS
{
	/// <summary>
	/// INT-1 constants
	/// </summary>
	public class Int1
	{

		/// <summary>
		/// I1S_OK is an alias of I1S_Ok (0), so the following members count on from it:
		/// I1S_SplitApdu is 1, up to I1S_MemError at 4.
		/// </summary>
		public enum Int1Status_Type
		{
			I1S_Ok = 0,
			I1S_OK = I1S_Ok,
			I1S_SplitApdu,
			I1S_ProtoError,
			I1S_Syntax,
			I1S_MemError,
		};

		/// <summary>
		/// The HIC_ codes are the item codes written by PutHIC. Only HIC_TEXT, HIC_TEXTL and
		/// HIC_PRE open a length-prefixed item there.
		/// </summary>
		public const Byte IC_FKEY_MSGWAIT = 0x01;
		public const Byte HIC_SPACE_base = 0xA0;
		public const Byte HIC_SPACE_mask = 0xF0;
		public const Byte HIC_ZP_mask = 0xF0;
		public const Byte HIC_ZP_base = 0x20;
		public const Byte HIC_ZP = 0x20;
		public const Byte HIC_STATUS = 0x30;
		public const Byte HIC_TEXTL = 0x72;
		public const Byte HIC_RESP = 0x80;
		public const Byte HIC_OUT = 0x81;
		public const Byte HIC_INP = 0x82;
		public const Byte HIC_ASGC = 0x86;
		public const Byte HIC_ASGX = 0x87;
		public const Byte HIC_FREE = 0x88;
		public const Byte HIC_READP = 0x89;
		public const Byte HIC_WRTP = 0x8A;
		public const Byte HIC_RESET = 0x8B;
		public const Byte HIC_DC = 0x8C;
		public const Byte HIC_IARQ = 0x8D;
		public const Byte HIC_IARE = 0x8E;
		public const Byte HIC_ABORT = 0x8F;
		public const Byte HIC_END = 0x90;
		public const Byte HIC_ERI = 0x92;
		public const Byte HIC_EMI = 0x93;
		public const Byte HIC_EGI = 0x94;
		public const Byte HIC_ECI = 0x95;
		public const Byte HIC_SEC = 0x96;
		public const Byte HIC_NP = 0x97;
		public const Byte HIC_MG = 0x98;
		public const Byte HIC_SD = 0x99;
		public const Byte HIC_SB = 0x9A;
		public const Byte HIC_CL = 0x9B;
		public const Byte HIC_NL = 0x9C;
		public const Byte HIC_SOE = 0x9D;
		public const Byte HIC_BEG = 0x9E;
		public const Byte HIC_PAD = 0x9F;
		public const Byte HIC_SPACE = 0xA0;
		public const Byte HIC_TEXT = 0xC0;
		public const Byte HIC_ACI = 0xC2;
		public const Byte HIC_PRE = 0xC3;
		public const Byte HIC_ZONE = 0xD2;
		public const Byte HIC_DP = 0xD9;
		public const Byte HIC_DI = 0xDB;
		public const Byte HIC_DID = 0xDC;
		public const Byte HIC_SECR = 0xDD;
		public const Byte HIC_POSA = 0xE0;
		public const Byte HIC_POSB = 0xE1;
		public const Byte HIC_POSH = 0xE7;
		public const Byte HIC_POSI = 0xE8;
		public const Byte HIC_POSJ = 0xE9;
		public const Byte HIC_POSK = 0xEA;
		public const Byte HIC_POSM = 0xEC;
		public const Byte HIC_FASEC = 0xFA;


		/// <summary>
		/// ProcessAuxStatus ORs the class with a severity: a warning gives 0x40 and an error gives
		/// 0x50.
		/// </summary>
		public const Byte HIC_status_class = 0x40;
		public const Byte HIC_STATUS_base = 0x30;
		public const Byte HIC_SV_warn = 0x00;
		public const Byte HIC_SV_error = 0x10;

		/// <summary>
		/// These response values follow the class byte in a status message. ProcessAuxStatus uses
		/// config, avail, ready, ode, media_e and resume.
		/// </summary>
		public const Byte HIC_VV_config = 0x02;
		public const Byte HIC_VV_avail = 0x03;
		public const Byte HIC_VV_media_l = 0x04;
		public const Byte HIC_VV_ready = 0x05;
		public const Byte HIC_VV_ide = 0x06;
		public const Byte HIC_VV_ode = 0x07;
		public const Byte HIC_VV_media_e = 0x08;
		public const Byte HIC_VV_down = 0x09;
		public const Byte HIC_VV_resume = 0x0A;
		public const Byte HIC_VV_poc = 0x0B;


		public const Byte DC_pres = 0x01;
		public const Byte DC_acq = 0x02;
		public const Byte DC_conv = 0x03;
		public const Byte DC_stor = 0x04;
		public const Byte DC_ret = 0x05;
		public const Byte DC_stor_ret = 0x06;


		public const Byte INT1_REPEAT_COUNT = 20;


		public const Byte Int1_UTS20 = 3;
		public const Byte Int1_UTS30 = 8;
		public const Byte Int1_UTS40 = 2;
		public const Byte Int1_UTS60 = 12;
		public const Byte Int1_UDSSP = 22;

		public const Byte EZP_ATTENTION_disp_msg = 0x00;
		public const Byte EZP_ATTENTION_no_msg = 0x02;

		public const Byte EZP_IA_encode_key = 0x80;



		public const Byte INT1_Version = 0x06;
		public const Byte Int1_Version = 0x01;
		public const Byte Int1_Ver = 0x01;
		public const Byte Int1_EndX = 0x8E;
		public const Byte Int1_AUf = 0xC8;
		public const Byte Int1_AUc = 0xC4;
		public const Byte Int1_AUl = 0xC2;
		public const Byte Int1_To = 0xF1;
		public const Byte Int1_From = 0xF2;




		/// <summary>
		/// The private constructor means Int1 is never instantiated, and its constants are used
		/// through the class name.
		/// </summary>
		private Int1 ()	// a C# convention for no constructor!!
		{
		}
	}

	/// <summary>
	/// Builds INT-1 output on top of DTPXAssembler. All terminal state is read and written through
	/// the station, so several assemblers sharing a station see the same cursor and devices.
	/// </summary>
	public class Int1Assembler : EVDEVAN.Protocol.UTS.DTPXAssembler
	{
		/// <summary>
		/// i1_cim and i1_client_input are null until ProcessClientInput assigns them.
		/// i1_text_textl_count counts the bytes written since the open TEXT, TEXTL or PRE code, and
		/// the three flags record which kind of item is open.
		/// </summary>
		private IInt1Station i1_station;
		private UTSClientMessage i1_cim;
		private EVDEVAN.Core.Queue.QSBDeque i1_client_input;
		private int i1_text_textl_count;
		private bool i1_is_inside_pre_or_text;
		private bool i1_is_inside_textl;
		private bool i1_is_inside_pre;

		internal bool ColumnWrapped
		{
			get { return (i1_station.ColumnWrapped); }
		}

		internal byte CurrentCol
		{
			get { return (i1_station.CurrentCol); }
			set { i1_station.CurrentCol = value; }
		}
		internal byte CurrentRow
		{
			get { return (i1_station.CurrentRow); }
			set { i1_station.CurrentRow = value; }
		}
		internal IInt1Station Station
		{
			get { return (i1_station); }
		}

		/// <summary>
		/// DZP_IA_Type  Zone parameter #9   Input Action
		/// </summary>
		private DeviceDefs.DZP_IA_Type InputAction
		{
			// Zone parameter 9 of the display zone, cast to a flag set. Callers test single bits
			// with &, such as fcsi, tpti, rpi, ddsi and ipi.
			get { return ((DeviceDefs.DZP_IA_Type) this.GetZPValue (DeviceDefs.ZoneType_Type.ZT_DISPLAY, 9)); }
		}

		/// <summary>
		/// DZP_IM_Type Zone Parameter #8   Input Mode
		/// </summary>
		private DeviceDefs.DZP_IM_Type InputMode
		{
			get { return ((DeviceDefs.DZP_IM_Type) this.GetZPValue (DeviceDefs.ZoneType_Type.ZT_DISPLAY, 8)); }
		}
		/// <summary>
		/// DZP_PM_Type Zone parameter #6   Presentation Mode
		/// </summary>
		private DeviceDefs.DZP_PM_Type PresentationMode
		{
			get { return ((DeviceDefs.DZP_PM_Type) this.GetZPValue (DeviceDefs.ZoneType_Type.ZT_DISPLAY, 6)); }
		}

		private Byte LastDeviceCategory
		{
			get { return (i1_station.LastDeviceCategory); }
		}
		private Byte LastDeviceIndex
		{
			get { return (i1_station.LastDeviceIndex); }
		}
		private Byte LastUsedDID
		{
			get { return (i1_station.LastUsedDID); }
		}
		private bool ProcessingSecureInput
		{
			get { return (i1_station.ProcessingSecureInput); }
			set { i1_station.ProcessingSecureInput = value; }
		}
		private bool UsesTextL
		{
			get { return (i1_station.UsesTextL); }
		}
		private bool ZoneParametersChanged
		{
			get { return (i1_station.ZoneParametersChanged); }
			set { i1_station.ZoneParametersChanged = value; }
		}

		private DeviceBase AsignedDevice
		{
			get { return (i1_station.AsignedDevice); }
			set { i1_station.AsignedDevice = value; }
		}
		private DeviceConv ConvDevice
		{
			get { return (i1_station.ConvDevice); }
		}
		private DeviceBase CurrentDevice
		{
			get { return (i1_station.CurrentDevice); }
			set { i1_station.CurrentDevice = value; }
		}
		private DeviceBase PreviousDevice
		{
			get { return (i1_station.PreviousDevice); }
			set { i1_station.PreviousDevice = value; }
		}


		/// <summary>
		/// Counts the bytes left in the client input deque. ProcessEm, ProcessEsc and ProcessUs
		/// read that same deque, so the bytes they consume are gone from the main loop in
		/// ProcessClientInput.
		/// </summary>
		private int InputBytesToProcess
		{
			get { return (i1_client_input.QueueBytesToProcess); }
		}


		internal static EVDEVAN.Core.Log4Net.EvdevanLogger LogTrace
			= EVDEVAN.Core.Log4Net.LoggerManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);


		/// <summary>
		/// i1_is_inside_textl and i1_text_textl_count keep their default false and 0 until PutHIC
		/// opens an item.
		/// </summary>
		public Int1Assembler (IInt1Station the_station, EVDEVAN.Protocol.IPAUser the_calling_user, EVDEVAN.Core.Queue.QSBDeque the_deque)
			: base (the_calling_user, the_deque)
		{
			i1_station = the_station;
			i1_is_inside_pre = false;
			i1_is_inside_pre_or_text = false;

			LogTrace.Trace (this, "Constructed with {0}", the_deque);

		}


		private byte GetZPValue (DeviceDefs.ZoneType_Type zone, byte param)
		{
			return (i1_station.GetZPValue (zone, param));
		}

		private void SetZPValue (DeviceDefs.ZoneType_Type zone, byte param, byte the_value)
		{
			i1_station.SetZPValue (zone, param, the_value);
		}

		private byte IncCurrentCol ()
		{
			return (i1_station.IncCurrentCol ());
		}

		private byte Get8 ()
		{
			return (i1_client_input.GetByte ());
		}
		private byte GetLookAHead (int index)
		{
			return (i1_client_input.GetByteLookAHead (index));
		}

		private void Skip (int count)
		{
			i1_client_input.Skip (count);
		}

		private DeviceBase DeviceFromDI (byte the_dev_cat, byte the_dev_num)
		{
			return (this.Station.DeviceFromDI (the_dev_cat, the_dev_num));
		}

		private DeviceBase DeviceFromDID (byte the_did)
		{
			return (this.Station.DeviceFromDID (the_did));
		}

		private byte[] GetZPBytes (DeviceDefs.ZoneType_Type zone, byte param)
		{
			return (i1_station.GetZPBytes (zone, param));
		}

		/// <summary>
		/// Starts a new output message via BuildDt. Each output path calls this before writing its
		/// first item.
		/// </summary>
		public void CreateMessage ()
		{
			this.BuildDt ();
		}


		/// <summary>
		/// Report a device status change
		/// </summary>
		public void ProcessAuxStatus (DeviceDefs.AuxStatus_Type aux_status, bool is_internal)
		{
			byte the_response;
			byte the_hic_status_type;
			byte[] tp;	// temporary pointer
			DeviceBase the_device = null;

			LogTrace.Trace (this, "Entered Internal/Status: {0}/{1}", is_internal, (int) aux_status);

			// For external status the device is chosen from the client message DID. It falls back
			// to the current device when the DID is the deselect value or unknown, and internal
			// status is for the current device.
			the_device = this.CurrentDevice;
			if (!is_internal)
			{
				if (i1_cim.Did == UTSCodes.UTS_deselect_did)
				{	// Special case - application uses deselect command
					the_device = null;
				}
				else
				{
					the_device = this.DeviceFromDID (i1_cim.Did);
				}
				if (the_device == null)
				{
					the_device = this.CurrentDevice;
				}
			}

			// Not-ready is the only status sent as an error, with the config response. Every other
			// status is sent as a warning or not at all.
			if (aux_status == DeviceDefs.AuxStatus_Type.IC_UTS_DVC_NOTREADY)
			{
				if (!is_internal && i1_cim.Did == UTSCodes.UTS_deselect_did)
				{  // We must NOT send an invalid DID, Set Unit Status when UDS is deselected
					return;
				}
				the_response = Int1.HIC_VV_config;
				the_hic_status_type = Int1.HIC_SV_error;
			}
			else
			{
				the_response = 0x00;
				the_hic_status_type = Int1.HIC_SV_warn;

				switch (aux_status)
				{
					case DeviceDefs.AuxStatus_Type.IC_UTS_DVC_READY:
						// The first READY for a device answers resume and marks the device. Later
						// READYs answer ready only when the third byte of display zone parameter
						// 12 is nonzero, and otherwise send nothing.
						if (the_device.db_ode_sent == false)
						{   // First ODE
							the_device.db_ode_sent = true;
							the_response = Int1.HIC_VV_resume;
						}
						else
						{
							tp = this.GetZPBytes (DeviceDefs.ZoneType_Type.ZT_DISPLAY, 12);
							if (tp[2] == 0x00)
							{
								the_response = 0x00;
							}
							else
							{
								the_response = Int1.HIC_VV_ready;
							}
						}
						break;
					case DeviceDefs.AuxStatus_Type.IC_UTS_DVC_BUSY:
						the_response = Int1.HIC_VV_media_e;
						break;
					case DeviceDefs.AuxStatus_Type.IC_UTS_DVC_ERROR:
						// Marking the device here sends its next READY through the zone-parameter
						// check instead of answering resume.
						the_device.db_ode_sent = true;
						the_response = Int1.HIC_VV_ode;
						break;
					case DeviceDefs.AuxStatus_Type.IC_UTS_DVC_INUSE:
						the_response = Int1.HIC_VV_avail;
						break;
					default:
						the_response = 0x00;
						break;
				} // switch

			}

			// A zero response means no message is built, as for an unlisted status or a suppressed
			// READY.
			if (the_response != 0x00)
			{
				this.CreateMessage ();

				this.Put8 (0x34);
				this.Put8 ((byte) (Int1.HIC_status_class | the_hic_status_type));
				this.Put8 (the_response);
				// Internal status identifies the device from the station's last-used values: a DID
				// of 0 sends the category and index pair, and otherwise a zero byte followed by
				// the DID.
				if (is_internal)
				{
					if (LastUsedDID == 0x00)
					{
						this.Put8 (this.LastDeviceCategory);
						this.Put8 (this.LastDeviceIndex);
					}
					else
					{
						this.Put8 (0x00);
						this.Put8 (this.LastUsedDID);
					}

				}
				else
				{
					// External status repeats the addressing form the device was last reached by:
					// category and index, or a zero byte followed by the client message DID.
					if (the_device.db_used_di)
					{   // Put ODE response class/index
						this.Put8 (the_device.DeviceCategory);
						this.Put8 (the_device.DeviceIndex);
					}
					else
					{   // Put ODE response dsc/did
						this.Put8 (0x00);
						this.Put8 (i1_cim.Did);
					}
				}

				this.PutHIC (Int1.HIC_ECI);
				this.PutHIC (Int1.HIC_END);
			}
		}


		/// <summary>
		/// This hides the base Put8 with new, so only calls made through an Int1Assembler are
		/// counted. At 254 counted bytes in an open TEXT or PRE item, PutHIC(HIC_TEXT) back-fills
		/// 254 and opens a fresh TEXT item with the count at 0. The count then rises to 1 for this
		/// byte. TEXTL items are never split here.
		/// </summary>
		public new void Put8 (Byte the_byte)
		{
			if (i1_is_inside_pre_or_text)
			{
				if (!i1_is_inside_textl)
				{
					if (i1_text_textl_count == 254)
					{
						this.PutHIC (Int1.HIC_TEXT);
					}
				}
				i1_text_textl_count++;
			}
			base.Put8 (the_byte);
		}

		/// <summary>
		/// Picks TEXTL, with its two-byte length, only when the station uses TEXTL and more than
		/// 254 input bytes remain. For example, 300 remaining bytes give TEXTL and 100 give TEXT.
		/// The test counts the remaining input, not the bytes already in an item.
		/// </summary>
		internal void PutTextTextLHIC ()
		{
			if ((this.InputBytesToProcess > 254) && UsesTextL)
			{
				this.PutHIC (Int1.HIC_TEXTL);
			}
			else
			{
				this.PutHIC (Int1.HIC_TEXT);
			}
		}

		/// <summary>
		/// Put an Int1 data type
		/// </summary>
		/// <param name="the_hic"></param>
		internal void PutHIC (byte the_hic)
		{
			// The flag is cleared before the length is written, so these Put8 calls are neither
			// counted nor split. TEXTL writes two length bytes (high, then low) and the others
			// write one, matching the Reserve(2) or Reserve(1) made when the item was opened.
			if (i1_is_inside_pre_or_text)
			{
				i1_is_inside_pre_or_text = false;
				this.ReserveFillStart ();
				if (i1_is_inside_textl)
				{
					this.Put8 (Convert.ToByte (i1_text_textl_count >> 8));
				}
				this.Put8 (Convert.ToByte (i1_text_textl_count & 0xFF));
				this.ReserveFillEnd ();
			}

			this.Put8 (the_hic);

			switch (the_hic)
			{
				case Int1.HIC_TEXTL:
				case Int1.HIC_TEXT:
				case Int1.HIC_PRE:
					i1_text_textl_count = 0;
					i1_is_inside_pre_or_text = true;

					if (the_hic == Int1.HIC_TEXTL)
					{
						i1_is_inside_textl = true;
						i1_is_inside_pre = false;
						this.Reserve (2);
					}
					else
					{
						i1_is_inside_textl = false;
						if (the_hic == Int1.HIC_PRE)
						{
							i1_is_inside_pre = true;
						}
						else
						{
							i1_is_inside_pre = false;
						}
						this.Reserve (1);
					}
					break;
				// Any other code leaves no item open, so the bytes that follow are not counted.
				default:
					i1_is_inside_pre_or_text = false;
					// Don't Reserve Fill
					break;
			}
		}


		/// <summary>
		/// Process the processed parser input char stream (CIM)
		/// as input y INT1
		/// 
		/// The CIM contains a separate data stream for AID keys
		/// mouse actions, and zone parameter responses.
		/// </summary>
		public void ProcessClientInput (UTSClientMessage cim)
		{
			if (LogTrace.IsVerboseEnabled)
			{
				LogTrace.Verbose (this, "{0:dump}", cim);
			}
			else
			{
				LogTrace.Trace (this, "{0:info}", cim);
			}
			// Kept for ProcessAuxStatus, which reads the DID from it.
			i1_cim = cim;

			// A non-OK status is reported on its own, and no output header or data is written.
			if (i1_cim.AuxStatus != DeviceDefs.AuxStatus_Type.IC_UTS_DVC_OK)
			{
				this.ProcessAuxStatus (i1_cim.AuxStatus, false);
				return;
			}
			this.CreateMessage ();
			PutHIC (Int1.HIC_OUT);

			// SEC is written once, before the data, and the station flag is cleared so the next
			// message doesn't repeat it.
			if (this.ProcessingSecureInput)
			{
				this.PutHIC (Int1.HIC_SEC);
				this.ProcessingSecureInput = false;
			}

			if (i1_cim.FunctionKey != 0x00)
			{
				this.ProcessFunctionKey (i1_cim.FunctionKey);
			}
			else
			{
				// Same layout as the POSA item in ProcessEsc: the byte 0x02 followed by two bytes,
				// here the current device's category and index.
				this.PutHIC (Int1.HIC_DI);
				this.Put8 (0x02);
				this.Put8 (this.CurrentDevice.DeviceCategory);
				this.Put8 (this.CurrentDevice.DeviceIndex);

				i1_client_input = cim.Message;
				i1_client_input.EndFill ();

				while (InputBytesToProcess > 0)
				{
					byte c = this.Get8 ();
					bool store_in_apdu;

					switch (c)
					{
						// In msg2 mode a LF is dropped, and a CR pads the line with spaces until
						// the column wraps, unless it has already wrapped. Record mode turns CR
						// into ERI and drops LF. msg1 turns either into NL. Other modes copy the
						// byte into a text item.
						case 0x0A:	// UTS newline!!! = variable record delimit = LF = 0x0A
						case UTSCodes.UTS_cr:	// UTS return key = new message
							if (InputMode != DeviceDefs.DZP_IM_Type.DZP_IM_msg2)
							{
								IncCurrentCol ();
								#region  InputMode Dependent delimit processing

								if (this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_record)
								{
									if (c == 0x0D)
									{
										PutHIC (Int1.HIC_ERI);
									}
								}
								else if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1)
								{
									PutHIC (Int1.HIC_NL);
								}
								else
								{
									// A new TEXT or TEXTL item opens when none is open or when a
									// PRE item is open, so plain data never continues a PRE item.
									// The same test recurs below.
									if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
									{
										this.PutTextTextLHIC ();
									}
									this.Put8 (c);
								}
								#endregion
							}
							else if (c == 0x0D && ColumnWrapped == false)   // prevent 0x0D 0x0A = 2 lines
							{
								if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
								{
									this.PutTextTextLHIC ();
								}
								// Relies on IncCurrentCol in the station setting ColumnWrapped at
								// the line end.
								while (ColumnWrapped == false)
								{   // Feed trailing characters with spaces...
									this.Put8 (0x20);
									IncCurrentCol ();
								}
							}
							break;
						// The EM sequence is always consumed by ProcessEm, even when not stored,
						// so its parameter bytes are never treated as data.
						case UTSCodes.UTS_em:
							if (this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_nze)
							{
								store_in_apdu = true;
								this.Put8 (c);
							}
							else if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1
								&& (InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_fcsi) != 0
								)
							{   // Report Narrative Zone if FCSI enabled
								store_in_apdu = true;
								if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
								{
									this.PutTextTextLHIC ();
								}
								this.Put8 (c);
							}
							else
							{
								store_in_apdu = false;
							}
							this.ProcessEm (store_in_apdu);
							break;
						case UTSCodes.UTS_esc:
							this.ProcessEsc ();
							break;
						// When kept, the tab opens text only if no item is open, so it can
						// continue an open PRE item. Otherwise it becomes a space in a text item.
						case 0x09:
							IncCurrentCol ();
							if (this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_nze
								|| (InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_tpti) != 0
								)
							{
								if (i1_is_inside_pre_or_text == false)
								{
									this.PutTextTextLHIC ();
								}
								this.Put8 (c);
							}
							else
							{
								if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
								{
									this.PutTextTextLHIC ();
								}
								this.Put8 (UTSCodes.UTS_sp);   // Change HT to space
							}
							break;
						// In nze mode RS is written as is, without opening a text item. msg1 turns
						// it into SOE, and other modes drop it.
						case UTSCodes.UTS_rs:
							IncCurrentCol ();
							if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_nze)
							{
								this.Put8 (c);
							}
							else if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1)
							{
								PutHIC (Int1.HIC_SOE);
							}
							break;
						// Handled like EM, except that ProcessUs consumes two extra bytes before
						// the EM-style tail.
						case UTSCodes.UTS_us:
							if (this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_nze)
							{
								store_in_apdu = true;
								this.Put8 (c);
							}
							else if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1
								&& (InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_fcsi) != 0
								)
							{   // Report Narrative Zone if FCSI enabled
								store_in_apdu = true;
								if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
								{
									this.PutTextTextLHIC ();
								}
								this.Put8 (c);
							}
							else
							{
								store_in_apdu = false;
							}
							this.ProcessUs (store_in_apdu);
							break;
						default:
							IncCurrentCol ();
							if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
							{
								this.PutTextTextLHIC ();
							}
							this.Put8 (c);
							break;
					}  // switch c
				}   // while bytes remain

				// A separate client message is built through the parser: with ipi set, a scroll of
				// the assigned device, or else of the current device. Without ipi and outside page
				// and ddm2 mode, the client message carries an unlock instead.
				if ((InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_ipi) != 0 ||
					(PresentationMode != DeviceDefs.DZP_PM_Type.DZP_PM_page &&
						 PresentationMode != DeviceDefs.DZP_PM_Type.DZP_PM_ddm2
					)
				)
				{   // Scroll $IPI receipt or, not paging and not ADD2 scroll mode
					i1_station.Parser.InitializeClientMessage ();
					if ((InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_ipi) != 0)
					{
						if (this.AsignedDevice != null)
						{
							this.AsignedDevice.ScrollLine (true, true);
						}
						else
						{
							this.CurrentDevice.ScrollLine (true, true);
						}
					}
					else
					{
						this.CurrentDevice.PutBytesToClient (UTSClientMessage.UTS_Unlock);
					}
					i1_station.Parser.CompleteAndQueueClientOutput ("the output queued for SCROLL/UNLOCK", false);
				}

				// Record mode therefore writes ERI for each CR in the data and once more here.
				if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_record)
				{  // On record send ending carriage return $ERI
					PutHIC (Int1.HIC_ERI);
				}

			}  // cim.FunctionKey

			// If a text item is still open, the first of these PutHIC calls back-fills its length.
			PutHIC (Int1.HIC_EMI);
			PutHIC (Int1.HIC_ECI);
			PutHIC (Int1.HIC_END);
		}   // ProcessClientInput

		/// <summary>
		/// Consumes the bytes after EM. The first byte decides the count: a byte in 0x20–0x2F is
		/// followed by 2 more (3 if it is 0x23), and any other byte by 1. For example, 0x23 takes 4
		/// bytes in all, and 0x41 takes 2. Stored bytes go through Put8 into the item already open.
		/// </summary>
		private void ProcessEm (bool store_in_apdu)
		{
			LogTrace.Trace (this, "Entered - Bytes left/Store: {0}/{1}", InputBytesToProcess, store_in_apdu);

			byte c = Get8 ();
			int count;

			if (store_in_apdu)
			{
				this.Put8 (c);
			}
			if (c >= 0x20 && c <= 0x2F)
			{
				if (c == 0x23)
				{   // Add one to length of parmm 2 field
					count = 3;
				}
				else
				{
					count = 2;
				}
			}
			else
			{
				count = 1;
			}

			for (int i = 0; i < count; i++)
			{
				c = Get8 ();
				if (store_in_apdu)
				{
					this.Put8 (c);
				}
			}

			LogTrace.Trace (this, "Exited - Bytes left: {0}", InputBytesToProcess);
		}

		private void ProcessEsc ()
		{
			Byte c;
			int temp;
			bool store_in_apdu = false;
			bool store_in_data = false;

			LogTrace.Trace (this, "Entered - Bytes left: {0}", this.InputBytesToProcess);

			// Record, msg2 and msg1 modes mark the sequence as handled in the APDU, so it is not
			// copied. Other modes copy it, as PRE when ddsi is set and as TEXT otherwise.
			if (InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_record || InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg2
				|| InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1)
			{
				store_in_apdu = true;
			}
			else if ((InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_ddsi) != 0)
			{   // Report Data Zone if DDSI enabled
				store_in_data = true;
			}
			// 0x1B is processed on stream scan
			c = Get8 ();

			switch (c)
			{
				// Row and column are each one byte (value minus 0x20) or, when the first byte is
				// 0x75 or more, two bytes: (first − 0x75) × 16 + (second − 0x70) + 81. For
				// example, 0x75 0x73 gives 84, 0x76 0x70 gives 97 and 0x25 gives 5.
				case 0x0B:
					c = Get8 ();
					if (c >= 0x75)
					{
						temp = c - 0x75;
						c = Get8 ();
						this.CurrentRow = (byte) (temp * 16 + (c - 0x70) + 81);
					}
					else
					{
						this.CurrentRow = (byte) (c - 0x20);
					}
					c = Get8 ();
					if (c >= 0x75)
					{
						temp = c - 0x75;
						c = Get8 ();
						this.CurrentCol = (byte) (temp * 16 + (c - 0x70) + 81);
					}
					else
					{
						this.CurrentCol = (byte) (c - 0x20);
					}

					// Padding bytes 0x00 and 0x80 after the address are skipped, until the input is
					// exhausted.
					while (true)
					{
						// The byte that ends the loop has already been read from the input.
						if (InputBytesToProcess > 0)
						{
							if ((c = Get8 ()) == 0x00)
							{
								continue;
							}
						}
						if (c != 0x80 || InputBytesToProcess == 0)
						{
							break;
						}
					}

					// POSA reports a 1-based position, so row 0 and column 0 are sent as 1 and 1.
					if ((InputAction & DeviceDefs.DZP_IA_Type.DZP_IA_rpi) != 0
						|| InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1)
					{
						PutHIC (Int1.HIC_POSA);
						Put8 (0x02);
						Put8 ((byte) (this.CurrentRow + 1));
						Put8 ((byte) (this.CurrentCol + 1));
					}

					// The position is encoded again the inverse way. Values up to 80 are one byte
					// (plus 0x20). Larger ones are split, so row 84 gives 3 / 16 + 0x75 = 0x75 and
					// 3 mod 16 + 0x70 = 0x73.
					if (!store_in_apdu)
					{
						if (store_in_data)
						{
							this.PutHIC (Int1.HIC_PRE);
						}
						else
						{
							this.PutHIC (Int1.HIC_TEXT);
						}

						this.Put8 (0x1B);
						this.Put8 (0x0B);
						if (this.CurrentRow > 80)
						{
							temp = (this.CurrentRow - 81) / 16 + 0x75;
							this.Put8 ((byte) temp);
							temp = (this.CurrentRow - 81) - ((this.CurrentRow - 81) / 16) * 16;
							this.Put8 ((byte) (temp + 0x70));
						}
						else
						{
							this.Put8 ((byte) (this.CurrentRow + 0x20));
						}
						if (this.CurrentCol > 80)
						{
							temp = (this.CurrentCol - 81) / 16 + 0x75;
							this.Put8 ((byte) temp);
							temp = (this.CurrentCol - 81) - ((this.CurrentCol - 81) / 16) * 16;
							this.Put8 ((byte) (temp + 0x70));
						}
						else
						{
							this.Put8 ((byte) (this.CurrentCol + 0x20));
						}
						this.Put8 (0x00);
						this.Put8 (0x0F);
					}
					break;

				case 0x20:
				case 0x21:
				case 0x22:
				case 0x23:
				case 0x24:
				case 0x25:
				case 0x26:
				case 0x27:
				case 0x28:
				case 0x29:
				case 0x2A:
				case 0x2B:
				case 0x2C:
				case 0x2D:
				case 0x2E:
				case 0x2F:
					// Only this one byte after ESC is consumed. ESC and the byte are kept only in
					// nze and msg1 modes, but a text item is opened in all modes.
					if (i1_is_inside_pre_or_text == false || i1_is_inside_pre)
					{
						PutTextTextLHIC ();
					}
					if (this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_nze || this.InputMode == DeviceDefs.DZP_IM_Type.DZP_IM_msg1)
					{
						Put8 (0x1B);
						Put8 (c);
					}
					break;

				default:
					// An unrecognised byte after ESC is written alone, without the ESC.
					LogTrace.Trace (this, "Unexpected character {0:x02}", c);
					Put8 (c);
					break;
			}

			LogTrace.Trace (this, "Exited - Bytes left: {0}", InputBytesToProcess);
		}

		/// <summary>
		/// The US sequence is two fixed bytes followed by an EM-style tail, so it consumes 2 + 2 to
		/// 4 bytes after US.
		/// </summary>
		private void ProcessUs (bool store_in_apdu)
		{
			Byte c;

			c = Get8 ();
			if (store_in_apdu)
			{
				this.Put8 (c);
			}
			c = Get8 ();
			if (store_in_apdu)
			{
				this.Put8 (c);
			}
			this.ProcessEm (store_in_apdu);
		}

		/// <summary>
		/// ProcessClientInput calls this only with a nonzero key, so the decrement doesn't wrap.
		/// The number is compared with the first byte of conv device parameters 5 and 6: a match on
		/// 5 becomes 0x41 and also queues a fake client message, and a match on 6 becomes 0x40. A
		/// key decremented to 0 also becomes 0x41.
		/// </summary>
		private void ProcessFunctionKey (byte key_number)
		{
			int said = (this.ConvDevice.GetDPParam (5))[0];
			Byte[] back_translate = new Byte[]{
				0x07, 0x37, 0x47, 0x57, 0x67, 0x20, 0x21, 0x22, 0x23, 0x24, 
				0x25, 0x26, 0x27, 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E,
				0x2F, 0x30, 0x31
			};

			// The values sent to INT1 are 1 based since zero is reserved for "no key"
			// To convert the value sent to dataset, we subtract 1, and the reserved "last key" value is zero.
			key_number--;  

			LogTrace.Trace (this, "Entered - FunctionKey: {0:x02}", key_number);

			if (key_number == 0)
			{
				key_number = 0x41;
			}

			if (key_number == said)
			{
				key_number = 0x41;

				// Output interrupts (lets other Monitors see this transaction)
				if (GetZPBytes (DeviceDefs.ZoneType_Type.ZT_EVENT, 1)[0] == 0x00)
				{
					// The first byte of event zone parameter 1 chooses between a labelled fake
					// message (zero) and a null one.
					this.Station.Parser.FakeClientMessage ("*OUTPUT INTERRUPT*", true);
				}
				else
				{
					this.Station.Parser.FakeClientMessage (null, false);
				}
			}
			else if (key_number == this.ConvDevice.GetDPParam (6)[0])
			{
				key_number = 0x40;
			}
			// Writes a ZONE item with 0x01 0x00, then a TEXT item holding the key byte.
			PutHIC (Int1.HIC_ZONE);
			Put8 (0x01);
			Put8 (0x00);
			PutHIC (Int1.HIC_TEXT);
			Put8 (key_number != 0 ? key_number : (byte) 0x41);
			// When event zone parameter 2 is 0x80, a byte from back_translate follows the key
			// byte. The table is indexed by the key number below 64, so 0x40 and 0x41 both use
			// entry 0.
			if (GetZPValue (DeviceDefs.ZoneType_Type.ZT_EVENT, 2) == 0x80)
			{
				Put8 (back_translate[key_number < 64 ? key_number : 0]);
			}
			LogTrace.Trace (this, "Exited");
		}

	}
}
