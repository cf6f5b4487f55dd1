/*
 * ClientSocket subclasses AsyncSocket: it collects received bytes and channel states under locks
 * and signals Changed from each callback, so WaitFor can poll a condition without busy-waiting.
 * Exchange connects it to a TcpListener, sends in both directions and waits for SCS_closed after
 * the peer shuts down. It runs once with ZeroBufferRead off and once with it on. Other tests check
 * that sent data arrives before DisconnectConnection closes the socket, that connecting to a
 * closed port ends in ConnectFailed, that ApplicationURI resolves files locally or from TestWeb,
 * and that EnumedIPAddress walks addresses by family.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVDEVAN.Core.Net;
using EVDEVAN.Core.Queue;
using Xunit;

namespace EVDEVAN.Tests
{
    public class SocketTests
    {
        /// <summary>A client socket as a caller writes one: it collects what arrives and its states.</summary>
        class ClientSocket : AsyncSocket
        {
            public readonly List<byte> Received = new List<byte>();
            public readonly List<NetEnums.SocketChannelState> States = new List<NetEnums.SocketChannelState>();
            public readonly AutoResetEvent Changed = new AutoResetEvent(false);

            public ClientSocket() : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { }

            protected override void OnReceive(QSBDeque the_input_queue)
            {
                // Callbacks arrive apart from the test thread, hence the locks. Each receive takes
                // every byte still to be processed from the queue.
                lock (Received)
                    Received.AddRange(the_input_queue.GetBytes(the_input_queue.QueueBytesToProcess));
                Changed.Set();
            }

            protected override void OnStateChange(NetEnums.SocketChannelState new_state, Exception ex)
            {
                lock (States)
                    States.Add(new_state);
                Changed.Set();
            }

            public void WaitFor(Func<bool> condition)
            {
                // Waits up to 100 rounds of 100 ms (10 s). Changed only cuts a round short, and
                // the condition is checked again each time, so a missed signal costs at most one
                // round. The final assertion fails if the condition never held.
                for (int i = 0; i < 100 && !condition(); i++)
                    Changed.WaitOne(100);
                Assert.True(condition());
            }
        }

        static void Exchange(bool zero_buffer_read)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // ZeroBufferRead is set before Connect so the whole exchange runs in the chosen mode.
            var client = new ClientSocket { ZeroBufferRead = zero_buffer_read };
            client.Connect(listener.LocalEndpoint);
            using (Socket peer = listener.AcceptSocket())
            {
                // Sending waits until the channel reports open.
                client.WaitFor(() => client.State == NetEnums.SocketChannelState.SCS_channel_open);
                client.Send(new byte[] { 1, 2, 3 });
                var got = new byte[3];
                int n = 0;
                // TCP may hand over fewer bytes per Receive than were sent, so the loop reads
                // until all 3 have arrived.
                while (n < 3)
                    n += peer.Receive(got, n, 3 - n, SocketFlags.None);
                Assert.Equal(new byte[] { 1, 2, 3 }, got);

                peer.Send(new byte[] { 9, 8, 7, 6 });
                client.WaitFor(() => { lock (client.Received) return client.Received.Count == 4; });
                Assert.Equal(new byte[] { 9, 8, 7, 6 }, client.Received);
                // Shutting down the peer and disposing it lets the client see the close and reach
                // SCS_closed.
                peer.Shutdown(SocketShutdown.Both);
            }
            client.WaitFor(() => client.State == NetEnums.SocketChannelState.SCS_closed);
            listener.Stop();
        }

        [Fact]
        public void SocketConnectsSendsReceivesAndSeesThePeerClose()
        {
            Exchange(false);
        }

        [Fact]
        public void ZeroBufferReadReceivesTheSame()
        {
            Exchange(true);
        }

        [Fact]
        public void WhatWasSentArrivesBeforeTheSocketIsClosed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new ClientSocket();
            client.Connect(listener.LocalEndpoint);
            using (Socket peer = listener.AcceptSocket())
            {
                client.WaitFor(() => client.State == NetEnums.SocketChannelState.SCS_channel_open);
                client.Send(new byte[] { 1, 2, 3 });
                // Disconnecting right after Send must not drop the queued bytes. The peer reads
                // until Receive returns 0 at the orderly close, and the 4-byte buffer would catch
                // anything beyond the 3 sent.
                client.DisconnectConnection();
                var got = new byte[4];
                int n = 0, read;
                while ((read = peer.Receive(got, n, 4 - n, SocketFlags.None)) > 0)
                    n += read;
                Assert.Equal(3, n);
                Thread.Sleep(200);
                Assert.Equal(NetEnums.SocketChannelState.SCS_closed, client.State);
            }
            listener.Stop();
        }

        [Fact]
        public void ConnectToAClosedPortFails()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            EndPoint closed = probe.LocalEndpoint;
            // The port is released before the connect, so nothing listens there. The failure is
            // reported asynchronously as ConnectFailed, and InError is set.
            probe.Stop();
            var client = new ClientSocket();
            client.Connect(closed);
            client.WaitFor(() => client.State == NetEnums.SocketChannelState.ConnectFailed);
            Assert.True(client.InError);
        }

        [Fact]
        public void ApplicationUriFetchesFromTheWebOrUsesTheLocalPath()
        {
            string store = TestWeb.TempFolder();
            var local = new ApplicationURI(store);
            // A freshly built ApplicationURI is not invoked from the web, and the local path is
            // the file name appended to a folder.
            Assert.False(local.InvokedFromWeb);
            Assert.EndsWith(Path.DirectorySeparatorChar + "Configuration.xml", local.GetLocalPath("Configuration.xml", false));

            using (var web = new TestWeb())
            {
                var from_web = new ApplicationURI(store);
                // Both fields are set by hand to point the instance at TestWeb. With true, the
                // file is fetched from the server, and its content must match the StubWeb copy.
                Private.Set(from_web, "invoked_from_web", true);
                Private.Set(from_web, "application_uri", new UriBuilder(web.BaseUri));
                string path = from_web.GetLocalPath("Configuration.xml", true);
                Assert.Equal(File.ReadAllText(Path.Combine(TestWeb.StubWeb, "Configuration.xml")), File.ReadAllText(path));
            }
        }

        [Fact]
        public void EnumedIPAddressWalksEachFamily()
        {
            // The list holds IPv6 loopback, IPv4 loopback, then IPv6 any. The IPv6 walk skips the
            // IPv4 entry, Reset starts over, the IPv4 walk finds exactly one address, and
            // GetNextAddress returns the first entry of either family.
            var entry = new IPHostEntry { AddressList = new[] { IPAddress.Parse("::1"), IPAddress.Loopback, IPAddress.IPv6Any } };
            var walk = new EnumedIPAddress(entry);
            IPAddress next;
            var v6 = new List<IPAddress>();
            while (walk.GetNextIPv6Address(out next))
                v6.Add(next);
            Assert.Equal(new[] { IPAddress.IPv6Loopback, IPAddress.IPv6Any }, v6);
            walk.Reset();
            Assert.True(walk.GetNextIPv4Address(out next));
            Assert.Equal(IPAddress.Loopback, next);
            Assert.False(walk.GetNextIPv4Address(out next));
            walk.Reset();
            Assert.True(walk.GetNextAddress(out next));
            Assert.Equal(IPAddress.IPv6Loopback, next);
        }
    }
}
