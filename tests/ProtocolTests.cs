using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVDEVAN.Core.Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol;
using EVDEVAN.Protocol.Emulation;
using EVDEVAN.Protocol.Emulation.UTS;
using EVDEVAN.Protocol.Listeners;
using EVDEVAN.Protocol.UTS;
using Xunit;

namespace EVDEVAN.Tests
{
    /// <summary>
    /// A DTPX session as a program using the library writes one: it keeps the channel state, takes
    /// the messages handed up, and completes the frames it sends.
    /// </summary>
    class DtpxSession : IPAUser, IDTPXSessionConfiguration
    {
        public readonly QSBDeque Input = new QSBDeque(64);
        public readonly QSBDeque Output = new QSBDeque(64);
        public readonly List<QSBDeque> Passed = new List<QSBDeque>();
        public readonly List<NetEnums.SocketChannelState> States = new List<NetEnums.SocketChannelState>();
        public Exception LastError;
        public bool StopAfterEachMessage;
        public DTPXParser DtpxParser;
        public DTPXAssembler DtpxAssembler;

        public DtpxSession()
        {
            DtpxParser = new DTPXParser(this, Input, false);
            DtpxAssembler = new DTPXAssembler(this, Output);
        }

        public virtual AssemblerBase Assembler { get { return DtpxAssembler; } }
        public virtual ParserBase Parser { get { return DtpxParser; } }
        public bool PassingThrough { get; set; }
        public bool ReceiveIsPaused { get { return false; } }
        public NetEnums.SocketChannelState State { get; set; } = NetEnums.SocketChannelState.SCS_channel_open;
        public void FireStateChange(NetEnums.SocketChannelState new_state, Exception ex) { States.Add(new_state); LastError = ex; }
        public bool PassMessageIn(QSBDeque the_message) { Passed.Add(the_message); return StopAfterEachMessage; }
        public void RestartReceive() { }
        public void SendToHost() { Assembler.FixUp(); }

        public string ApplicationName { get { return "APP1"; } }
        public string CallingTSAP { get { return "TSAP1"; } }
        public string EndPoint { get { return "HOST1"; } }
        public bool IsGabrielConnection { get { return false; } }
        public bool IsHGSConnection { get { return true; } }

        /// <summary>Moves what this session sent into the peer's input and lets the peer parse it.</summary>
        public void SendTo(DtpxSession peer)
        {
            SendToHost();
            QSBuffer buffer;
            while ((buffer = Output.DeQueue()) != null)
                peer.Input.EnQueue(buffer);
            peer.Parser.Parse();
        }

        public static byte[] Bytes(QSBDeque deque)
        {
            return deque.GetBytes(deque.QueueBytesToProcess);
        }
    }

    public class ProtocolTests
    {
        [Fact]
        public void DtpxFramesAreBuiltAndParsedBack()
        {
            var client = new DtpxSession();
            var host = new DtpxSession();
            client.DtpxAssembler.UseAdvancedOptions = true;
            string guid = Guid.NewGuid().ToString();
            client.DtpxAssembler.BuildCr(client, "STATION1", guid);
            client.SendTo(host);
            Assert.True(host.DtpxParser.IsAdvancedPeer);
            Assert.Equal(guid, host.DtpxParser.PeerGuid);

            host.DtpxAssembler.BuildCc();
            host.SendTo(client);
            Assert.Equal(NetEnums.SocketChannelState.Connected, client.States.Single());

            host.DtpxAssembler.BuildFASec(new SPSOTicket(1, "TICKET"));
            host.SendTo(client);
            byte[] data = DtpxSession.Bytes(client.Passed.Single());
            Assert.Equal(0xF0, data[5]);
            Assert.Equal(data.Length, data[2] * 256 + data[3]);
            Assert.EndsWith("TICKET", Encoding.ASCII.GetString(data));

            client.DtpxAssembler.BuildDc();
            client.SendTo(host);
            Assert.Equal(0xC0, DtpxSession.Bytes(host.Passed.Single())[5]);

            // a gateway passing the release through hands up a frame its client can read
            var gateway = new DtpxSession { PassingThrough = true };
            host.DtpxAssembler.BuildDr(new Exception("going down"));
            host.SendTo(gateway);
            client.Input.EnQueue(gateway.Passed.Single().DeQueue());
            client.Parser.Parse();
            Assert.Equal(NetEnums.SocketChannelState.ConnectFailed, client.States.Last());
            Assert.Equal("HGS going down", client.LastError.Message);
        }

        [Fact]
        public void FrameSplitAcrossBuffersIsParsedOnceWhole()
        {
            var client = new DtpxSession();
            var host = new DtpxSession();
            host.DtpxAssembler.BuildCc();
            host.SendToHost();
            byte[] frame = DtpxSession.Bytes(host.Output);
            client.Input.EnQueue(new QSBuffer(frame.Take(7).ToArray()));
            client.Parser.Parse();
            Assert.Empty(client.States);
            client.Input.EnQueue(new QSBuffer(frame.Skip(7).ToArray()));
            client.Parser.Parse();
            Assert.Equal(NetEnums.SocketChannelState.Connected, client.States.Single());
        }

        [Fact]
        public void ConnectConfirmWithASecurityOptionStillConnects()
        {
            var client = new DtpxSession();
            // CC with an SPSO option of three bytes (flags, then two more), then DTPX's headers
            client.Input.EnQueue(new QSBuffer(new byte[] { 0x03, 0x00, 0x00, 0x17, 0x0B, 0xD0, 0, 0, 0, 0, 0,
                0x3E, 0x03, 0x02, 0xAA, 0xBB, 0xF1, 0x01, 0x20, 0xF2, 0x01, 0x20, 0x8E }));
            client.Parser.Parse();
            Assert.Equal(NetEnums.SocketChannelState.Connected, client.States.Single());
        }

        [Fact]
        public void TlsAlertWhereAFrameWasExpectedIsRefused()
        {
            var client = new DtpxSession();
            client.Input.EnQueue(new QSBuffer(new byte[] { 0x15, 0x03, 0x01, 0x00, 0x02, 0x02, 0x28 }));
            var plain = Assert.Throws<EmulationException>(() => client.Parser.Parse());
            Assert.Equal("Host expected an SSL instead of plain text connection", plain.Message);

            var pending = new DtpxSession { State = NetEnums.SocketChannelState.SSL_CONFIGURATION_PENDING };
            pending.Input.EnQueue(new QSBuffer(new byte[] { 0x15, 0x03, 0x01, 0x00, 0x02, 0x02, 0x28 }));
            var alert = Assert.Throws<EmulationException>(() => pending.Parser.Parse());
            Assert.Equal("SSL Alert message", alert.InnerException.Message);
        }

        [Fact]
        public void ParsingGoesOnAfterAStopAndAfterARefusedHeader()
        {
            var host = new DtpxSession();
            var client = new DtpxSession { StopAfterEachMessage = true };
            for (int i = 0; i < 2; i++)
            {
                host.DtpxAssembler.BuildFASec(new SPSOTicket(1, "TICKET"));
                host.SendToHost();
            }
            client.Input.EnQueue(new QSBuffer(DtpxSession.Bytes(host.Output)));
            client.Parser.Parse();
            Assert.Single(client.Passed);
            client.Parser.Parse();
            Assert.Equal(2, client.Passed.Count);

            client.Input.EnQueue(new QSBuffer(new byte[] { 0x04, 0x00, 0x00, 0x07, 0x02, 0xF0, 0x80 }));
            Assert.Throws<EmulationException>(() => client.Parser.Parse());
            Assert.True(Task.Run(() => client.Input.EnQueue(new QSBuffer(new byte[] { 0x03 }))).Wait(5000));
        }

        class EchoListener : ListenerBase
        {
            public readonly List<Socket> Accepted = new List<Socket>();
            public EchoListener(string name, NetAddressConfig address, Type socketType) : base(name, address, 0, socketType) { }
            public override ListenerState InitialState { get { return ListenerState.Stopped; } }
            public override string ClientType { get { return "Test"; } }
            protected override void ProcessAccept(Socket the_socket)
            {
                lock (Accepted)
                    Accepted.Add(the_socket);
            }
        }

        [Fact]
        public void ListenerAcceptsConnectionsUntilStopped()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            var listener = (EchoListener)ListenerBase.Create(typeof(EchoListener), "test", new NetAddressConfig(port) { Address = "127.0.0.1" }, null);
            // a start that fails while the port is taken is tried again by the next one
            Assert.Throws<ApplicationException>(() => listener.Start(true));
            probe.Stop();
            listener.Start(true);
            Assert.Equal(ListenerBase.ListenerState.Started, listener.CurrentState);
            for (int i = 0; i < 2; i++)
                using (var client = new TcpClient())
                    client.Connect(IPAddress.Loopback, port);
            for (int i = 0; i < 50 && listener.Accepted.Count < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(2, listener.Accepted.Count);
            listener.Stop(true);
            Assert.Equal(ListenerBase.ListenerState.Stopped, listener.CurrentState);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
            // listeners with an allocated port sort above those without
            Assert.Equal(1, listener.CompareTo(new EchoListener("unallocated", new NetAddressConfig(0), null)));
            Assert.Equal(0, listener.CompareTo(listener));
        }
    }
}
