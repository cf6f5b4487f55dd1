/*
 * Parses one inbound host message held in a byte deque and turns it into zone and device parameter
 * updates, host replies and UTS-style client output. ProcessDt is the entry point. It peeks at
 * each header code (HIC) and passes control to the control, device-management, display, download
 * and parameter routines, which all read from the same deque through Get8, GetHIC and the
 * look-ahead helpers. Replies go to the station's assembler through PutHost8, and display bytes go
 * to a client queue. Each client message is opened by InitializeClientMessage, which takes this
 * object's monitor and creates the queue, and closed by CompleteAndQueueClientOutput, which wraps
 * the queue, raises ClientOutput and releases the monitor, so the two must be called in pairs.
 * Cursor position, devices, zone parameters and the secure-input flag live on the station and are
 * shared with it, while Int1Status records the first error of a pass.
 */
using System;
using System.Threading;
using EVDEVAN.Core;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol;
using EVDEVAN.Protocol.UTS;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    public class Int1Parser : DTPXParser
    {
        /// <summary>
        /// A single logger shared by every instance, keyed to the declaring type found by
        /// reflection.
        /// </summary>
        internal static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Signature of the ClientOutput event; each completed client message is passed to it once.
        /// </summary>
        public delegate void ClientOutput_delegate(IClientMessage com);

        /// <summary>
        /// Backing field for the ClientOutput event, changed lock-free by the event's add and
        /// remove accessors and invoked from CompleteAndQueueClientOutput.
        /// </summary>
        private ClientOutput_delegate client_output;
        /// <summary>
        /// The station that owns this parser; cursor position, devices, zone parameters and the
        /// assembler are all reached through it.
        /// </summary>
        private IInt1Station i1_station;
        /// <summary>
        /// The client message being built. InitializeClientMessage creates it and
        /// CompleteAndQueueClientOutput sets it to null after handing it off, so PutByteToClient
        /// and PutBytesToClient only work between those two calls.
        /// </summary>
        private QSBDeque i1_client_queue;
        /// <summary>
        /// Status of the current pass, reset to OK at the start of ProcessDt. Once it is not OK,
        /// the routines stop their loops and ProcessDt discards codes until the completion code.
        /// </summary>
        private Int1.Int1Status_Type i1_status;
        /// <summary>
        /// Zone that zone-parameter reads, writes and resets act on. A ZONE element selects it, and
        /// it goes back to the display zone after ProcessZPValue and after a download-transfer end.
        /// </summary>
        private DeviceDefs.ZoneType_Type i1_current_zone;

        /// <summary>
        /// Pending cursor, and possibly clear-screen, bytes built when display parameters change.
        /// They are written at once if a client message is open; otherwise InitializeClientMessage
        /// writes them at the start of the next message.
        /// </summary>
        private byte[] i1_stuff_array;
        /// <summary>
        /// Low four bits of the last new-line code seen in page or scroll mode, exposed read-only
        /// as ExplictSpacing.
        /// </summary>
        private byte i1_explicit_spacing;
        /// <summary>
        /// Set when a new-line code has already scrolled the line, so the next ERI-and-EOL or
        /// FakeClientMessage skips its own ScrollLine once and clears the flag.
        /// </summary>
        private bool i1_had_explicit_spacing;
        private bool did_move_to_col_0;
        /// <summary>
        /// Mode flags set by ProcessCTL_CMD from the OFF, RESET and ON codes. Readp makes the
        /// following parameters produce reply entries, wrtp overwrites them with supplied bytes,
        /// and reset restores defaults.
        /// </summary>
        private bool doing_readp;
        private bool doing_reset;
        private bool doing_wrtp;
        /// <summary>
        /// Record which addressing element ProcessDI_DID_ZONE last consumed. ProcessCTL_CMD also
        /// sets in_zone when a zone-parameter code follows a command directly, and then uses it to
        /// choose between zone and device parameter handling.
        /// </summary>
        private bool in_zone;
        private bool in_di;
        private bool in_did;
        /// <summary>
        /// Message-bracketing flags. While was_emi_done is true, no display message is open and the
        /// next DISPLAY code starts a new client message; EMI/EGI handling sets it again when the
        /// message is queued.
        /// </summary>
        private bool was_eri_done;
        private bool was_emi_done;
        private bool was_egi_done;
        /// <summary>
        /// Set true by the constructor; while it stays true, a DISPLAY code does not run
        /// ProcessDisplay before its addressing loop.
        /// </summary>
        private bool was_decode_completed;
        /// <summary>
        /// True only while a download-transfer start is processed. It sends TEXT8 lengths to
        /// ProcessDCHic instead of the display and suppresses the insert-row positioning in
        /// ProcessDisplay.
        /// </summary>
        private bool had_dc_hic;
        /// <summary>
        /// True between InitializeClientMessage and CompleteAndQueueClientOutput; ProcessZPValue
        /// checks it to decide whether to write the pending cursor bytes now or keep them for the
        /// next message.
        /// </summary>
        private bool i1_has_message_inprogress;
        /// <summary>
        /// Only reported in the trace line of CompleteAndQueueClientOutput.
        /// </summary>
        private bool i1_hold_output_queue;

        // Output control variables
        public bool do_append_print_transparent;

        /// <summary>
        /// When set, the next CompleteAndQueueClientOutput queues a message even if the queue is
        /// empty and marks it with function_key 1, then clears this flag.
        /// </summary>
        public bool i1_doing_unsolicited_output;
        /// <summary>
        /// Set by ERIEOS and cleared by ERI-and-EOL and by FakeClientMessage. While it is set,
        /// ProcessDisplay does not move the cursor back to the zone's insert row, so text continues
        /// on the same line.
        /// </summary>
        public bool had_text_since_eri;

        //-------------
        //--- Constructor
        public Int1Parser(IInt1Station the_station, IPAUser the_calling_user, QSBDeque the_deque)
            : base(the_calling_user, the_deque, true)
        {
            // The constructor leaves the display zone current and both message flags true, so the
            // first DISPLAY code opens a new client message.
            i1_hold_output_queue = false;
            i1_station = the_station;
            CurrentZone = DeviceDefs.ZoneType_Type.ZT_DISPLAY;
            was_decode_completed = true;
            was_eri_done = true;
            was_emi_done = true;
            had_text_since_eri = false;
            had_dc_hic = false;
            LogTrace.Trace(this, "Constructed with IInt1Station/IPAUser/QSBDeque: {0}/{1}/{2}", 
                the_station, the_calling_user, the_deque);
        }

        // added following two private functions that interface with the
        // int1station methods of the same name
        private byte GetZPValue(DeviceDefs.ZoneType_Type zone, DeviceDefs.DZP_Type param)
        {
            // The enum parameter is cast to its byte index because the station indexes zone
            // parameters by number.
            return i1_station.GetZPValue(zone, (byte) param);
        }

        private void SetZPValue(DeviceDefs.ZoneType_Type zone, byte param, byte the_value)
        {
            i1_station.SetZPValue(zone, param, the_value);
        }

        /// <summary>
        /// Consumes one message's codes up to and including the completion code, dispatching on
        /// each peeked code; each handler consumes its own code. A host reply is sent at the end
        /// only if something set Station.HasResponse during the pass. An FA$SEC element ends the
        /// pass early, and in that case no reply is sent.
        /// </summary>
        public override QSBDeque ProcessDt()
        {
            LogTrace.Verbose(this, "Int1Parser Entered - ");
            base.ProcessDt();
            // Cleared before each pass so a reply left over from a previous message is not sent
            // again.
            Station.HasResponse = false;
            Int1Status = Int1.Int1Status_Type.I1S_Ok;
            byte hic;
            // The peek skips pad bytes but does not consume the code, so each case below must
            // consume at least one byte or pass control to a routine that does.
            while ((hic = GetHICLookAHead(0)) != U1Codes.HIC_CMPLT)
            {
                LogTrace.Trace(this, "Processing HIC/Left: {0}/{1}", hic, deque.QueueBytesToProcess);
                // After an error the commands leave their codes unread, so the rest of the message is skipped.
                if (Int1Status != Int1.Int1Status_Type.I1S_Ok)
                {
                    // Exactly one code is consumed per iteration, so the loop still reaches the
                    // completion code.
                    GetHIC();
                    continue;
                }
                switch (hic)
                {
                    // OFF, ON and RESET all start a control command; ProcessCTL_CMD consumes the
                    // code itself and sets the read, write or reset mode from it.
                    case U1Codes.HIC_OFF:
                        ProcessCTL_CMD();
                        break;
                    case U1Codes.HIC_ON:
                        ProcessCTL_CMD();
                        break;
                    case U1Codes.HIC_RESET:
                        ProcessCTL_CMD();
                        break;
                    case U1Codes.HIC_DL_XFER_END:
                        // End of a download transfer. Any changed zone or device parameters are
                        // traced once, their change flags are cleared, and the display zone
                        // becomes current again.
                        GetHIC();

                        if (Station.ZoneParametersChanged)
                        {
                            Station.ZoneParametersChanged = false;
                            // Casts each index to a zone type, so this covers one trace entry per
                            // entry of zone_definitions.
                            for (int i = 0; i < DeviceDefs.zone_definitions.Length; i++)
                            {
                                LogTrace.Trace(Station, "Zone: {0}\r\n      {1}", i, Station.FormatZoneParameters((DeviceDefs.ZoneType_Type) i));
                            }
                        }

                        if (ConvDevice.DeviceParametersChanged)
                        {
                            ConvDevice.DeviceParametersChanged = false;
                            LogTrace.Trace(ConvDevice, "Device Parameters\r\n      {0}", ConvDevice.FormatDPParameters());
                        }

                        CurrentZone = DeviceDefs.ZoneType_Type.ZT_DISPLAY;
                        break;
                    case U1Codes.HIC_DISPLAY:
                        // If the previous message was closed by EMI or EGI, a fresh client message
                        // is opened; otherwise the text is appended to the message still open.
                        GetHIC();
                        if (was_emi_done)
                        {
                            was_eri_done = false;
                            was_emi_done = false;
                            was_egi_done = false;
                            InitializeClientMessage();
                        }

                        if (!was_decode_completed)
                            ProcessDisplay();

                        // Repeats until the data-transfer separator. Each pass takes an optional
                        // DI, DID or ZONE element, or skips code 194 together with the number of
                        // bytes given by its length byte, and then runs ProcessDisplay for the
                        // text that follows.
                        while (GetHICLookAHead(0) != U1Codes.HIC_DATA_XFER)
                        {
                            if (AllowDI_DID_ZONE)
                            {
                                ProcessDI_DID_ZONE();
                            }
                            else if (GetHICLookAHead(0) == 194)
                            {
                                GetHIC();
                                byte inscrutable = Get8(); // the purpose for this is undocumented and unknown
                                Skip(inscrutable); // do as the KDT does till we understand it
                            }
                            ProcessDisplay();
                        }

                        break;
                    case U1Codes.HIC_SECR:
                        // Secure input always starts a new client message and marks the station as
                        // processing secure input.
                        GetHIC();
                        byte the_len = Get8(); // Not used as far as we can tell - Same in KDT
                        was_eri_done = false;
                        was_emi_done = false;
                        was_egi_done = false;
                        InitializeClientMessage();
                        ProcessingSecureInput = true;
                        // Starts a field at the cursor with the FCC_voff attribute; row and column
                        // are sent offset by 32.
                        PutByteToClient(UTSCodes.UTS_fcc[0]);
                        PutByteToClient((byte)(CurrentRow + 32));
                        PutByteToClient((byte)(CurrentCol + 32));
                        PutBytesToClient(UTSCodes.UTS_FCC_voff);
                        // Example: width 80, row 2, column 10 and a field length of 25 give
                        // position 195, so the field ends at row 2, column 35. If the end falls
                        // below ZoneBottom, it is clamped to the first column of ZoneBottom.
                        int pos = (CurrentRow*ConvDevice.Width) + CurrentCol + Get8();
                        byte new_row = (byte)(pos / ConvDevice.Width);
                        byte new_col = (byte)(pos % ConvDevice.Width);
                        if (new_row > ZoneBottom)
                        {
                            // KDTOS: evdevan_pdt.c:3301 - new_row is ZoneBottom and new_col = 0
                            new_row = ZoneBottom;
                            new_col = 0;
                        }
                        // A second field control at the end position restores the normal
                        // attribute, and the cursor is put back at the field start.
                        PutByteToClient(UTSCodes.UTS_fcc[0]);
                        PutByteToClient((byte)(new_row + 32));
                        PutByteToClient((byte)(new_col + 32));
                        PutBytesToClient(UTSCodes.UTS_FCC_normal);
                        PutPositionToClient(CurrentRow, CurrentCol);
                        // The secure field is a complete message, so both flags are set and the
                        // message is queued at once without expediting.
                        was_eri_done = true;
                        was_emi_done = true;
                        CompleteAndQueueClientOutput("the output queued for HIC_SECR", false);
                        break;
                    case U1Codes.HIC_DL_XFER_START:
                    // Download start, assign and unassign all go through ProcessDEV_MGMT_CMD,
                    // which consumes the code itself.
                    case U1Codes.HIC_DEV_ASSIGN:
                    case U1Codes.HIC_DEV_UNASSIGN:
                        ProcessDEV_MGMT_CMD();
                        break;
                    case U1Codes.HIC_DP:
                        ProcessDP();
                        break;
                    // The FA$SEC element is handed to the station whole; ProcessDt returns here
                    // without reading the completion code or sending a reply.
                    case U1Codes.HIC_FA_SEC:
                        ProcessFASec();
                        LogTrace.Trace(this, "Exited - Left/RML: {0}/{1}", deque.QueueBytesToProcess, remaining_message_length);
                        return null;
                    case U1Codes.HIC_DATA_XFER:
                        // The data-transfer code only separates groups of elements at this level,
                        // so it is consumed and dropped.
                        GetHIC();
                        break;
                    default:
                        // Codes that match the zone-parameter mask are handled as zone-parameter
                        // values; any other unknown code is consumed and marks the message as a
                        // syntax error.
                        if ((hic & U1Codes.UTSHIC_ZP_MSK) == U1Codes.UTSHIC_ZP)
                        {
                            ProcessZPValue();
                        }
                        else
                        {
                            GetHIC();
                            Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        }
                        break;
                }
            }

            // The completion code is consumed here so the deque is positioned past this message.
            GetHIC(); /* this will get the HIC_CMPLT */

            // The reply is closed with a data-transfer code and the completion code before the
            // station sends it.
            if (Station.HasResponse)
            {
                PutHost8(U1Codes.HIC_DATA_XFER);
                PutHost8(U1Codes.HIC_CMPLT);
                Station.SendToHost();
            }

            LogTrace.Trace(this, "Exited - Left/RML: {0}/{1}", deque.QueueBytesToProcess, remaining_message_length);
            return null;
        }

        /// <summary>
        /// Appends one reply entry for a read-parameter request. For a device it emits the DP code,
        /// a length counting the parameter number plus the value bytes, the number and the value; a
        /// two-byte value gives DP, 3, n, v0, v1. With no device, the current zone's parameter is
        /// sent and its length is added into the ZP code itself.
        /// </summary>
        private void CreateResP(DeviceBase dev, byte zp_dp_param)
        {
            if (dev != null)
            {
                byte[] val;
                try
                {
                    val = dev.GetDPParam(zp_dp_param);
                }
                catch (IndexOutOfRangeException e)
                {
                    LogTrace.Debug(String.Format("Invalid device parameter index ({0}) in ReadP",zp_dp_param),e );
                    return;
                }
                PutHost8(U1Codes.HIC_DP);
                PutHost8((byte) (val.Length + 1));
                PutHost8(zp_dp_param);
                for (int i = 0; i < val.Length; i++)
                {
                    PutHost8(val[i]);
                }
            }
            else
            {
                byte[] zp = GetZPBytes(CurrentZone, zp_dp_param);
                PutHost8((byte) (U1Codes.UTSHIC_ZP + zp.Length + 1));
                PutHost8(zp_dp_param);
                for (int i = 0; i < zp.Length; i++)
                {
                    PutHost8(zp[i]);
                }
            }
        }

        private void CreateResponse()
        {
            i1_station.CreateResponse();
        }

        /// <summary>
        /// Builds and queues a client message that no host text requested. With text, it emits a
        /// record separator and the text through PutDisplayString, and in scroll or page mode it
        /// ends the line with a scroll, unless a new-line code already scrolled, followed by
        /// another separator. With null, it emits only the unlock sequence. It opens and closes the
        /// message itself, so the monitor is taken and released in this call.
        /// </summary>
        public void FakeClientMessage(String the_string, bool set_hold_output)
        {
            InitializeClientMessage();
            if (the_string != null)
            {
                PutDisplayByte(UTSCodes.UTS_rs);
                PutDisplayString(the_string);
                if (PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_scroll ||
                    PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_page)
                {
                    if (HadExplictSpacing)
                    {
                        HadExplictSpacing = false;
                    }
                    else
                    {
                        CurrentDevice.ScrollLine(false, false, true, set_hold_output);
                    }
                    PutDisplayByte(UTSCodes.UTS_rs);
                }
            }
            else
            {
                PutBytesToClient(UTSClientMessage.UTS_Unlock);
            }

            had_text_since_eri = false;
            was_eri_done = true;
            // set_hold_output is passed both as expedite and as hold, so a held message is also
            // expedited.
            CompleteAndQueueClientOutput("the output queued by FakeClientMessage", set_hold_output, set_hold_output);
        }

        /// <summary>
        /// Handles a control command and its parameters until the data-transfer separator or an
        /// error. Each command code resets the three mode flags and sets one of them, then the
        /// optional addressing element decides between zone and device parameters. Write and reset
        /// take supplied values, and read produces reply entries.
        /// </summary>
        private void ProcessCTL_CMD()
        {
            byte hic;
            while ((hic = GetHICLookAHead(0)) != U1Codes.HIC_DATA_XFER && Int1Status == Int1.Int1Status_Type.I1S_OK)
            {
                LogTrace.Trace(this, "Processing HIC/Left/RML: {0}/{1}/{2}", hic, deque.QueueBytesToProcess,
                                   remaining_message_length);
                // Zone-parameter codes seen before any command in this loop are processed with
                // whatever mode flags are already set.
                if ((hic & U1Codes.UTSHIC_ZP_MSK) == U1Codes.UTSHIC_ZP)
                {
                    ProcessZP();
                }
                else
                {
                    doing_readp = false;
                    doing_reset = false;
                    doing_wrtp = false;
                    switch (GetHIC())
                    {
                        case U1Codes.HIC_OFF:
                            doing_readp = true;
                            // A read starts the station's reply and writes 128 as its first byte,
                            // before the parameter entries that ProcessZP or ProcessDP append.
                            CreateResponse();
                            PutHost8(128);
                            break;
                        case U1Codes.HIC_ON:
                            doing_wrtp = true;
                            break;
                        case U1Codes.HIC_RESET:
                            doing_reset = true;
                            break;
                    }

                    if (AllowDI_DID_ZONE)
                    {
                        ProcessDI_DID_ZONE();
                    }
                    else if ((GetHICLookAHead(0) & U1Codes.UTSHIC_ZP_MSK) == U1Codes.UTSHIC_ZP)
                    {
                        in_zone = true;
                    }

                    if (doing_wrtp || doing_reset)
                    {
                        if (in_zone)
                        {
                            ProcessZPValue();
                        }
                        else
                        {
                            ProcessDPValue();
                        }
                    }
                    else
                    {
                        if (in_zone)
                        {
                            ProcessZP();
                        }
                        else
                        {
                            ProcessDP();
                        }
                    }
                }
            }

            LogTrace.Trace(this, "Exiting - Left/RML: {0}/{1}", deque.QueueBytesToProcess,
                               remaining_message_length);
        }

        private void ProcessDATA_XFER_CMD()
        {
        }

        /// <summary>
        /// Called for TEXT8 during a download. It reads a count byte, and only when the count is 4
        /// it reads one more byte and queues an unlock message through FakeClientMessage.
        /// </summary>
        private void ProcessDCHic(int text_len)
        {
            byte count = Get8();
            if (count == 4)
            {
                byte mapping_on = Get8();
                FakeClientMessage(null, false);
            }
        }

        /// <summary>
        /// Handles assign, unassign and download start codes until the data-transfer separator,
        /// consuming one code per pass. Each needs an addressing element; without one, Int1Status
        /// becomes a syntax error. An unknown code here also sets a syntax error.
        /// </summary>
        private void ProcessDEV_MGMT_CMD()
        {
            while (GetHICLookAHead(0) != U1Codes.HIC_DATA_XFER)
            {
                byte hic = GetHIC();
                switch (hic)
                {
                    case U1Codes.HIC_DEV_ASSIGN:
                        if (AllowDI_DID_ZONE)
                        {
                            ProcessDI_DID_ZONE();
                            ProcessDP();
                        }
                        else
                        {
                            Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        }

                        if (Int1Status == Int1.Int1Status_Type.I1S_OK)
                        {
                            // An assign starts a host reply. A device already assigned gets an
                            // in-use auxiliary status sent to the host, a free device is marked
                            // assigned and echoed back as code 134, DI, length 2, category and
                            // index, and an unknown device gets a not-ready status.
                            CreateResponse();
                            if (CurrentDevice != null)
                            {
                                if (CurrentDevice.db_is_assigned)
                                {
                                    Station.Assembler.ProcessAuxStatus(DeviceDefs.AuxStatus_Type.IC_UTS_DVC_INUSE, false);
                                    Station.Assembler.AssemblerOwner.SendToHost();
                                }
                                else
                                {
                                    CurrentDevice.db_is_assigned = true;
                                    AsignedDevice = CurrentDevice;
                                    PutHIC(134);
                                    PutHIC(U1Codes.HIC_DI);
                                    PutHost8(2); /* two bytes */
                                    PutHost8(CurrentDevice.DeviceCategory);
                                    PutHost8(CurrentDevice.DeviceIndex);
                                }
                            }
                            else
                            {
                                Station.Assembler.ProcessAuxStatus(DeviceDefs.AuxStatus_Type.IC_UTS_DVC_NOTREADY, true);
                                Station.Assembler.AssemblerOwner.SendToHost();
                            }
                        }
                        break;
                    case U1Codes.HIC_DEV_UNASSIGN:
                        if (AllowDI_DID_ZONE)
                        {
                            ProcessDI_DID_ZONE();
                        }
                        else
                        {
                            Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        }
                        // Unassign clears the station's assigned device and returns output to the
                        // conversational device.
                        AsignedDevice.db_is_assigned = false;
                        AsignedDevice = null;
                        CurrentDevice = ConvDevice;
                        // KDTOS emits the deselect AFTER the unassign, so we generate it and that will force what I hope is the 
                        // same output order
                        LogTrace.Trace(this, "Forcing de-select");
                        FakeClientMessage(null, false);
                        break;
                    case U1Codes.HIC_DL_XFER_START:
                        // had_dc_hic is true only around this ProcessDisplay call, so TEXT8 inside
                        // a download goes to ProcessDCHic and the insert-row positioning is
                        // skipped.
                        had_dc_hic = true;
                        if (AllowDI_DID_ZONE)
                        {
                            ProcessDI_DID_ZONE();
                        }
                        else
                        {
                            Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        }
                        if (Int1Status == Int1.Int1Status_Type.I1S_OK)
                        {
                            ProcessDisplay();
                        }
                        had_dc_hic = false;
                        break;
                    default:
                        Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        break;
                }
            }
        }

        /// <summary>
        /// Translates display-level codes into client bytes and cursor updates until it peeks at a
        /// code it does not handle, which it leaves unread for the caller. Rows and columns wrap
        /// with the current device's size, read once at entry.
        /// </summary>
        private void ProcessDisplay()
        {
            short text_len;
            int col;
            int row;
            byte device_length = 0;
            byte device_width = 0;
            byte esc_char;
            bool cont = true;

            CurrentDevice.GetDeviceSize(out device_length, out device_width);

            // The cursor moves to the zone's insert row only at the start of a line. It does not
            // move when text was already written since the last ERI, when the presentation-mode
            // byte is 0, 1 or above 7, or during a download.
            if (!(had_text_since_eri || (byte) PresentationMode <= 1 || (byte) PresentationMode > 7 ||
                  had_dc_hic))
                MovePositionToInsertToClient();

            while (cont)
            {
                byte hic = GetHICLookAHead(0);
                LogTrace.Trace(this, "Processing HIC/Left/RML: {0}/{1}/{2}", hic, deque.QueueBytesToProcess,
                                           remaining_message_length);
                switch (hic)
                {
                    // TEXT16 carries a 16-bit length; the device consumes that many text bytes
                    // through PutDisplayText.
                    case U1Codes.HIC_TEXT16:
                        GetHIC();
                        text_len = Get16();
                        PutDisplayText(ref text_len);
                        break;
                    case U1Codes.HIC_TEXT8:
                        GetHIC();
                        text_len = Get8();
                        if (had_dc_hic)
                        {
                            ProcessDCHic(text_len);
                        }
                        else
                        {
                            PutDisplayText(ref text_len);
                        }
                        break;
                    // ERIEOS emits a record separator and marks the line as started. In ddm or
                    // scroll mode it also arranges for the print-transparent string to be added
                    // when the message ends.
                    case U1Codes.HIC_ERIEOS:
                        GetHIC();
                        had_text_since_eri = true;
                        PutDisplayByte(UTSCodes.UTS_rs);
                        if (PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_ddm ||
                            PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_scroll)
                        {
                            do_append_print_transparent = true;
                        }
                        break;
                    case U1Codes.HIC_ERIANDEOL:
                        // The line is scrolled unless a new-line code already did it; either way
                        // the spacing flag is cleared and the next text starts a new line.
                        GetHIC();
                        if (!HadExplictSpacing)
                        {
                            CurrentDevice.ScrollLine(false, false, false, false);
                        }
                        HadExplictSpacing = false;
                        had_text_since_eri = false;
                        was_eri_done = true;
                        break;
                    case U1Codes.HIC_EMIANDEOM:
                    case U1Codes.HIC_EGIANDEOM:
                        // EMI or EGI closes the open message only once; a repeated end code finds
                        // was_emi_done set and queues nothing. Before queueing, the aux-transfer
                        // string is added if ERIEOS asked for it, with a flag for scroll mode.
                        GetHIC();
                        if (!was_emi_done)
                        {
                            was_emi_done = true;
                            if (do_append_print_transparent)
                            {
                                CurrentDevice.PutAuxXferString(PresentationMode ==
                                                               DeviceDefs.DZP_PM_Type.DZP_PM_scroll);
                                do_append_print_transparent = false;
                            }
                            CompleteAndQueueClientOutput("the term message queued", false);
                        }
                        if (hic == U1Codes.HIC_EGIANDEOM)
                        {
                            was_egi_done = true;
                        }
                        break;
                    case U1Codes.HIC_ERSANDEOL:
                        GetHIC();
                        PutBytesToClient(UTSCodes.UTS_ers_eol);
                        break;
                    case U1Codes.HIC_SCANUP:
                        // Scan up sends a carriage return and the scan-up sequence and puts the
                        // cursor in column 0.
                        GetHIC();
                        PutByteToClient(UTSCodes.UTS_cr);
                        PutBytesToClient(UTSCodes.UTS_scan_up);
                        CurrentCol = 0;
                        MovedToColumn0 = true;
                        break;
                    case U1Codes.HIC_SCANDOWN:
                        // Scan down moves one row and wraps to row 0 at the device length; with 24
                        // rows, row 23 becomes row 0.
                        Get8();
                        PutBytesToClient(UTSCodes.UTS_scan_down);
                        row = CurrentRow;
                        if (++row >= device_length)
                        {
                            CurrentRow = 0;
                        }
                        else
                        {
                            CurrentRow = (byte)row;
                        }
                        break;
                    case U1Codes.HIC_SCANLEFT:
                        // Scan left moves back one column. From column 0 it goes to the last
                        // column of the previous row, and from row 0 to the last row; on an 80x24
                        // device, (0,0) becomes row 23, column 79.
                        Get8();
                        PutBytesToClient(UTSCodes.UTS_scan_left);
                        col = CurrentCol;
                        if (col-- == 0)
                        {
                            MovedToColumn0 = true;
                            CurrentCol = (byte)(device_width - 1);
                            row = CurrentRow;
                            if (row-- == 0)
                            {
                                CurrentRow = (byte)(device_length - 1);
                            }
                            else
                            {
                                CurrentRow = (byte)row;
                            }
                        }
                        else
                        {
                            CurrentCol = (byte)col;
                        }
                        break;
                    case U1Codes.HIC_NPAGEDATA:
                    case U1Codes.HIC_FPAGEDATA:
                        // The new-page and form-page codes take one byte; NewPage is told which of
                        // the two it was.
                        Get8();
                        CurrentDevice.NewPage(hic == U1Codes.HIC_NPAGEDATA);
                        break;
                    case U1Codes.HIC_SCANRIGHT:
                        // Scan right is sent to the client as a carriage return and moves to
                        // column 0 of the next row, wrapping to row 0 at the device length.
                        Get8();
                        PutByteToClient(UTSCodes.UTS_cr);
                        row = CurrentRow;
                        if (++row >= device_length)
                        {
                            CurrentRow = 0;
                        }
                        else
                        {
                            CurrentRow = (byte)row;
                        }
                        CurrentCol = 0;
                        MovedToColumn0 = true;
                        break;
                    case U1Codes.HIC_NOP:
                        Get8();
                        break;
                    case U1Codes.HIC_POS:
                        // The code byte and the byte after it are dropped, then row and column
                        // offsets are added to the cursor. A sum above the device size wraps by
                        // subtracting the size: row 20 plus 10 on 24 rows gives 6. The client gets
                        // the 0-based position, here row 5.
                        Get8();
                        Get8();
                        row = Get8() + CurrentRow;
                        if (row > device_length)
                        {
                            row -= device_length;
                        }
                        col = Get8() + CurrentCol;
                        if (col > device_width)
                        {
                            col -= device_width;
                        }
                        CurrentRow = (byte)row;
                        CurrentCol = (byte)col;
                        PutPositionToClient((byte)(CurrentRow - 1), (byte)(CurrentCol - 1));
                        break;
                    case U1Codes.HIC_XYI:
                    case U1Codes.HIC_CLEARDISP:
                    case U1Codes.HIC_CLEAROWN:
                        // XYI and the two clear codes give an absolute 1-based row and column,
                        // which are clamped to 1..size. With 24 rows, a row byte of 0 becomes row
                        // 1 and 30 becomes row 24, which reach the client as 0 and 23.
                        Get8();
                        Get8();
                        // Yes, we need a watchful waldo here - if you look in evdevan_pdt.c:AddScreenXYI you can see
                        // that at no time is the row/column checked for in range. Which bring up the next issue,
                        // does it really happen?
                        row = Get8();
                        if (row > device_length)
                        {
                            row = device_length;
                        }
                        else if (row < 1)
                        {
                            row = 1;
                        }

                        col = Get8();
                        if (col > device_width)
                        {
                            col = device_width;
                        }
                        else if (col < 1)
                        {
                            col = 1;
                        }

                        CurrentRow = (byte)row;
                        CurrentCol = (byte)col;
                        PutPositionToClient((byte)(CurrentRow - 1), (byte)(CurrentCol - 1));
                        // After positioning, clear-own erases the display and clear-display erases
                        // variable data.
                        if (hic == U1Codes.HIC_CLEAROWN)
                        {
                            PutBytesToClient(UTSClientMessage.UTS_Ers_Dsp);
                        }
                        if (hic == U1Codes.HIC_CLEARDISP)
                        {
                            PutBytesToClient(UTSCodes.UTS_ers_var);
                        }
                        break;
                    case U1Codes.HIC_PADORXOFF:
                        // One byte is consumed for pad or XOFF.
                        Get8();
                        break;
                    case U1Codes.HIC_XOFF:
                    case U1Codes.HIC_XON:
                    case U1Codes.HIC_FILLSTDIN:
                        break;
                    default:
                        // A new-line code carries a count in its low four bits. In page or scroll
                        // mode the count is stored as explicit spacing and one scroll is done;
                        // otherwise one carriage return is sent per count, advancing the row with
                        // wrap, so a count of 3 from row 22 of 24 ends at row 1, column 0.
                        if ((hic & U1Codes.UTSHIC_NL_MSK) == U1Codes.UTSHIC_NL)
                        {
                            GetHIC();
                            if (PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_page || 
                                PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_scroll)
                            {
                                i1_explicit_spacing = (byte)(hic & EVDEVANMisc.ByteMaskOf(4));
                                HadExplictSpacing = true;
                                CurrentDevice.ScrollLine(false, false, false, false);
                            }
                            else
                            {
                                esc_char = (byte)(hic & EVDEVANMisc.ByteMaskOf(4));
                                for (int i = 0; i < esc_char; i++)
                                {
                                    PutByteToClient(UTSCodes.UTS_cr);
                                    row = CurrentRow;
                                    if (++row >= device_length)
                                    {
                                        CurrentRow = 0;
                                    }
                                    else
                                    {
                                        CurrentRow = (byte)row;
                                    }
                                }
                                CurrentCol = 0;
                                MovedToColumn0 = true;
                            }
                        }
                        else
                        {
                            cont = false;
                        }
                        break;
                }
            }

            LogTrace.Trace(this, "Exiting - Left/RML: {0}/{1}", deque.QueueBytesToProcess, 
                remaining_message_length);
        }

        /// <summary>
        /// Consumes at most one addressing element: DI selects the current device by category and
        /// number, DID selects it by device id, and ZONE selects the current zone. Each element is
        /// its code, a length byte that is not used, then the value. If none of the three is next,
        /// nothing is consumed and all three flags stay false.
        /// </summary>
        private void ProcessDI_DID_ZONE()
        {
            in_zone = false;
            in_di = false;
            in_did = false;

            byte the_len;
            byte hic = GetHICLookAHead(0);
            switch (hic)
            {
                case U1Codes.HIC_DI:
                    GetHIC();
                    the_len = Get8(); // consume length
                    in_di = true;
                    the_len = Get8(); // device category
                    CurrentDevice = DeviceFromDI(the_len, Get8());
                    break;
                case U1Codes.HIC_DID:
                    GetHIC();
                    the_len = Get8(); // consume length
                    in_did = true;
                    CurrentDevice = DeviceFromDID(Get8());
                    break;
                case U1Codes.HIC_ZONE:
                    GetHIC();
                    the_len = Get8(); // consume length
                    in_zone = true;
                    i1_current_zone = (DeviceDefs.ZoneType_Type) Get8();
                    break;
            }
            LogTrace.Trace(this, "Exiting - Zone/Deivce: {0}/{1}", i1_current_zone, CurrentDevice);
        }

        /// <summary>
        /// Handles each consecutive DP element as a length, a parameter number, then length minus
        /// one value bytes. In read mode a reply entry is built and the value bytes are not
        /// consumed here; otherwise the supplied bytes replace the parameter on the current device.
        /// </summary>
        private void ProcessDP()
        {
            while (GetHICLookAHead(0) == U1Codes.HIC_DP)
            {
                GetHIC();
                byte len = Get8();
                byte dp_num = Get8();
                if (doing_readp)
                {
                    CreateResP(CurrentDevice, dp_num);
                }
                else
                {
                    ProcessDPWrtP(len, dp_num, CurrentDevice);
                }
            }
        }

        /// <summary>
        /// Overwrites the current device parameter in place. Supplied bytes beyond its length are
        /// read and dropped, and bytes not supplied keep their old values. Example: a three-byte
        /// parameter with length 3 gets two bytes, replacing the first two and keeping the third.
        /// For an index the device rejects, the bytes are still consumed so the stream stays
        /// aligned.
        /// </summary>
        private void ProcessDPValue()
        {
            while (GetHICLookAHead(0) == U1Codes.HIC_DP)
            {
                GetHIC();
                byte[] dp_vals;
                byte dp_num;
                byte len = Get8();
                dp_num = Get8();
                try
                {
                    dp_vals = CurrentDevice.GetDPParam(dp_num);
                }
                catch (IndexOutOfRangeException e)
                {
                    LogTrace.Debug(String.Format("Invalid device parameter index ({0}) in WrtP", dp_num), e);
                    dp_vals = null;
                }
                byte i = 0;
                while (i < len - 1)
                {
                    byte the_byte = Get8();
                    if (dp_vals != null && i < dp_vals.Length)
                    {
                        dp_vals[i] = the_byte;
                    }
                    i++;
                }
                if (dp_vals != null)
                {
                    CurrentDevice.SetDPParam(dp_num, dp_vals);
                }
            }
        }

        private void ProcessDPWrtP(byte bytes_provided, byte dp_num, DeviceBase device)
        {
            // bytes_provided counts the parameter number too.
            byte[] dp_bytes = new byte[bytes_provided - 1];
            byte offset = 0;
            while (offset < bytes_provided - 1)
            {
                dp_bytes[offset++] = Get8();
            }
            if (device != null)
            {
                device.SetDPParam(dp_num, dp_bytes);
            }
            else
            {
                Station.SetZPBytes(CurrentZone, dp_num, dp_bytes);
            }
        }

        /// <summary>
        /// Hands an FA$SEC security element to the station. The version byte at offset 1 must be 1,
        /// and the ticket length is big-endian at offsets 3 and 4, so bytes 0x01 and 0x20 give 288.
        /// The ticket plus its five leading bytes are extracted in one piece, only if the assembler
        /// has sent a ticket, and remaining_message_length is reduced to match. Every other case
        /// throws ProtocolException.
        /// </summary>
        private void ProcessFASec()
        {
            const int sec_version_offset = 1;
            const int sec_type_offset = 2;
            const int sec_ticket_len_offset = 3;
            if (BytesToProcess >= 4)
            {
                if (Get8LookAHead(sec_version_offset) != 1 /* UTS_CURRENT_SECURE_VERSION */)
                {
                    throw new ProtocolException("FA$SEC version not equal to 1");
                }
                Get8LookAHead(sec_type_offset);
                short ticket_len = (short)(Get8LookAHead(sec_ticket_len_offset) * 256);
                ticket_len = (short)(Get8LookAHead(sec_ticket_len_offset + 1) + ticket_len);
                if (ticket_len > BytesToProcess)
                {
                    throw new ProtocolException("FA$SEC ticket is not completely in one buffer");
                }
                if (((DTPXAssembler) ParserOwner.Assembler).SentATicket)
                {
                    i1_station.ProcessSpecialProtocolElement(deque.ExtractBytes(ticket_len + 5));
                }
                else
                {
                    throw new ProtocolException(
                        "Unexpected FA$SEC received - Get fix to ASIS to not return extranous tickets");
                }
                remaining_message_length -= (short) (ticket_len + 5);
            }
            else
            {
                throw new ProtocolException("Malformed FA$SEC message received");
            }
        }

        /// <summary>
        /// Restores defaults in the current zone: parameter 0 resets every entry of that zone, and
        /// any other number resets only that entry. In the display zone, entries 3, 4 and 14 take
        /// the current device's width, length, and class and type instead of table defaults.
        /// </summary>
        private void ProcessZPReset(byte zp_num)
        {
            LogTrace.Trace(this, "Called with Zone Parameter {0}", zp_num);
            byte i;
            byte x;
            byte lim;
            if (zp_num == 0)
            {
                x = 0;
                lim = (byte) DeviceDefs.zone_definitions[(byte) CurrentZone].def_entries.Length;
            }
            else
            {
                x = zp_num;
                lim = (byte) (zp_num + 1);
            }
            for (i = x; i < lim; i++)
            {
                if (CurrentZone == DeviceDefs.ZoneType_Type.ZT_DISPLAY && i == 4)
                {
                    SetZPValue(CurrentZone, i, CurrentDevice.Length);
                }
                else if (CurrentZone == DeviceDefs.ZoneType_Type.ZT_DISPLAY & i == 3)
                {
                    SetZPValue(CurrentZone, i, CurrentDevice.Width);
                }
                else if (CurrentZone == DeviceDefs.ZoneType_Type.ZT_DISPLAY && i == 14)
                {
                    byte[] the_bytes = new byte[2];
                    the_bytes[0] = CurrentDevice.DeviceClass;
                    the_bytes[1] = CurrentDevice.DeviceType;
                    SetZPBytes(CurrentZone, i, the_bytes);
                }
                else if (GetZPLen(CurrentZone, i) == 1)
                {
                    // A one-byte default is set by value. Longer defaults are cloned so the
                    // station gets its own array and the shared default table in zone_definitions
                    // stays unchanged if that array is later modified.
                    SetZPValue(CurrentZone, i, DeviceDefs.zone_definitions[(byte) CurrentZone].def_entries[i].pde_default[0]);
                }
                else
                {
                    SetZPBytes(CurrentZone, i, (byte[]) DeviceDefs.zone_definitions[(byte) CurrentZone].def_entries[i].pde_default.Clone());
                }
            }
        }

        /// <summary>
        /// Overwrites the current zone's parameter with up to zp_len supplied bytes, keeping any
        /// bytes not supplied. When the zone or parameter number is outside zone_definitions, the
        /// bytes are still consumed and only a trace line is written.
        /// </summary>
        private void ProcessZPWrtP(int zp_len, byte zp_num)
        {
            int i;
            byte[] zp_val_bytes = null;
            if ((byte) CurrentZone < DeviceDefs.zone_definitions.Length &&
                zp_num < DeviceDefs.zone_definitions[(byte) CurrentZone].def_entries.Length)
            {
                zp_val_bytes = GetZPBytes(CurrentZone, zp_num);
            }
            for (i = 0; i < zp_len; i++)
            {
                byte the_byte = Get8();
                if (zp_val_bytes != null && i < zp_val_bytes.Length)
                {
                    zp_val_bytes[i] = the_byte;
                }
            }
            if (zp_val_bytes != null)
            {
                SetZPBytes(CurrentZone, zp_num, zp_val_bytes);
            }
            else
            {
                LogTrace.Trace(this, "Invalid zone parameter index ({0}) for zone {1} in WrtP", zp_num, CurrentZone);
            }
        }

        /// <summary>
        /// Consumes consecutive zone-parameter codes and their parameter numbers. In read mode each
        /// produces a reply entry whose length, the value bytes plus the number, is added into the
        /// ZP code itself.
        /// </summary>
        private void ProcessZP()
        {
            byte[] zp_value;
            byte hic;
            while (((hic = GetHICLookAHead(0)) & U1Codes.UTSHIC_ZP_MSK) == U1Codes.UTSHIC_ZP)
            {
                GetHIC();
                byte zp_num = Get8();
                zp_value = GetZPBytes(CurrentZone, zp_num);
                if (doing_readp)
                {
                    PutHost8((byte)(U1Codes.UTSHIC_ZP + zp_value.Length + 1));
                    PutHost8(zp_num);
                    byte loc = 0;
                    while (loc < zp_value.Length)
                    {
                        PutHost8(zp_value[loc++]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies zone-parameter elements until the data-transfer separator or an error. The low
        /// bits of each code give the element length including the parameter number. Write and
        /// reset change the value, and read produces a reply entry. In the display zone, changes to
        /// parameters 0, 4, or 6 when it switches to scroll or page, rebuild the pending cursor
        /// bytes. A DI, DID or DP code ends the loop, and any other code is a protocol error.
        /// </summary>
        private void ProcessZPValue()
        {
            byte hic;
            byte zp_len;
            byte zp_num;
            DeviceDefs.DZP_PM_Type old_pm = PresentationMode;
            DeviceDefs.DZP_PM_Type new_pm = PresentationMode;
            while (GetHICLookAHead(0) != U1Codes.HIC_DATA_XFER && Int1Status == Int1.Int1Status_Type.I1S_OK)
            {
                hic = GetHIC();
                if ((hic & U1Codes.UTSHIC_ZP_MSK) == U1Codes.UTSHIC_ZP)
                {
                    zp_len = (byte) (hic & U1Codes.UTSHIC_ZP_LEN_MSK);
                    zp_num = Get8();
                    // A write to parameter 0, or an element too short to hold a parameter number,
                    // is a syntax error and ends the loop.
                    if ((zp_num == 0 && doing_wrtp) || zp_len < 1)
                    {
                        Int1Status = Int1.Int1Status_Type.I1S_Syntax;
                        break;
                    }
                    if (doing_wrtp || doing_reset)
                    {
                        // The presentation mode is saved before parameters 4 and 6 change so a
                        // mode change can be detected afterwards; for other parameters old_pm
                        // keeps its value from entry.
                        if (zp_num == 6 || zp_num == 4)
                        {
                            old_pm = PresentationMode;
                        }
                        if (doing_wrtp)
                        {
                            ProcessZPWrtP(zp_len - 1, zp_num);
                        }
                        else if (doing_reset)
                        {
                            ProcessZPReset(zp_num);
                        }

                        if (CurrentZone == DeviceDefs.ZoneType_Type.ZT_DISPLAY)
                        {
                            switch (zp_num)
                            {
                                case 0:
                                    break;
                                case 4:
                                    break;
                                default:
                                    // Other display parameters, and parameter 6 when the new mode
                                    // is not scroll or page, continue the loop without building
                                    // cursor bytes.
                                    if (zp_num != 6)
                                        continue;
                                    new_pm = PresentationMode;
                                    if (new_pm != DeviceDefs.DZP_PM_Type.DZP_PM_scroll && new_pm != DeviceDefs.DZP_PM_Type.DZP_PM_page)
                                    {
                                        continue;
                                    }
                                    break;
                            }
                            int stuff_offset;
                            // A clear-screen prefix is added only when the mode changed from
                            // something other than ddm or ddm2 and the parameter is not 4; the
                            // cursor-position sequence always follows.
                            if (zp_num != 4 && new_pm != old_pm &&
                                old_pm != DeviceDefs.DZP_PM_Type.DZP_PM_ddm &&
                                old_pm != DeviceDefs.DZP_PM_Type.DZP_PM_ddm2)
                            {
                                stuff_offset = UTSClientMessage.UTS_ClearScreen.Length;
                                i1_stuff_array = new byte[stuff_offset + UTSClientMessage.UTS_CursorPos.Length];
                                Array.Copy(UTSClientMessage.UTS_ClearScreen, i1_stuff_array,
                                                 stuff_offset);
                            }
                            else
                            {
                                stuff_offset = 0;
                                i1_stuff_array = new byte[stuff_offset + UTSClientMessage.UTS_CursorPos.Length];
                            }
                            Array.Copy(UTSClientMessage.UTS_CursorPos, 0, i1_stuff_array, stuff_offset,
                                             UTSClientMessage.UTS_CursorPos.Length);
                            // The row byte at offset 2 of the cursor sequence points to the zone
                            // top when switching to page mode or when display parameter 5 is
                            // non-zero, and to the zone bottom otherwise. With the zone at
                            // location 1, the top gives 32.
                            if ((zp_num == 6 && new_pm == DeviceDefs.DZP_PM_Type.DZP_PM_page) ||
                                Station.GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 5) != 0)
                            {
                                i1_stuff_array[stuff_offset + 2] = (byte)(ZoneTop + 32);
                            }
                            else
                            {
                                i1_stuff_array[stuff_offset + 2] = (byte)(ZoneBottom + 32);
                            }
                            if (LogTrace.IsVerboseEnabled)
                            {
                                LogTrace.Verbose(this, "Stuff string created {0:DumpHex}", i1_stuff_array);
                            }
                            else
                            {
                                LogTrace.Trace(this, "Stuff string created with length {0}", i1_stuff_array.Length);
                            }
                            // With a message open, the bytes are written now; otherwise they stay
                            // pending and InitializeClientMessage writes them at the start of the
                            // next message.
                            if (i1_has_message_inprogress)
                            {
                                PutBytesToClient(i1_stuff_array);  // KDTOS: see code in evdevan_ipc_chk_stuffstring 
                                i1_stuff_array = null;
                            }
                        }
                    }
                    else
                    {
                        CreateResP(null, zp_num);
                    }
                }
                else if (hic == U1Codes.HIC_DI || hic == U1Codes.HIC_DID || hic == U1Codes.HIC_DP)
                {
                    break;
                }
                else
                {
                    Int1Status = Int1.Int1Status_Type.I1S_ProtoError;
                }
            }
            // The display zone becomes current again for whatever follows, even after a ZONE
            // element.
            CurrentZone = DeviceDefs.ZoneType_Type.ZT_DISPLAY;
        }

        /// <summary>
        /// Closes the message opened by InitializeClientMessage and releases the monitor it took,
        /// so the two calls must pair on one thread; Monitor.Exit throws if the calling thread does
        /// not hold the lock. A non-empty queue, or pending unsolicited output, becomes a
        /// UTSClientMessage carrying the expedite, EMI and EGI flags and is passed to ClientOutput.
        /// An empty queue is only logged and is left in place.
        /// </summary>
        public void CompleteAndQueueClientOutput(String debug_string, bool expedite_it, bool hold_output)
        {
            var why = String.Format("{0}/{1}/{2}", expedite_it, hold_output, i1_hold_output_queue);
            LogTrace.Trace(this,"Entered\r\n      Expedite/Hold/Previous/Why: {0}/{1}", why, debug_string);
            i1_has_message_inprogress = false;
            if (i1_client_queue.QueueByteCount > 0 || i1_doing_unsolicited_output)
            {
                i1_client_queue.EndFill();
                UTSClientMessage uts_c = new UTSClientMessage(i1_client_queue, expedite_it, was_emi_done,
                                                              was_egi_done);
                i1_client_queue = null;
                if (i1_doing_unsolicited_output)
                {
                    i1_doing_unsolicited_output = false;
                    uts_c.function_key = 1;
                }
                else
                {
                    uts_c.function_key = 0;
                }
                uts_c.HoldOutput = hold_output;
                // The device id is chosen in order: the assigned device, then the current device
                // if unchanged since the last message, then the deselect id when output returns to
                // the conversational device, and otherwise the current device. The device used is
                // recorded as the previous device.
                if (AsignedDevice != null)
                {
                    uts_c.did = AsignedDevice.DID;
                    PreviousDevice = AsignedDevice;
                }
                else if (PreviousDevice == CurrentDevice)
                {
                    uts_c.did = CurrentDevice.DID;
                }
                else if (CurrentDevice == i1_station.ConvDevice)
                {
                    uts_c.did = UTSCodes.UTS_deselect_did;
                    PreviousDevice = i1_station.ConvDevice;
                }
                else
                {
                    uts_c.did = CurrentDevice.DID;
                    PreviousDevice = CurrentDevice;
                }
                if (LogTrace.IsVerboseEnabled)
                {
                    LogTrace.Verbose(this, "Queueing {0:dump}", uts_c);
                }
                else
                {
                    LogTrace.Trace(this, "Queueing {0:info}", uts_c);
                }
                client_output(uts_c);
            }
            else
            {
                LogTrace.Verbose(this, "i1_client_queue {0} was empty", i1_client_queue);
            }
            Monitor.Exit(this);
        }

        public void CompleteAndQueueClientOutput(String debug_string, bool expedite_it)
        {
            CompleteAndQueueClientOutput(debug_string, expedite_it, false);
        }

        // Client Message Support routines
        public void InitializeClientMessage()
        {
            // Takes this object's monitor, which is held until CompleteAndQueueClientOutput, so
            // one client message is built at a time. The lock is re-entrant, and every Enter needs
            // its own Exit.
            Monitor.Enter(this);
            LogTrace.Trace(this, "Entered BytesToStuff: {0}", i1_stuff_array != null);
            i1_client_queue = new QSBDeque(512);
            i1_has_message_inprogress = true;
            // Pending cursor bytes from a display-parameter change go first, ahead of any text.
            if (i1_stuff_array != null)
            {
                PutBytesToClient(i1_stuff_array);
                i1_stuff_array = null;
            }
        }

        /// <summary>
        /// Moves the cursor to the zone's insert row and sends ESC, 11, row, 32, 15. The row byte
        /// is the insert row plus 32, less one when scrolling down. With the zone at location 1,
        /// length 24 and no scroll-down, the insert row is the bottom row 23, giving 55.
        /// </summary>
        public void MovePositionToInsertToClient()
        {
            byte[] n = {
                UTSCodes.UTS_esc, 11, 32, 32, 15
            };
            CurrentRow = ZoneInsertRow;
            if (ZoneScrollDown)
            {
                n[2] = (byte) (CurrentRow - 1 + 32);
            }
            else
            {
                n[2] = (byte) (CurrentRow + 32);
            }
            PutBytesToClient(n);
        }

        public void MoveTextToClient(short bytes_to_move)
        {
            LogTrace.Trace(this, "Moving {0} bytes from INT1 to client", bytes_to_move);
            // Runs of more than 30 bytes are copied in one block into the client queue; shorter
            // runs go byte by byte through the current device's PutByteToClient.
            if (bytes_to_move > 30)
            {
                PutBytesToClient(ExtractBytesWithoutLock(new byte[bytes_to_move], 0, bytes_to_move));
            }
            else
            {
                for (short i = 0; i < bytes_to_move; i++)
                {
                    CurrentDevice.PutByteToClient(Get8());
                }
            }
        }

        /// <summary>
        /// Forwards an EM sequence. The first byte after EM decides how many more bytes follow: 3
        /// below 35, 4 from 35 to 47, and 1 from 48 up. Example: first byte 40 with text_len 6
        /// leaves 5 after the first byte, copies 4 more and ends with 1. Copying stops early when
        /// text_len runs out.
        /// </summary>
        public void ProcessEm(ref short text_len)
        {
            int l;

            PutByteToClient(UTSCodes.UTS_em);
            byte em1 = Get8();
            text_len--;
            LogTrace.Trace(this, "Processing/Length: {0}/{1}", em1, text_len);
            if (em1 < 48)
            {
                if (em1 < 35)
                {
                    l = 3;
                }
                else
                {
                    l = 4;
                }
            }
            else
            {
                l = 1;
            }
            PutByteToClient(em1);
            while (l-- > 0)
            {
                if (text_len-- > 0)
                {
                    PutByteToClient(Get8());
                }
                else
                {
                    break;
                }
            }
            LogTrace.Trace(this, "Exiting Length: {0}", text_len);
        }

        /// <summary>
        /// Forwards ESC and the byte after it, counting that byte against text_len. Bytes in
        /// UTS_escseq_tbl and the values 18 and 20 need nothing more. Code 11 carries a position,
        /// 101 through 105 move the tracked cursor with wrap against the conversational device's
        /// size, and 111 copies text through the next ESC and one byte after it. Unknown codes
        /// outside 32..47 are only logged.
        /// </summary>
        public void ProcessEsc(ref short text_len)
        {
            const string UTS_escseq_tbl = "CDKLMabcdjkuwz";

            PutByteToClient(UTSCodes.UTS_esc);
            byte esc_char = Get8();
            text_len--;
            LogTrace.Trace(this, "Processing/Length: {0}/{1}", esc_char, text_len);
            PutByteToClient(esc_char);
            if (UTS_escseq_tbl.IndexOf((char) esc_char) < 0 && esc_char != 18 && esc_char != 20)
            {
                switch (esc_char)
                {
                    case 9:
                        break;
                    case 11:
                        // After the position, input bytes up to and including 15 are consumed and
                        // dropped, and a single 15 is sent. The client gets the same ESC, 11, row,
                        // column, 15 shape that MovePositionToInsertToClient builds.
                        ProcessXy(ref text_len);
                        while (text_len-- != 0)
                        {
                            if ((esc_char = Get8()) == 15)
                            {
                                break;
                            }
                        }
                        PutByteToClient(15);
                        break;
                    case 101:
                        CurrentRow = 0;
                        CurrentCol = 0;
                        break;
                    case 102:
                        if (CurrentRow == 0)
                        {
                            CurrentRow = ConvDevice.GetDeviceLength();
                        }
                        else
                        {
                            CurrentRow--;
                        }
                        break;
                    case 103:
                        if (CurrentCol == 0)
                        {
                            CurrentCol = ConvDevice.GetDeviceWidth();
                            if (CurrentRow == 0)
                            {
                                CurrentRow = ConvDevice.GetDeviceLength();
                            }
                            else
                            {
                                CurrentRow--;
                            }
                        }
                        else
                        {
                            CurrentCol--;
                        }
                        break;
                    case 104:
                        if (CurrentCol == ConvDevice.GetDeviceWidth())
                        {
                            CurrentCol = 0;
                            if (CurrentRow == ConvDevice.GetDeviceLength())
                            {
                                CurrentRow = 0;
                            }
                            else
                            {
                                CurrentRow++;
                            }
                        }
                        else
                        {
                            CurrentCol++;
                        }
                        break;
                    case 105:
                        if (CurrentRow == ConvDevice.GetDeviceLength())
                        {
                            CurrentRow = 0;
                        }
                        else
                        {
                            CurrentRow++;
                        }
                        break;
                    case 111:
                        // copy everything up to the next ESC and the character following it
                        while (text_len-- != 0 && (esc_char = Get8()) != UTSCodes.UTS_esc)
                        {
                            PutByteToClient(esc_char);
                        }
                        PutByteToClient(esc_char);
                        esc_char = Get8();
                        text_len--;
                        PutByteToClient(esc_char);
                        break;
                    default:
                        if ((esc_char < 32) || (esc_char > 47))
                        {
                            LogTrace.Trace(this, "Unhandled ESC sequence: {0}", esc_char);
                        }
                        break;
                }
            }
            LogTrace.Trace(this, "Exiting Length: {0}", text_len);
        }

        public void ProcessUs(ref short text_len)
        {
            // A unit-separator sequence is forwarded only when more than 6 bytes remain; it is a
            // position followed by an EM sequence. Otherwise nothing is consumed or sent.
            if (text_len > 6)
            {
                PutByteToClient(UTSCodes.UTS_us);
                ProcessXy(ref text_len);
                ProcessEm(ref text_len);
            }
        }


        /// <summary>
        /// Reads a row and then a column, sending both bytes on to the client. A byte below 117 is
        /// the value plus 32, so 40 gives 8. A byte of 117 or more starts a two-byte form, (first -
        /// 117) * 16 + (second - 112) + 81, so 118 and 115 give 100. text_len drops by 2 plus one
        /// for each two-byte coordinate.
        /// </summary>
        public void ProcessXy(ref short text_len)
        {
            int j;

            byte xy1 = Get8();
            if (xy1 >= 117) //Value between ascii decimal 117 and 127
            {
                text_len--;
                PutByteToClient(xy1);
                j = xy1 - 117;
                xy1 = Get8();
                CurrentRow = (byte) ((j*16) + (xy1 - 112) + 81);
            }
            else
            {
                CurrentRow = (byte)(xy1 - 32);
            }
            PutByteToClient(xy1);

            xy1 = Get8();
            if (xy1 >= 117) //Value between ascii decimal 117 and 127
            {
                text_len--;
                PutByteToClient(xy1);
                j = xy1 - 117;
                xy1 = Get8();
                CurrentCol = (byte)((j*16) + (xy1 - 112) + 81);
            }
            else
            {
                CurrentCol = (byte)(xy1 - 32);
            }
            PutByteToClient(xy1);

            text_len -= 2;
        }

        // The PutByteToClient, PutBytesToClient and PutDisplayText stuff
        public void PutByteToClient(byte the_byte)
        {
            // Writes into the open client message; these two writers are only valid between
            // InitializeClientMessage and CompleteAndQueueClientOutput.
            i1_client_queue.PutByte(the_byte);
        }

        public void PutBytesToClient(byte[] the_bytes)
        {
            i1_client_queue.PutBytes(the_bytes);
        }

        private void PutDisplayText(ref short text_len)
        {
            // The current device reads the text itself and updates text_len through the reference.
            CurrentDevice.PutDisplayText(ref text_len);
        }

        public void PutPositionToClient(byte the_row, byte the_col)
        {
            // The template is cloned so the shared UTS_xy_full array is left unchanged. Bytes 2
            // and 3 become row and column plus 32, so row 5, column 0 gives 37 and 32.
            byte[] the_bytes = (byte[]) UTSCodes.UTS_xy_full.Clone();
            the_bytes[2] = (byte) (the_row + 32);
            the_bytes[3] = (byte) (the_col + 32);
            PutBytesToClient(the_bytes);
        }

        // This is the only place the screen handling sysmatics is done before the message goes to the client
        public void PutDisplayByte(byte the_byte)
        {
            // In scroll mode each byte advances the tracked column, and a line is scrolled when
            // the column before the increment is past the last column of the conversational
            // device. On an 80-column device, a byte written at column 80 causes a scroll. Spaces
            // are replaced by the device's substitute character.
            if (PresentationMode == DeviceDefs.DZP_PM_Type.DZP_PM_scroll)
            {
                byte col_idx_dtu;
                if ((col_idx_dtu = CurrentCol++) > ConvDevice.Width - 1)
                {
                    CurrentDevice.ScrollLine(false, false, false, false);
                }
            }
            PutByteToClient(the_byte == UTSCodes.UTS_sp ? CurrentDevice.SpaceSubChar() : the_byte);
        }

        public void PutDisplayString(string the_string)
        {
            int i = 0;
            // Each character is cast to a byte, which keeps only its low eight bits, and goes
            // through PutDisplayByte so scroll and space rules apply; PutStringToClient below
            // sends the same bytes raw.
            while (i < the_string.Length)
            {
                PutDisplayByte((byte) the_string[i++]);
            }
        }

        public void PutStringToClient(string the_string)
        {
            int i = 0;
            while (i < the_string.Length)
            {
                PutByteToClient((byte) the_string[i++]);
            }
        }

        // INT1 Emulation Routines
        private void PutHIC(byte the_hic)
        {
            // The element-building and lookup helpers from here down only forward to the station
            // or its assembler.
            i1_station.Assembler.PutHIC(the_hic);
        }

        public virtual void CreateMessage()
        {
            i1_station.Assembler.CreateMessage();
        }

        public virtual DeviceBase DeviceFromDI(byte the_dev_cat, byte the_dev_num)
        {
            return i1_station.DeviceFromDI(the_dev_cat, the_dev_num);
        }

        public virtual DeviceBase DeviceFromDID(byte the_did)
        {
            return i1_station.DeviceFromDID(the_did);
        }

        public virtual byte[] GetZPBytes(DeviceDefs.ZoneType_Type zone, byte param)
        {
            return i1_station.GetZPBytes(zone, param);
        }

        public virtual void SetZPBytes(DeviceDefs.ZoneType_Type zone, byte param, byte[] new_zp_bytes)
        {
            i1_station.SetZPBytes(zone, param, new_zp_bytes);
        }

        //--------------
        //--- Properties
        private bool AllowDI_DID
        {
            get
            {
                // Both properties only peek at the next code, though the peek does drop pad bytes,
                // and they compare against the UTSCodes values for the addressing elements.
                byte hic = GetHICLookAHead(0);
                return hic == UTSCodes.UTSHIC_DI || hic == UTSCodes.UTSHIC_DID;
            }
        }

        private bool AllowDI_DID_ZONE
        {
            get
            {
                byte hic = GetHICLookAHead(0);
                return hic == UTSCodes.UTSHIC_DI || hic == UTSCodes.UTSHIC_DID || hic == UTSCodes.UTSHIC_ZONE;
            }
        }

        public DeviceDefs.ZoneType_Type CurrentZone
        {
            // Stored on the parser, not the station; ProcessDI_DID_ZONE and ProcessZPValue change
            // it directly through the field.
            get { return i1_current_zone; }
            set { i1_current_zone = value; }
        }

        internal byte CurrentCol
        {
            // The cursor row and column are kept on the station, so changes here are seen by the
            // devices and by the station's own code.
            get { return i1_station.CurrentCol;  }
            set { i1_station.CurrentCol = value; }
        }

        internal byte CurrentRow
        {
            get { return i1_station.CurrentRow; }
            set { i1_station.CurrentRow = value; }
        }

        internal IInt1Station Station
        {
            get { return i1_station; }
        }

        internal DeviceDefs.DZP_PM_Type PresentationMode
        {
            // Read from the display zone on every access, so a presentation-mode write made
            // earlier in the same message takes effect at once.
            get { return (DeviceDefs.DZP_PM_Type)GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_PM); }
        }

        protected override byte[] AUFromHost
        {
            // The AU buffers of the base parser are the station's, so parser and station share
            // them.
            get { return i1_station.AUFromHost; }
            set { i1_station.AUFromHost = value; }
        }

        protected override byte[] AUToHost
        {
            get { return i1_station.AUToHost; }
            set { i1_station.AUToHost = value; }
        }

        // We got these from the station
        private bool DTPX
        {
            get { return i1_station.DTPX; }
        }

        private bool Gabriel
        {
            get { return i1_station.Gabriel; }
        }

        internal bool MovedToColumn0
        {
            get { return did_move_to_col_0; }
            set { did_move_to_col_0 = value; }
        }

        internal byte DefaultSpacing
        {
            // Display-zone spacing parameter, masked with EVDEVANMisc.ByteMaskOf(7).
            get { return (byte)(GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_SA) & EVDEVANMisc.ByteMaskOf(7)); }
        }

        internal byte ExplictSpacing
        {
            get { return i1_explicit_spacing; }
        }

        internal bool HadExplictSpacing
        {
            get { return i1_had_explicit_spacing; }
            set { i1_had_explicit_spacing = value; }
        }

        internal bool ScrollDown
        {
            get { return GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_SCROLL_DOWN) != 0; }
        }

        internal byte ZoneLength
        {
            get { return GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_LENGTH); }
        }

        internal byte ZoneTop
        {
            // The zone location parameter counts from 1, so subtracting one gives a 0-based row;
            // location 3 gives top row 2.
            get { return (byte)(GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_LOCATION) - 1); }
        }

        internal byte ZoneBottom
        {
            // With location 3 and length 20, the top is row 2 and the bottom is row 21.
            get { return (byte)(ZoneTop + (byte)(ZoneLength - 1)); }
        }

        internal bool ZoneScrollDown
        {
            get { return GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, DeviceDefs.DZP_Type.DZP_SCROLL_DOWN) != 0; }
        }

        internal byte ZoneInsertRow //Use the inverse of the scroll down flag (it's required that last screen position is blank)
        {
            get { return ZoneScrollDown ? ZoneTop : ZoneBottom; }
        }

        internal bool ProcessingSecureInput
        {
            get { return i1_station.ProcessingSecureInput; }
            set { i1_station.ProcessingSecureInput = value; }
        }

        private DeviceBase AsignedDevice
        {
            get { return i1_station.AsignedDevice; }
            set { i1_station.AsignedDevice = value; }
        }

        private DeviceConv ConvDevice
        {
            get { return i1_station.ConvDevice; }
        }

        private DeviceBase CurrentDevice
        {
            get { return i1_station.CurrentDevice; }
            set { i1_station.CurrentDevice = value; }
        }

        private Int1.Int1Status_Type Int1Status
        {
            get { return i1_status; }
            set
            {
                // Every non-OK status is traced when stored, so the first error of a pass appears
                // in the log.
                if (value != Int1.Int1Status_Type.I1S_OK)
                {
                    LogTrace.Trace(this, "Bad INT1 Status stored: {0}", value);
                }
                i1_status = value;
            }
        }

        private DeviceBase PreviousDevice
        {
            get { return i1_station.PreviousDevice; }
            set { i1_station.PreviousDevice = value; }
        }

        //--------------
        //--- Event handlers
        public event ClientOutput_delegate ClientOutput
        {
            // Adds a handler without a lock: the combined delegate is stored only if the field
            // still holds the value read, and otherwise the loop retries with the newer value.
            // Remove works the same way, so handlers can change on another thread while messages
            // are queued.
            add
            {
                ClientOutput_delegate current = client_output;
                ClientOutput_delegate expected;
                do
                {
                    expected = current;
                    var combined = (ClientOutput_delegate) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange(ref client_output, combined, expected);
                } while (current != expected);
            }
            remove
            {
                ClientOutput_delegate current = client_output;
                ClientOutput_delegate expected;
                do
                {
                    expected = current;
                    var reduced = (ClientOutput_delegate) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref client_output, reduced, expected);
                } while (current != expected);
            }
        }

        // convenience methods
        // First to allow us to use the line numbers from the C code
        public byte GetHIC()
        {
            // Leading NUL bytes are consumed and discarded, and the first other byte is returned
            // as the code.
            byte the_byte;
            while ((the_byte = Get8()) == U1Codes.HIC_NUL) ;
            return the_byte;
        }

        public byte GetHICLookAHead(int index, bool ignore_pad)
        {
            byte the_byte;
            // Pads are consumed with Skip(1), so a peek can shorten the input. Every call here
            // passes index 0, so the byte removed is the pad being examined.
            while ((the_byte = Get8LookAHead(index)) == U1Codes.HIC_PAD && ignore_pad)
                Skip(1);
            return the_byte;
        }

        public byte GetHICLookAHead(int index)
        {
            return GetHICLookAHead(index, true);
        }

        public void PutHost8(byte the_value)
        {
            // Writes into the message the station's assembler is building for the host.
            i1_station.Assembler.Put8(the_value);
        }

        private byte GetZPLen(DeviceDefs.ZoneType_Type zone, byte param)
        {
            // The length of the table default decides whether ProcessZPReset sets a parameter as
            // one byte or as an array.
            return (byte) DeviceDefs.zone_definitions[(byte) zone].def_entries[param].pde_default.Length;
        }
    }
}
