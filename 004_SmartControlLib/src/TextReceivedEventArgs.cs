/*
 * Event data that pairs the ConnectClient a datagram came from with the datagram itself, typed as
 * T; both are set only by the constructor.
 */
using System;

namespace SmartControlLib
{
    public class TextReceivedEventArgs<T> : System.EventArgs
    {
        public TextReceivedEventArgs(ConnectClient tcpClient, T datagram)
        {
            TcpClient = tcpClient;
            Datagram = datagram;
        }
        public ConnectClient TcpClient { get; private set; }
        public T Datagram { get; private set; }
    }
}
