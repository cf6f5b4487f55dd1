/*
 * Holds the fixed code values and static default tables for a terminal-protocol emulation,
 * together with small value types that carry parameter bytes. device_definitions is reached by
 * category, then class, then parameter position, and each leaf is a DefParamEntry holding two
 * flags and a default byte array. zone_definitions is a flat list of parameter lists, one per
 * entry index. PEntryType wraps one parameter's raw bytes, and ZoneEntryType and
 * DeviceParameterType wrap arrays of them, render them as hex text and, for zones, expose the
 * first byte of each parameter through an indexer.
 */
using System;
using System.Text;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    public class DeviceDefs
    {
        /// <summary>
        /// OK sits alone at 0x00, while every other status falls in the 0x10 to 0x15 block.
        /// </summary>
        public enum AuxStatus_Type
        {
            IC_UTS_DVC_OK              = 0x00,
            IC_UTS_DVC_READY           = 0x10,
            IC_UTS_DVC_BUSY            = 0x11,
            IC_UTS_DVC_ERROR           = 0x12,
            IC_UTS_DVC_NOTREADY        = 0x13,
            IC_UTS_DVC_INUSE           = 0x14,
            IC_UTS_DVC_NOT_CONFIGURED  = 0x15
        }

        /// <summary>
        /// DZP_IM_nze is an alias of DZP_IM_dd, so both names share the value 0 and calling
        /// ToString on that value has no guaranteed choice between them.
        /// </summary>
        public enum DZP_IM_Type
        {
            DZP_IM_dd      = 0x00,
            DZP_IM_nze     = DZP_IM_dd,
            DZP_IM_msg1    = 0x01,
            DZP_IM_msg2    = 0x02,
            DZP_IM_record  = 0x04
        }

        public enum DZP_PM_Type
        {
            DZP_PM_ddm1    = 0x00,
            /// <summary>
            /// DZP_PM_ddm is an alias of DZP_PM_ddm1 and shares its value 0.
            /// </summary>
            DZP_PM_ddm     = DZP_PM_ddm1,
            DZP_PM_ddm2    = 0x01,
            DZP_PM_msg2    = 0x03,
            DZP_PM_scroll  = 0x05,
            DZP_PM_page    = 0x07
        }

        public enum DZP_PC_Type
        {
            DZP_PC_no_action    = 0x00,
            DZP_PC_normal       = 0x01,
            DZP_PC_transparent  = 0x02,
            DZP_PC_variable     = 0x03,
            DZP_PC_changed      = 0x04

        }

        /// <summary>
        /// Each member is a single distinct bit from 0x02 to 0x80, so values can be ORed together
        /// and tested with masks, even though the enum has no Flags attribute.
        /// </summary>
        public enum DZP_IA_Type
        {
            DZP_IA_tpti  = 0x02,
            DZP_IA_iidi  = 0x04,
            DZP_IA_fcsi  = 0x08,
            DZP_IA_ddsi  = 0x10,
            DZP_IA_eii   = 0x20,
            DZP_IA_ipi   = 0x40,
            DZP_IA_rpi   = 0x80
        }

        public enum EZP_Type
        {
            EZP_ATTENTION = 0x01,
            EZP_IA        = 0x02
        }

        /// <summary>
        /// The parameter codes run without gaps from 0x01 to 0x0E.
        /// </summary>
        public enum DZP_Type
        {
            DZP_CODE          = 0x01,
            DZP_LOCATION      = 0x02,
            DZP_WIDTH         = 0x03,
            DZP_LENGTH        = 0x04,
            DZP_SCROLL_DOWN   = 0x05,
            DZP_PM            = 0x06,
            DZP_SA            = 0x07,
            DZP_IM            = 0x08,
            DZP_IA            = 0x09,
            DZP_OA            = 0x0A,
            DZP_IC            = 0x0B,
            DZP_PC            = 0x0C,
            DZP_VER           = 0x0D,
            DZP_EDT           = 0x0E
        }

        public enum INT1Values
        {
            Int1_Version = 6
        }

        public enum ZoneType_Type
        {
            ZT_EVENT    = 0x00,
            ZT_DISPLAY  = 0x01,
            ZT_SYSTEM   = 0x02
        }

        /// <summary>
        /// Describes one parameter slot in a definition table: two boolean flags and the default
        /// bytes that go with it.
        /// </summary>
        public struct DefParamEntry
        {
            public bool   pde_no_update;
            public bool   pde_no_default;
            public byte[] pde_default;

            /// <summary>
            /// The flags are taken as raw bytes so the table initializers can be written compactly
            /// in hex. Any nonzero byte counts as true: 0x01 and 0xFF both give true, and only 0x00
            /// gives false.
            /// </summary>
            public DefParamEntry(byte no_update, byte no_default, byte[] default_value)
            {
                pde_no_update = (no_update == 0x00) ? false : true;
                pde_no_default = (no_default == 0x00) ? false : true;
                // The array is stored by reference, so every user of the entry shares the same
                // array instance.
                pde_default = default_value;
            }
        }

        /// <summary>
        /// Pairs a single type byte with its own list of parameter entries.
        /// </summary>
        public struct DefTypes
        {
            public byte               type;
            public DefParamEntry[]    parameters;

            public DefTypes(byte the_type, DefParamEntry[] the_parameters)
            {
                type = the_type;
                parameters = the_parameters;
            }

        }

        public struct DefClass
        {
            public DefParamEntry[]    parameters;

            public DefClass(DefParamEntry[] the_parameters)
            {
                parameters = the_parameters;
            }
        }

        /// <summary>
        /// One category is a list of classes, and each class holds a list of parameter entries,
        /// which gives the middle levels of device_definitions.
        /// </summary>
        public struct DefCategory
        {
            public DefClass[]         classes;

            public DefCategory(DefClass[] the_classes)
            {
                classes = the_classes;
            }
        }

        public struct EntryType
        {
            public DefParamEntry[]    def_entries;

            public EntryType(DefParamEntry[] the_entries)
            {
                def_entries = the_entries;
            }
        }

        /// <summary>
        /// Raw value bytes for one parameter. Its length depends on the parameter, and the tables
        /// below use lengths from zero up to three.
        /// </summary>
        public struct PEntryType
        {
            public byte[]    pe_value;

            public PEntryType(byte[] the_values)
            {
                pe_value = the_values;
            }

            /// <summary>
            /// Renders each byte as two lowercase hex digits followed by a space. For example,
            /// {0x01, 0x0A} becomes "01 0a ", and the final ToString(0, Length - 1) removes the
            /// trailing space to give "01 0a".
            /// </summary>
            public override string ToString()
            {
                StringBuilder built_string = new StringBuilder(20);
                int i = 0;

                while (i < pe_value.Length)
                    built_string.AppendFormat("{0:x02} ", pe_value[i++]);

                return built_string.ToString(0, built_string.Length -1);
            }


        }

        /// <summary>
        /// Holds one zone's parameter values, where the array position is the parameter number.
        /// </summary>
        public struct ZoneEntryType
        {
            public PEntryType[]    ze_entries;

            public ZoneEntryType(PEntryType[] the_entries)
            {
                ze_entries = the_entries;
            }
            public override string ToString()
            {
                StringBuilder built_string = new StringBuilder(300);
                // Counting starts at 1, so the entry at index 0 never appears in the text. This
                // matches the tables, which put an empty placeholder at slot 0 of each list.
                int i = 1;

                while (i < ze_entries.Length)
                {
                    // Each parameter is written as its number followed by its hex bytes in
                    // brackets. For example, a list {[], [0x20], [0x01, 0x01]} becomes "1[20] 2[01
                    // 01] ", and the trailing space is kept.
                    built_string.AppendFormat("{0}[", i);
                    built_string.Append(ze_entries[i++].ToString());
                    built_string.Append("] ");
                }

                return built_string.ToString();
            }

            /// <summary>
            /// Reads or writes only the first byte of the selected parameter; any further bytes are
            /// left as they are. Because the key is a byte, only indexes 0 to 255 can be asked for,
            /// and an index past the array, or a parameter with no bytes, makes the array access
            /// throw.
            /// </summary>
            public byte this[byte param]
            {
                get { return ze_entries[param].pe_value[0];}
                // ze_entries[param] refers to the array element itself and pe_value is a shared
                // array, so the write changes the stored value in place rather than a copy.
                set { ze_entries[param].pe_value[0] = value;}
            }

        }

        /// <summary>
        /// Has the same layout and text form as ZoneEntryType, but there is no byte indexer.
        /// </summary>
        public struct DeviceParameterType
        {
            public PEntryType[]    dp_entries;

            public DeviceParameterType(PEntryType[] the_entries)
            {
                dp_entries = the_entries;
            }

            public override string ToString()
            {
                StringBuilder built_string = new StringBuilder(300);
                int i = 1;

                while (i < dp_entries.Length)
                {
                    built_string.AppendFormat("{0}[", i);
                    built_string.Append(dp_entries[i++].ToString());
                    built_string.Append("] ");
                }

                return built_string.ToString();
            }

        }


        /// <summary>
        /// An explicit static constructor, even an empty one, means the C# type is not marked
        /// beforefieldinit. The static tables below are therefore built exactly when the class is
        /// first used.
        /// </summary>
        static DeviceDefs()
        {
        }

        /// <summary>
        /// Indexed as device_definitions[category].classes[class].parameters[param], with the array
        /// position acting as the category number. Positions 0, 2, 4 and 5 hold empty categories,
        /// so that 1, 3 and 6 line up with the category numbers given in the comments. Within each
        /// filled class, slot 0 has an empty default and sets the no_default flag.
        /// </summary>
        static public readonly DefCategory[]   device_definitions =
        {
            new DefCategory(new DefClass[]
            {

            }),

            new DefCategory( new DefClass[]
            {	// ICE_DIS_INFO = 1
                new DefClass(new DefParamEntry[]
                    {
                        new DefParamEntry(0x00, 0x01, new byte[]{}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x01, 0x01, 0x03}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x50, 0x00})
                    })
            }),

            new DefCategory(new DefClass[]
            {

            }),

            new DefCategory( new DefClass[]
            {
                // ICE_ZONES_INFO = ICC_ZONES-1 = 3
                new DefClass(new DefParamEntry[]
                    {
                    }),

                new DefClass(new DefParamEntry[]
                    {
                    }),

                // Lobby Array
                new DefClass(new DefParamEntry[]
                   {
                        new DefParamEntry(0x00, 0x01, new byte[]{}),            // the class for this category
                        new DefParamEntry(0x01, 0x01, new byte[]{0x03, 0x03, 0x03}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x32, 0x84}),  // zone_size
                        new DefParamEntry(0x01, 0x01, new byte[]{0x00}),
                        new DefParamEntry(0x01, 0x00, new byte[]{0x17}),
                        new DefParamEntry(0x00, 0x00, new byte[]{0x40}),
                        new DefParamEntry(0x00, 0x00, new byte[]{0x41})
                   }),

                // ICE_ZONES_INFO = ICC_OFF_ARRAY-1 = 4, for both RCDAs and UTS
                new DefClass(new DefParamEntry[]
                    {
                        new DefParamEntry(0x00, 0x01, new byte[]{}),            // the class for this category
                        new DefParamEntry(0x01, 0x01, new byte[]{0x03, 0x04, 0x02}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x32, 0x84}),  // zone_size
                        new DefParamEntry(0x01, 0x01, new byte[]{0x00}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x17}),
                        new DefParamEntry(0x00, 0x00, new byte[]{0x40}),
                        new DefParamEntry(0x01, 0x01, new byte[]{0x41})
                   })
            }),

            new DefCategory(new DefClass[]
            {

            }),

            new DefCategory(new DefClass[]
            {

            }),

            new DefCategory( new DefClass[]
            {
                // ICE_ID_INFO = ICC_ID-1 = 6
                new DefClass(new DefParamEntry[]
                    {
                        new DefParamEntry(0x00, 0x01, new byte[]{}),            // the class for this category
                        new DefParamEntry(0x01, 0x01, new byte[]{0x06, 0x01, 0x01})
                    })

            })
        };



        /// <summary>
        /// Indexed by entry number 0 to 2. Each entry's slot 0 is an empty placeholder, so real
        /// parameters start at 1, which matches the way ZoneEntryType.ToString starts counting at
        /// 1.
        /// </summary>
        static public readonly EntryType[]    zone_definitions =
        {
                new EntryType(new DefParamEntry[]      //0
                    {
                            new DefParamEntry(0x00, 0x00, new byte[] {}),
                            new DefParamEntry(0x00, 0x00, new byte[]{0x00}),    // ibm
                            new DefParamEntry(0x00, 0x00, new byte[]{0x00})     // vhs_compat
                    }),

                new EntryType(new DefParamEntry[]      //1
                    {
                             new DefParamEntry(0x00, 0x00, new byte[] {}),           // the_next
                             new DefParamEntry(0x01, 0x00, new byte[]{0x20}),        // size
                             new DefParamEntry(0x00, 0x00, new byte[]{0x01, 0x01}),    // zone_type/mirror
                             new DefParamEntry(0x00, 0x01, new byte[]{0x00}),        // reverse_scroll_order
                             new DefParamEntry(0x00, 0x01, new byte[]{0x00}),        // usd
                             new DefParamEntry(0x00, 0x00, new byte[]{0x00}),        // acc
               new DefParamEntry(0x00, 0x00, new byte[]{0x07}),        // capability
               new DefParamEntry(0x00, 0x00, new byte[]{0x81}),
               new DefParamEntry(0x00, 0x00, new byte[]{0x04}),        // priority
               new DefParamEntry(0x00, 0x00, new byte[]{0x00}),        // last
               new DefParamEntry(0x00, 0x00, new byte[]{0x00}),
               new DefParamEntry(0x00, 0x00, new byte[]{0x00, 0xFF, 0xFC}),    // os_x_coord
               new DefParamEntry(0x00, 0x00, new byte[]{0x01,0x1,0x00}),        // os_x_format
               new DefParamEntry(0x00, 0x00, new byte[]{0x06}),        // font_size
               new DefParamEntry(0x00, 0x00, new byte[]{0x03,0x03})    // ITF,PHONE_TYPE
                    }),

                new EntryType(new DefParamEntry[]      //2
                    {
                            new DefParamEntry(0x00, 0x00, new byte[] {})        // size
                    })
                };

    }
}
