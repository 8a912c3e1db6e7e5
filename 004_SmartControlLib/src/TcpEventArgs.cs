using System;
using System.Linq;
using System.Net;

namespace SmartControlLib
{
    /// <summary>
    /// The client connection named by TextReceivedEventArgs and OnSendDataError.
    /// </summary>
    public class ConnectClient
    {
    }

    /// <summary>
    /// Event data carrying one received datagram.
    /// </summary>
    public class TcpDatagramReceivedEventArgs<T> : EventArgs
    {
        public TcpDatagramReceivedEventArgs(T datagram)
        {
            Datagram = datagram;
        }
        public T Datagram { get; private set; }
    }

    /// <summary>
    /// The server's addresses and port; ToString() gives e.g. "127.0.0.1:5000".
    /// </summary>
    public class TcpServerConnectedEventArgs : EventArgs
    {
        public TcpServerConnectedEventArgs(IPAddress[] ipAddresses, int port)
        {
            Addresses = ipAddresses;
            Port = port;
        }
        public IPAddress[] Addresses { get; private set; }
        public int Port { get; private set; }

        public override string ToString()
        {
            return string.Join(",", Addresses.Select(a => a.ToString())) + ":" + Port.ToString();
        }
    }

    public class TcpServerDisconnectedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Event data carrying the exception raised while connecting or receiving.
    /// </summary>
    public class TcpServerExceptionOccurredEventArgs : EventArgs
    {
        public TcpServerExceptionOccurredEventArgs(Exception exception)
        {
            Exception = exception;
        }
        public Exception Exception { get; private set; }
    }
}
