/*
 * Checks the framed TCP client against a loopback listener on a port the OS chooses. The
 * constructor starts the listener before reading its port. It wires the client's events to a
 * connect signal and the endpoint text, a blocking queue of raw datagrams, and a disconnect
 * counter updated with Interlocked. Most tests go through ConnectAndAccept, then drive the server
 * socket by hand and read parsed values through NextValue. Dispose closes the client before
 * stopping the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SmartControlLib;
using Xunit;

namespace Tests.SmartControlLib
{
    public class MyTcpClientTests : IDisposable
    {
        const int Wait = 5000;
        /// <summary>
        /// Port 0 lets the OS choose a free port, and Port reads it back once Start has run.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly MyTcpClient client;
        readonly ManualResetEvent connected = new ManualResetEvent(false);
        readonly BlockingCollection<byte[]> datagrams = new BlockingCollection<byte[]>();
        /// <summary>
        /// The counter is changed on the client's threads, so it is incremented with Interlocked.
        /// </summary>
        int disconnects;
        string shown;

        public MyTcpClientTests()
        {
            listener.Start();
            client = new MyTcpClient(new[] { IPAddress.Loopback }, Port, null, SmartHomeChannel.SHFLAG, Encoding.UTF8, true);
            client.OnTcpServerConnected += e => { shown = e.ToString(); connected.Set(); };
            client.OnTcpDatagramReceived += e => datagrams.Add(e.Datagram);
            client.OnTcpServerDisconnected += e => Interlocked.Increment(ref disconnects);
        }

        int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Dispose()
        {
            client.Close();
            listener.Stop();
        }

        /// <summary>
        /// The connected event must arrive within Wait and must report the loopback address with
        /// the listener's port.
        /// </summary>
        Socket ConnectAndAccept()
        {
            client.Connect();
            Socket server = listener.AcceptSocket();
            server.ReceiveTimeout = Wait;
            Assert.True(connected.WaitOne(Wait));
            Assert.Equal("127.0.0.1:" + Port, shown);
            Assert.True(client.Connected);
            return server;
        }

        static byte[] Packet(string cmd, string value)
        {
            IotDictionary d = new IotDictionary(SmartHomeChannel.SHFLAG);
            d.AddNameValue("cmd", cmd);
            d.AddNameValue("value", value);
            return d.GetBytes();
        }

        /// <summary>
        /// Returns null when no datagram arrives within the timeout. Otherwise it parses the
        /// datagram and returns its "value" entry.
        /// </summary>
        string NextValue(int timeout = Wait)
        {
            byte[] datagram;
            if (!datagrams.TryTake(out datagram, timeout)) return null;
            return IotDictionary.ConvertBytesToIotDictionary(datagram, SmartHomeChannel.SHFLAG).GetValue("value");
        }

        [Fact]
        public void PacketsArriveWholeFromTheStream()
        {
            Socket server = ConnectAndAccept();
            // 300 characters make a packet long enough to be split across three writes.
            byte[] third = Packet("c", new string('x', 300));
            // garbage, two packets and the first 6 bytes of a third in one write
            server.Send(new byte[] { 1, 0x5A, 2 }.Concat(Packet("a", "一")).Concat(Packet("b", "two")).Concat(third.Take(6)).ToArray());
            Assert.Equal("一", NextValue());
            Assert.Equal("two", NextValue());
            // With only 6 bytes of the third packet received, nothing may be raised yet.
            Assert.Null(NextValue(100));
            server.Send(third.Skip(6).Take(100).ToArray());
            Assert.Null(NextValue(100));
            server.Send(third.Skip(106).ToArray());
            Assert.Equal(new string('x', 300), NextValue());
        }

        [Fact]
        public void SendReachesTheServerUnchanged()
        {
            Socket server = ConnectAndAccept();
            byte[] sent = Packet("login", "用户");
            client.Send(sent);
            byte[] got = new byte[sent.Length];
            int n = 0;
            while (n < got.Length) n += server.Receive(got, n, got.Length - n, SocketFlags.None);
            Assert.Equal(sent, got);
        }

        [Fact]
        public void ServerClosingRaisesDisconnectedOnce()
        {
            ConnectAndAccept().Close();
            Assert.True(SpinWait.SpinUntil(() => disconnects > 0, Wait));
            client.Close();
            client.Dispose();
            // Calling Close and Dispose after the server has hung up must not raise the event a
            // second time.
            Assert.Equal(1, disconnects);
            Assert.False(client.Connected);
        }

        [Fact]
        public void CloseInsideAHandlerDoesNotWaitForTheReceiveThread()
        {
            // Close is called from inside the receive handler. The test passes only if this
            // neither blocks on the receive thread nor counts more than one disconnect.
            client.OnTcpDatagramReceived += e => client.Close();
            ConnectAndAccept().Send(Packet("login", "error"));
            Assert.True(SpinWait.SpinUntil(() => disconnects == 1, Wait));
            Assert.False(client.Connected);
        }

        [Fact]
        public void ClosedPortRaisesException()
        {
            // With the listener stopped the connection is refused. The failure comes back through
            // OnServerExceptionOccurred as a SocketException. Since no connection was made, Close
            // raises no disconnect.
            listener.Stop();
            ManualResetEvent failed = new ManualResetEvent(false);
            Exception error = null;
            client.OnServerExceptionOccurred += e => { error = e.Exception; failed.Set(); };
            client.Connect();
            Assert.True(failed.WaitOne(Wait));
            Assert.IsType<SocketException>(error);
            Assert.False(client.Connected);
            client.Close();
            Assert.Equal(0, disconnects);
        }
    }
}
