using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol;
using EVDEVAN.Protocol.Emulation.UTS;
using Xunit;

namespace EVDEVAN.Tests
{
    /// <summary>
    /// A UTS station as a program using the library writes one: one 24x80 screen, the zone
    /// parameters held here from the library's defaults, client messages collected.
    /// </summary>
    class UtsStation : DtpxSession, IInt1Station
    {
        readonly Int1Parser parser;
        readonly Int1Assembler assembler;
        readonly byte[][][] zone_parameters;
        public readonly List<UTSClientMessage> ToClient = new List<UTSClientMessage>();

        public UtsStation()
        {
            zone_parameters = DeviceDefs.zone_definitions
                .Select(zone => zone.def_entries.Select(entry => entry.pde_default == null ? null : (byte[])entry.pde_default.Clone()).ToArray())
                .ToArray();
            ConvDevice = new DeviceConv(this, 0x70, 24, 80);
            CurrentDevice = ConvDevice;
            parser = new Int1Parser(this, this, Input);
            assembler = new Int1Assembler(this, this, Output);
            parser.ClientOutput += message => ToClient.Add((UTSClientMessage)message);
        }

        public override AssemblerBase Assembler { get { return assembler; } }
        public override ParserBase Parser { get { return parser; } }
        Int1Assembler IInt1Station.Assembler { get { return assembler; } }
        Int1Parser IInt1Station.Parser { get { return parser; } }

        public DeviceBase AsignedDevice { get; set; }
        public byte[] AUFromHost { get; set; }
        public byte[] AUToHost { get; set; }
        public DeviceConv ConvDevice { get; private set; }
        public DeviceBase CurrentDevice { get; set; }
        public bool DTPX { get { return true; } }
        public bool Gabriel { get { return false; } }
        public bool HasResponse { get; set; }
        public byte LastDeviceCategory { get { return 3; } }
        public byte LastDeviceIndex { get { return 1; } }
        public byte LastUsedDID { get { return 0; } }
        public DeviceBase PreviousDevice { get; set; }
        public bool ProcessingSecureInput { get; set; }
        public QSBDeque QueuedResponse { get; set; }
        public bool UsesTextL { get { return false; } }
        public bool ZoneParametersChanged { get; set; }
        public byte CurrentCol { get; set; }
        public byte CurrentRow { get; set; }
        public byte Cols { get { return 80; } }
        public bool ColumnWrapped { get { return false; } }
        public byte Rows { get { return 24; } }
        public bool RowWrapped { get { return false; } }
        public string StationName { get { return "STATION1"; } }

        public void CreateResponse() { HasResponse = true; assembler.CreateMessage(); }
        public byte IncCurrentCol() { return ++CurrentCol; }
        public DeviceBase DeviceFromDI(byte the_dev_cat, byte the_dev_num) { return the_dev_cat == 3 ? ConvDevice : null; }
        public DeviceBase DeviceFromDID(byte the_did) { return the_did == ConvDevice.DID ? ConvDevice : null; }
        public string FormatZoneParameters(DeviceDefs.ZoneType_Type zone) { return string.Join(" ", zone_parameters[(int)zone].Select(p => p == null ? "-" : BitConverter.ToString(p))); }
        public byte[] GetZPBytes(DeviceDefs.ZoneType_Type zone, byte param) { return zone_parameters[(int)zone][param]; }
        public byte GetZPValue(DeviceDefs.ZoneType_Type zone, byte param) { return zone_parameters[(int)zone][param][0]; }
        public void SetZPBytes(DeviceDefs.ZoneType_Type zone, byte param, byte[] new_zp_bytes) { zone_parameters[(int)zone][param] = new_zp_bytes; }
        public void SetZPValue(DeviceDefs.ZoneType_Type zone, byte param, byte new_value) { zone_parameters[(int)zone][param] = new[] { new_value }; }
        public void ProcessSpecialProtocolElement(byte[] bytes) { }

        /// <summary>A DTPX data frame from the host carrying the INT-1 bytes.</summary>
        public void FromHost(params byte[] int1)
        {
            var frame = new byte[] { 0x03, 0x00, 0, 0, 0x02, 0xF0, 0x80, 0x8E }.Concat(int1).ToArray();
            frame[2] = (byte)(frame.Length >> 8);
            frame[3] = (byte)frame.Length;
            Input.EnQueue(new QSBuffer(frame));
            Assert.True(Task.Run(() => parser.Parse()).Wait(5000), "the parse never ended");
        }

        public byte[] SentToHost()
        {
            SendToHost();
            return Bytes(Output);
        }
    }

    public class Int1Tests
    {
        static string Text(UTSClientMessage message)
        {
            return Encoding.ASCII.GetString(message.Bytes);
        }

        [Fact]
        public void HostOutputBecomesUtsClientMessages()
        {
            var station = new UtsStation();
            station.FromHost(0x81, 0xE0, 0x02, 20, 70, 0xE0, 0x02, 10, 20, 0xC0, 0x05, (byte)'H', (byte)'E', (byte)'L', (byte)'L', (byte)'O', 0x9B, 0x93, 0x82, 0x90);
            string bytes = BitConverter.ToString(station.ToClient.Single().Bytes);
            // cursor to column 70 (sent one-based less one, plus 32), then 20 further, wrapping past 80 to 10
            Assert.Matches("^1B-0B-..-20-0F-1B-0B-..-65-0F-1B-0B-..-29-0F-", bytes);
            // the text, then erase to end of line
            Assert.EndsWith("-48-45-4C-4C-4F-1B-62", bytes);

            // in scroll mode, at column 0, a spacing of one line below the default of three scrolls nothing
            var scrolling = new UtsStation();
            scrolling.SetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 6, 0x05);
            scrolling.SetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 7, 0x03);
            scrolling.FromHost(0x81, 0xA1, 0x82, 0x90);
            Assert.Empty(scrolling.ToClient);
        }

        [Fact]
        public void ZoneParametersAreWrittenAndReadBackAndDeviceStatusReported()
        {
            var station = new UtsStation();
            // WRTP: display zone parameter 9 (input action) set to 0x08
            station.FromHost(0x8A, 0x22, 0x09, 0x08, 0x82, 0x90);
            Assert.Equal(0x08, station.GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 9));
            Assert.Equal(0, station.Output.QueueBytesToProcess);

            // an unknown code ends the processing of its message, but not of the next one
            station.FromHost(0x99, 0x8A, 0x22, 0x09, 0x20, 0x82, 0x90);
            Assert.Equal(0x08, station.GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 9));
            station.FromHost(0x8A, 0x22, 0x09, 0x10, 0x82, 0x90);
            Assert.Equal(0x10, station.GetZPValue(DeviceDefs.ZoneType_Type.ZT_DISPLAY, 9));

            // a device parameter written: its length counts the parameter number
            station.FromHost(0xD9, 0x02, 0x00, 0x07, 0x82, 0x90);
            Assert.Equal(new byte[] { 0x07 }, station.ConvDevice.GetDPParam(0));

            // READP of the same parameter: the host gets it back
            station.FromHost(0x89, 0x21, 0x09, 0x82, 0x90);
            string reply = BitConverter.ToString(DtpxSession.Bytes(station.Output));
            Assert.Contains("-22-09-10-82-90", reply);

            // a busy device, reported from the station itself: status class, media error, the device
            ((IInt1Station)station).Assembler.ProcessAuxStatus(DeviceDefs.AuxStatus_Type.IC_UTS_DVC_BUSY, true);
            Assert.EndsWith("-34-40-08-03-01-95-90", BitConverter.ToString(station.SentToHost()));
            // a ready station reports for its current device
            ((IInt1Station)station).Assembler.ProcessAuxStatus(DeviceDefs.AuxStatus_Type.IC_UTS_DVC_READY, true);
            Assert.Contains("-34-40-", BitConverter.ToString(station.SentToHost()));
            // the same from the terminal, for a device the host addressed by category and index
            station.ConvDevice.db_used_di = true;
            ((IInt1Station)station).Assembler.ProcessClientInput(new UTSClientMessage(new byte[0], false, false, false) { AuxStatus = DeviceDefs.AuxStatus_Type.IC_UTS_DVC_BUSY, Did = 0x70 });
            Assert.EndsWith("-34-40-08-03-01-95-90", BitConverter.ToString(station.SentToHost()));
        }

        [Fact]
        public void TerminalInputBecomesInt1()
        {
            var station = new UtsStation();
            var input = Encoding.ASCII.GetBytes("ABC").Concat(new byte[] { 0x1B, 0x0B, 0x25, 0x2A, 0x80 }).ToArray();
            var work = Task.Run(() => ((IInt1Station)station).Assembler.ProcessClientInput(new UTSClientMessage(input, false, true, false)));
            Assert.True(work.Wait(5000), "input ending in a cursor address padded with 0x80 never finished");
            byte[] sent = station.SentToHost();
            // a data frame: OUT, the device (DI, length 2, category 3, index), then the text
            Assert.Equal(0xF0, sent[5]);
            Assert.Equal(new byte[] { Int1.HIC_OUT, Int1.HIC_DI, 0x02, 0x03 }, sent.Skip(8).Take(4));
            Assert.Contains("ABC", Encoding.ASCII.GetString(sent));
            Assert.Equal(new byte[] { 5, 10 }, new[] { station.CurrentRow, station.CurrentCol });
        }
    }
}
