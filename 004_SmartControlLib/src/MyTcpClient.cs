using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmartControlLib
{
    /// <summary>
    /// TCP client to the monitor server. Connect() works in a background thread, which then cuts the
    /// byte stream into whole IotDictionary packets (flag, total length, ...) and raises
    /// OnTcpDatagramReceived once per packet. Events are raised on that thread.
    /// </summary>
    public class MyTcpClient : IDisposable
    {
        public TcpClient tcpClient;
        private IPAddress[] remoteIPs;
        private int port;
        private int flag;
        private int state = 0;//0 未连接，1 已连接，2 已关闭

        public event OnTcpServerConnected OnTcpServerConnected;
        public event OnTcpDatagramReceived OnTcpDatagramReceived;
        public event OnTcpServerDisconnected OnTcpServerDisconnected;
        public event OnServerExceptionOccurred OnServerExceptionOccurred;

        /// <summary>
        /// Creates the socket without connecting. Datagrams are delivered as bytes, so encoding and
        /// the last argument are not used.
        /// </summary>
        public MyTcpClient(IPAddress[] remoteIPs, int port, IPEndPoint localEP, int flag, Encoding encoding, bool reserved)
        {
            this.remoteIPs = remoteIPs;
            this.port = port;
            this.flag = flag;
            tcpClient = localEP != null ? new TcpClient(localEP) : new TcpClient(remoteIPs[0].AddressFamily);
        }

        public bool Connected
        {
            get { return state == 1; }
        }

        public void Connect()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            try
            {
                tcpClient.Connect(remoteIPs, port);
            }
            catch (Exception ex)
            {
                if (state == 0 && OnServerExceptionOccurred != null) OnServerExceptionOccurred(new TcpServerExceptionOccurredEventArgs(ex));
                return;
            }
            if (Interlocked.CompareExchange(ref state, 1, 0) != 0) return;
            if (OnTcpServerConnected != null) OnTcpServerConnected(new TcpServerConnectedEventArgs(remoteIPs, port));
            byte[] buffer = new byte[65536];
            int count = 0;
            try
            {
                NetworkStream stream = tcpClient.GetStream();
                while (true)
                {
                    if (count == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
                    int n = stream.Read(buffer, count, buffer.Length - count);
                    if (n <= 0) break;
                    count += n;
                    int pos = 0;
                    while (true)
                    {
                        //跳过校验码之前的字节
                        while (pos + 4 <= count && IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, pos)) != flag) pos++;
                        if (pos + 8 > count) break;
                        int total = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, pos + 4));
                        if (total < 12)
                        {
                            pos++;
                            continue;
                        }
                        if (pos + total > count) break;
                        byte[] datagram = new byte[total];
                        Buffer.BlockCopy(buffer, pos, datagram, 0, total);
                        pos += total;
                        if (OnTcpDatagramReceived != null) OnTcpDatagramReceived(new TcpDatagramReceivedEventArgs<byte[]>(datagram));
                    }
                    count -= pos;
                    Buffer.BlockCopy(buffer, pos, buffer, 0, count);
                }
            }
            catch
            { }
            Close();
        }

        /// <summary>
        /// Sends the bytes as they are; IotDictionary.GetBytes has already framed them.
        /// </summary>
        public void Send(byte[] datagram)
        {
            tcpClient.GetStream().Write(datagram, 0, datagram.Length);
        }

        /// <summary>
        /// Does not wait for the receive thread, whose read fails once the socket is closed.
        /// OnTcpServerDisconnected is raised only by the call that ends a connection.
        /// </summary>
        public void Close()
        {
            int old = Interlocked.Exchange(ref state, 2);
            tcpClient.Close();
            if (old == 1 && OnTcpServerDisconnected != null) OnTcpServerDisconnected(new TcpServerDisconnectedEventArgs());
        }

        public void Dispose()
        {
            Close();
        }
    }
}
