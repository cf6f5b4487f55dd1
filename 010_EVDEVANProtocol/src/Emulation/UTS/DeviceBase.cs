using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EVDEVAN.Core;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    public abstract class DeviceBase : DeviceDefs
    {
        private static readonly byte[] scroll_down;
        private static readonly byte[] scroll_up_long;
        private static readonly byte[] scroll_up_short;

        protected string ltuid_id_string;
        protected IInt1Station db_station;
        protected DeviceParameterType db_parameters;
        protected byte db_did;
        protected byte db_index;
        public bool db_is_assigned;
        public bool db_used_di;
        public bool db_ode_sent;
        private bool db_parameters_changed;

        #region Abstract members
        public abstract byte[] DeviceSize { get; }
        public abstract byte Length { get; }
        public abstract byte Width { get; }

        public abstract byte GetDeviceLength();
        public abstract void GetDeviceSize(out byte rows, out byte cols);
        public abstract byte GetDeviceWidth();
        #endregion

        #region Properties
        private Int1Assembler Assembler
        {
            get { return db_station.Assembler; }
        }

        protected Int1Parser Parser
        {
            get { return db_station.Parser; }
        }

        private IInt1Station Station
        {
            get { return db_station; }
        }

        internal byte DeviceCategory
        {
            get { return db_parameters.dp_entries[1].pe_value[0]; }
        }

        public byte DeviceClass
        {
            get { return db_parameters.dp_entries[1].pe_value[1]; }
            set { db_parameters.dp_entries[1].pe_value[1] = value; }
        }

        internal byte DeviceIndex
        {
            get { return 1; }
        }

        public byte DeviceType
        {
            get { return db_parameters.dp_entries[1].pe_value[2]; }
            set { db_parameters.dp_entries[1].pe_value[2] = value; }
        }

        public byte DID
        {
            get { return db_did; }
        }

        public bool DeviceParametersChanged
        {
            get { return db_parameters_changed; }
            set { db_parameters_changed = value; }
        }
        #endregion

        /// <summary>
        /// Builds the byte sequences used to scroll the display up and down
        /// </summary>
        static DeviceBase()
        {
            // Built once for all devices. Each sequence is a full cursor move, an insert or delete
            // line, and a second full cursor move. Byte 2 of each cursor move is a row slot,
            // filled per call on a clone so the shared copies stay untouched.
            scroll_down = new byte[(UTSCodes.UTS_xy_full).Length +
                                   (UTSCodes.UTS_ins_line).Length +
                                   (UTSCodes.UTS_xy_full).Length];
            (UTSCodes.UTS_xy_full).CopyTo(scroll_down, 0);
            (UTSCodes.UTS_ins_line).CopyTo(scroll_down, UTSCodes.UTS_xy_full.Length);
            (UTSCodes.UTS_xy_full).CopyTo(scroll_down, UTSCodes.UTS_xy_full.Length + UTSCodes.UTS_ins_line.Length);
            // Used when the zone bottom is above the last device row. After the line is deleted a
            // line is inserted again, so rows below the zone do not move up.
            scroll_up_long = new byte[(UTSCodes.UTS_xy_full).Length +
                                      (UTSCodes.UTS_del_line).Length +
                                      (UTSCodes.UTS_xy_full).Length +
                                      (UTSCodes.UTS_ins_line).Length];
            (UTSCodes.UTS_xy_full).CopyTo(scroll_up_long, 0);
            (UTSCodes.UTS_del_line).CopyTo(scroll_up_long, UTSCodes.UTS_xy_full.Length);
            (UTSCodes.UTS_xy_full).CopyTo(scroll_up_long, UTSCodes.UTS_xy_full.Length + UTSCodes.UTS_del_line.Length);
            (UTSCodes.UTS_ins_line).CopyTo(scroll_up_long,
                                           UTSCodes.UTS_xy_full.Length + UTSCodes.UTS_del_line.Length +
                                           UTSCodes.UTS_xy_full.Length);

            // Used when the zone bottom is the last device row, so the deleted line can roll off
            // the screen with no insert after it.
            scroll_up_short = new byte[(UTSCodes.UTS_xy_full).Length +
                                       (UTSCodes.UTS_del_line).Length +
                                       (UTSCodes.UTS_xy_full).Length];
            (UTSCodes.UTS_xy_full).CopyTo(scroll_up_short, 0);
            (UTSCodes.UTS_del_line).CopyTo(scroll_up_short, UTSCodes.UTS_xy_full.Length);
            (UTSCodes.UTS_xy_full).CopyTo(scroll_up_short, UTSCodes.UTS_xy_full.Length + UTSCodes.UTS_del_line.Length);
        }

        /// <summary>
        /// The DeviceBase constructor - creates a device that belongs to
        /// the station, can be of any category and any class
        /// </summary>
        /// <param name="the_owner">a reference to the station that 'owns' the present device definition</param>
        /// <param name="the_category">the 'type' or 'category' (dc_) of the device</param>
        /// <param name="the_class">the 'class' of the device. Each device can have multiple classes - (dp_) such as length, width, file position, etc</param>
        /// <param name="the_did">the 'did' of this device</param>
        public DeviceBase(IInt1Station the_owner, byte the_category, int the_class, byte the_did)
        {
            // The unique id doubles as the ToString value used in log lines.
            ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);

            /* create the device parameter table structure */
            var sizeofpde = device_definitions[the_category].classes[the_class - 1].parameters.Length;
            // This bound is the same parameter count as the entry array, so every entry gets a
            // default value. Classes are 1-based here, so the_class must be at least 1.
            var sizeofdde = device_definitions[the_category].classes[the_class - 1].parameters.Length;
            db_parameters = new DeviceParameterType(new PEntryType[sizeofpde]);
            /* initialize it with defaults provided by tables */
            for (var i = 0; i < sizeofdde; i++)
            {
                var len = device_definitions[the_category].classes[the_class - 1].parameters[i].pde_default.Length;
                // Each entry gets its own array, copied byte by byte, so a later write never
                // changes the shared default table.
                db_parameters.dp_entries[i].pe_value = new byte[len];
                /* initialize device_parameters iteratively */
                for (var j = 0; j < len; j++)
                    db_parameters.dp_entries[i].pe_value[j] =
                        device_definitions[the_category].classes[the_class - 1].parameters[i].pde_default[j];
            }

            /* store the device owner and did */
            db_station = the_owner;
            db_did = the_did;

            /* clear changed-flag */
            db_parameters_changed = false;

            /* clear flag */
            db_ode_sent = false;
        }

        public byte[] GetDPBytes(byte byte_index, byte count)
        {
            var param_index = 0;
            // Walks entries from index 1, adding their lengths until byte_index is reached. With
            // entry lengths 3 and 2 and byte_index 3, it lands on entry 2. Reads then start at
            // byte 0 of that entry, not at an offset inside it.
            for (var i = 0; i < byte_index;)
                i += db_parameters.dp_entries[++param_index].pe_value.Length;

            // count must not exceed the length of the found entry, or the copy throws.
            var ret = new byte[count];

            for (var k = 0; k < count; k++)
                ret[k] = db_parameters.dp_entries[param_index].pe_value[k];

            return ret;
        }

        public byte[] GetDPParam(byte param_index)
        {
            return db_parameters.dp_entries[param_index].pe_value;
        }

        public byte GetDPValue(byte param_index)
        {
            return db_parameters.dp_entries[param_index].pe_value[0];
        }

        protected byte GetZPValue(ZoneType_Type zone, byte param)
        {
            return Station.GetZPValue(zone, param);
        }

        public void SetDPBytes(byte byte_index, byte[] bytes)
        {
            var param_index = 0;
            // Same walk as GetDPBytes. The bytes are written from the start of the found entry and
            // do not set the changed flag.
            for (var i = 0; i < byte_index;)
                i += db_parameters.dp_entries[++param_index].pe_value.Length;

            for (var j = 0; j < bytes.Length; j++)
                db_parameters.dp_entries[param_index].pe_value[j] = bytes[j];
        }

        public void SetDPParam(byte param_index, byte[] new_value)
        {
            // Replaces the array by reference and leaves the changed flag as it is, unlike
            // SetDPValue.
            db_parameters.dp_entries[param_index].pe_value = new_value;
        }

        public void SetDPValue(byte param_index, byte new_value)
        {
            // Only this setter marks the parameters as changed.
            db_parameters.dp_entries[param_index].pe_value[0] = new_value;
            db_parameters_changed = true;
        }

        public string FormatDPParameters()
        {
            return db_parameters.ToString();
        }

        /// <summary>
        /// Gets a Parser to be used by this device 
        /// This is so that derived classes with their own parsers may overload
		/// Otherwise device classes use the device's owning 
		/// station's parser 
        /// </summary>
		public virtual Int1Parser GetParser()
		{ 
			return db_station.Parser;
		}

        /// <summary>
        /// Scrolls the device and station up by one line - base procedure scrolls entire station
        /// </summary>
        public virtual void ScrollLine(bool input_scroll, bool force_roll_up, bool insert_aux_sequence, bool queue_in_front)
        {
            /*  OPERATION: 
                   SCROLL_DOWN scrolls the screen down, placing the blank line at the top of the screen and dropping the bottom line. 
                   SCROLL_UP scrolls the screen up, placing the blank line at the bottom of the screen and dropping the top line. 
                FUNCTION:
                   Chech for spacing if required. 
                   Load blank line at the begining of the line that will at the bottom of the display 
                   Send the message to the client.

                   Set the new insert position or home at the end of the scrolling. 
                RETURNS: none. */
            int i;
            byte space_num;
            byte[] ba;
            /* determine if a scroll down or scroll up */

            if (Parser.HadExplictSpacing)
                space_num = Parser.ExplictSpacing;
            else
                space_num = Parser.DefaultSpacing;

            // Debug 
		    Int1Parser.LogTrace.Trace(this,"Entered Explict/Spacing/Input/ForceUp/InsertAux/InFront: {0}/{1}/{2}/{3}/{4}/{5}",Parser.HadExplictSpacing, space_num,input_scroll, force_roll_up, insert_aux_sequence, queue_in_front);
            // Spacing given at column 0 already starts on a fresh line, so one default step is
            // taken off; an explicit spacing below the default then scrolls nothing.
            if (Parser.CurrentCol == 0 && Parser.HadExplictSpacing == true)
                space_num = (byte)(space_num > Parser.DefaultSpacing ? space_num - Parser.DefaultSpacing : 0);

            /* position the cursor for scrolling */
            Parser.CurrentRow = Parser.ZoneInsertRow;
            Parser.CurrentCol = 0;

            // Scroll down uses the zone insert row minus one as the target row, plus 32 for the
            // UTS position bias. Row 5 gives byte 36.
            if (Parser.ScrollDown == true && force_roll_up == false)
            {
                /* do the scroll down on the device */
                ba = (byte[]) (scroll_down.Clone());

                /* set the row the cursor should be inserted */
                ba[2] = (byte) (Parser.CurrentRow - 1 + 32);
                // The second cursor move in scroll_down starts after cursor move plus insert line,
                // here 5+2, so index 9 gets the same row.
                ba[(UTSCodes.UTS_xy_full).Length + (UTSCodes.UTS_ins_line).Length + 2] = ba[2];

                /* do the required number of scrolls */
                for (i = 0; i < space_num - 1; i++)
                {
                    if (insert_aux_sequence == true)
                    {
                        // The value 30 matches UTSCodes.SOE and goes before each aux transfer.
                        PutByteToClient(30);
                        PutAuxXferString();
                    }
                    PutBytesToClient(ba);
                    Parser.CompleteAndQueueClientOutput("the output queued for MULTI-LINE scroll", queue_in_front);
                    Parser.InitializeClientMessage();
                }
            }
            else
            {
                /* do a manged scroll down for a press down key or line full */
                /* do the scroll up on the device */

                if (Parser.ZoneBottom == (Length - 1))
                    /* bottom of zone is bottom of device - safe to roll off station */
                    ba = (byte[]) (scroll_up_short.Clone());
                else
                    /* line may only scroll partially off the screen */
                    ba = (byte[]) (scroll_up_long.Clone());
                ba[2] = (byte) (Parser.ZoneTop + 32);
                // The index is taken from the short sequence length, 12-3=9, which is the row byte
                // of the second cursor move in both sequences because they share the same prefix.
                ba[scroll_up_short.Length - 2 - 1] = (byte) (Parser.CurrentRow + 32);

                for (i = 0; i < (space_num - 1); i++)
                {
                    if (insert_aux_sequence == true)
                    {
                        PutByteToClient(30);
                        PutAuxXferString();
                    }
                    PutBytesToClient(ba);
                    Parser.CompleteAndQueueClientOutput("the output queued for MULTI-LINE scroll", queue_in_front);
                    Parser.InitializeClientMessage();
                }
            }

            // Zero spacing sends no scroll at all. The explicit-spacing flag is still cleared so
            // it applies to one call only.
            if (space_num != 0)
            {
                if (insert_aux_sequence == true)
                {
                    // With aux insertion, the final aux transfer is sent and flushed before the
                    // last scroll bytes, which stay in the current message.
                    if (Parser.HadExplictSpacing == true)
                        PutByteToClient(30);

                    PutAuxXferString();
                    Parser.CompleteAndQueueClientOutput("the output queued for LAST-LINE scroll", queue_in_front);
                    Parser.InitializeClientMessage();
                }

                PutBytesToClient(ba);
            }
            Parser.HadExplictSpacing = false;
        }

        /// <summary>
        /// Simple ScrollLine call that allows the base call to handle the optional parameters
        /// </summary>
        public virtual void ScrollLine(bool input_scroll, bool force_roll_up, bool insert_aux_sequence)
        {
			ScrollLine(input_scroll, force_roll_up, insert_aux_sequence, false);
        }

        /// <summary>
        /// Version of ScrollLine that specifies the force scroll and 
        /// uses default values for all other parameters
        /// </summary>
        public virtual void ScrollLine(bool input_scroll, bool force_roll_up)
        {
			ScrollLine(input_scroll, force_roll_up, true, false);
        }

        /// <summary>
        /// Version of ScrollLine that relies on defaults to sepcify
        /// force_roll_up, insert_aux_sequence, queue_in_front
        /// </summary>
        public virtual void ScrollLine(bool input_scroll)
        {
			ScrollLine(input_scroll, false, true, false);
        }

        /// <summary>
        /// ToString with no parameters that uses the log4net label as the ToString value
        /// </summary>
        public override string ToString()
        {
            return ltuid_id_string;
        }

        /// <summary>
        /// Brings up a new page on the device - must be provided by derived devices
        /// </summary>
        public virtual void NewPage(bool erase_display)
        {
            // A device that does not override this throws as soon as paging is needed.
            throw MustOverrideException.GeneratedException;
        }

        /// <summary>
        /// Sends the auxiliary transfer string of the device - none by default
        /// </summary>
        public virtual void PutAuxXferString(bool insert_scan_left)
        {
        }

        /// <summary>
        /// Sends the auxiliary transfer string of the device
        /// </summary>
        public virtual void PutAuxXferString()
        {
            PutAuxXferString(true);
        }

        public virtual byte SpaceSubChar()
        {
            return 32;
        }

        public void PutBytesToClient(byte[] the_array)
        {
            Parser.PutBytesToClient(the_array);
        }

        public void PutByteToClient(byte the_byte)
        {
            Parser.PutByteToClient(the_byte);
        }

        /// <summary>
        /// Moves display text to the client according to the presentation mode
        /// </summary>
        public void PutDisplayText(ref short text_len)
        {
            byte rows, cols;
            byte next_byte;
            // Zone 0 has no display zone to write into, so the text bytes are consumed and
            // skipped, and the output is marked unsolicited.
            DZP_PM_Type presentation_mode = Parser.PresentationMode;

            Int1Parser.LogTrace.Trace(this, "Presentation/Moving: {0}/{1}", presentation_mode, text_len);
            if (Parser.CurrentZone == 0)
            {
                Int1Parser.LogTrace.Trace(this, "Unsolicited output; Text skiped");
                Parser.i1_doing_unsolicited_output = true;
                Parser.Skip(text_len);
                return;
            }

            GetDeviceSize(out rows, out cols);

            switch (presentation_mode)
            {
                case DZP_PM_Type.DZP_PM_ddm1:
                case DZP_PM_Type.DZP_PM_ddm2:
                    Parser.MoveTextToClient(text_len);
                    // This compares against the enum's zero value, so only the member with value 0
                    // turns on print-transparent appending.
                    if (presentation_mode == 0)
                        Parser.do_append_print_transparent = true;
                    break;

                case DZP_PM_Type.DZP_PM_scroll:
                    Parser.do_append_print_transparent = true;
                    // The first text after ERI starts on the current line. Later text scrolls one
                    // line first, unless bit 7 of display zone parameter 7 is set.
                    if (Parser.had_text_since_eri)
                    {
                        if ((GetZPValue(ZoneType_Type.ZT_DISPLAY, 7) & EVDEVANMisc.ByteBitOf(7)) == 0)
                            ScrollLine(false, true);
                    }
                    else
                        Parser.had_text_since_eri = true;

                    // ESC, EM and US handlers take text_len by reference and may consume more
                    // bytes. NUL bytes are dropped.
                    while (text_len-- > 0)
                    {
                        next_byte = Parser.Get8();
                        switch (next_byte)
                        {
                            case 0:
                                break;
                            case 27:
                                Parser.ProcessEsc(ref text_len);
                                break;
                            case 25:
                                Parser.ProcessEm(ref text_len);
                                break;
                            case 31:
                                Parser.ProcessUs(ref text_len);
                                break;
                            default:
                                Parser.PutDisplayByte(next_byte);
                                break;
                        }
                    }
                    break;

                case DZP_PM_Type.DZP_PM_msg2:
                case DZP_PM_Type.DZP_PM_page:
                    if (Parser.had_text_since_eri)
                        GetZPValue(ZoneType_Type.ZT_DISPLAY, 7);
                    Parser.had_text_since_eri = true;

                    while (text_len-- != 0)
                    {
                        next_byte = Parser.Get8();
                        // A new page starts only when both column and row have reached the device
                        // size. The page is not erased.
                        if (Parser.CurrentCol >= cols && Parser.CurrentRow >= rows)
                            NewPage(false);
                        Parser.PutDisplayByte(next_byte);
                    }
                    break;
            }
        }
    }
}
